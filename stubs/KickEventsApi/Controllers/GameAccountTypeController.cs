// Stand-in for the missing Kick_Events backend API: game account types (Steam, Battle.net...).
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

[Route("GameAccountType")]
public class GameAccountTypeController : ApiControllerBase
{
    [HttpGet]
    public async Task<List<GameAccountType>> All() => await Db.GameAccountTypes.OrderBy(t => t.Name).ToListAsync();

    /// <summary>Returns the saved type with its new Id.</summary>
    [Authorize(Roles = "Admin")]
    [HttpPost]
    public async Task<IActionResult> Add([FromBody] GameAccountType type)
    {
        if (string.IsNullOrWhiteSpace(type?.Name))
            return BadRequest("A game account type needs a name.");
        var saved = new GameAccountType { Id = Guid.NewGuid(), Name = type.Name, Description = type.Description, IconURL = type.IconURL };
        Db.GameAccountTypes.Add(saved);
        await Db.SaveChangesAsync();
        return Ok(saved);
    }

    [Authorize(Roles = "Admin")]
    [HttpPatch]
    public async Task<IActionResult> Update([FromBody] GameAccountType type)
    {
        if (string.IsNullOrWhiteSpace(type?.Name))
            return BadRequest("A game account type needs a name.");
        var saved = await Db.GameAccountTypes.FindAsync(type.Id);
        if (saved == null)
            return NotFound("Game account type not found.");
        saved.Name = type.Name;
        saved.Description = type.Description;
        saved.IconURL = type.IconURL;
        await Db.SaveChangesAsync();
        return Ok(saved);
    }

    /// <summary>A type that users' game accounts or events use stays.</summary>
    [Authorize(Roles = "Admin")]
    [HttpDelete("{id:guid}")]
    public async Task<IActionResult> Delete(Guid id)
    {
        var type = await Db.GameAccountTypes.FindAsync(id);
        if (type == null)
            return NotFound("Game account type not found.");
        if (await Db.UserGameAccounts.AnyAsync(u => u.GameAccountType.Id == id) || await Db.Events.AnyAsync(e => e.GameAccountType.Id == id))
            return Conflict("The game account type is used by game accounts or events.");
        Db.GameAccountTypes.Remove(type);
        await Db.SaveChangesAsync();
        return Ok();
    }
}
