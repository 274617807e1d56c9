// Stand-in for the missing Kick_Events backend API: the staff list.
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

[Route("Staff")]
public class StaffController : ApiControllerBase
{
    [HttpGet]
    public async Task<List<Staff>> All() =>
        await Db.Staff.Include(s => s.Account).OrderBy(s => s.Category).ThenBy(s => s.Account.PlatformUsername).ToListAsync();

    [Authorize(Roles = "Admin")]
    [HttpPost]
    public async Task<IActionResult> Add([FromBody] Staff staff)
    {
        var account = staff?.Account == null ? null : await Db.Accounts.FindAsync(staff.Account.Id);
        if (account == null)
            return BadRequest("Choose the staff member's account.");
        var saved = new Staff { Id = Guid.NewGuid(), Account = account, Category = staff.Category, Description = staff.Description };
        Db.Staff.Add(saved);
        await Db.SaveChangesAsync();
        return Ok(saved);
    }

    [Authorize(Roles = "Admin")]
    [HttpPatch]
    public async Task<IActionResult> Update([FromBody] Staff staff)
    {
        var saved = staff == null ? null : await Db.Staff.FindAsync(staff.Id);
        if (saved == null)
            return NotFound("Staff member not found.");
        var account = staff.Account == null ? null : await Db.Accounts.FindAsync(staff.Account.Id);
        if (account == null)
            return BadRequest("Choose the staff member's account.");
        saved.Account = account;
        saved.Category = staff.Category;
        saved.Description = staff.Description;
        await Db.SaveChangesAsync();
        return Ok(saved);
    }

    [Authorize(Roles = "Admin")]
    [HttpDelete("{staffId:guid}")]
    public async Task<IActionResult> Delete(Guid staffId)
    {
        var staff = await Db.Staff.FindAsync(staffId);
        if (staff == null)
            return NotFound("Staff member not found.");
        Db.Staff.Remove(staff);
        await Db.SaveChangesAsync();
        return Ok();
    }
}
