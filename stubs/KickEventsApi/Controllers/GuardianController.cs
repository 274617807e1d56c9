// Stand-in for the missing Kick_Events backend API: Guardian report validations (files served under uploads/guardian/).
using KickEventsApi.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using KickEventsDataTier.Models;

namespace KickEventsApi.Controllers;

[Authorize(Roles = "Admin,Gamemaster")]
[Route("guardian/report")]
public class GuardianController : ApiControllerBase
{
    /// <summary>The reports still waiting for validation, newest first, with their accounts.</summary>
    [HttpGet("validation")]
    public async Task<List<GuardianValidation>> Get()
    {
        var waiting = await Db.GuardianValidations.Include(v => v.Account)
            .Where(v => !EF.Property<bool>(v, Shadow.IsValidated)).ToListAsync();
        return waiting.OrderByDescending(v => v.SubmitDateTime).ToList();
    }

    [HttpPost("zip/validate")]
    public async Task<IActionResult> Validate([FromBody] GuardianValidation validation)
    {
        var kept = validation == null ? null : await Db.GuardianValidations.FindAsync(validation.Id);
        if (kept == null)
            return NotFound("Report not found.");
        Db.Entry(kept).Property(Shadow.IsValidated).CurrentValue = true;
        await Db.SaveChangesAsync();
        return Ok();
    }

    [HttpDelete("validation")]
    public async Task<IActionResult> Delete([FromQuery] Guid id)
    {
        var kept = await Db.GuardianValidations.FindAsync(id);
        if (kept == null)
            return NotFound("Report not found.");
        Db.GuardianValidations.Remove(kept);
        await Db.SaveChangesAsync();
        return Ok();
    }
}
