// Stand-in for the missing Kick_Events backend API: messages shown on competitors' stream overlays.
using KickEventsApi.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

/// <summary>
/// Keeps the latest message per account (a message to all is kept once, under Guid.Empty); the page
/// overlays/CompetitorOverlay.html?accountId= reads it back.
/// </summary>
[Route("Overlay")]
public class OverlayController : ResultsControllerBase
{
    [Authorize(Roles = "Admin,Gamemaster")]
    [HttpPost("account/{accountId:guid}")]
    public async Task<IActionResult> ToAccount(Guid accountId, [FromBody] string html)
    {
        if (!await Db.Accounts.AnyAsync(a => a.Id == accountId))
            return NotFound("Account not found.");
        await KeepAsync(accountId, html);
        await Db.SaveChangesAsync();
        return Ok();
    }

    [Authorize(Roles = "Admin,Gamemaster")]
    [HttpPost("all")]
    public async Task<IActionResult> ToAll([FromBody] string html)
    {
        await KeepAsync(Guid.Empty, html);
        await Db.SaveChangesAsync();
        return Ok();
    }

    /// <summary>Sends to the team's owner and every member.</summary>
    [Authorize(Roles = "Admin,Gamemaster")]
    [HttpPost("team/{teamId:guid}")]
    public async Task<IActionResult> ToTeam(Guid teamId, [FromBody] string html)
    {
        var team = await TeamsWithMembers.FirstOrDefaultAsync(t => t.Id == teamId);
        if (team == null)
            return NotFound("Team not found.");
        var accountIds = team.Members.Select(m => m.AccountId).Append(team.TeamOwner?.Id ?? Guid.Empty)
            .Where(id => id != Guid.Empty).Distinct();
        foreach (var accountId in accountIds)
            await KeepAsync(accountId, html);
        await Db.SaveChangesAsync();
        return Ok();
    }

    /// <summary>The newest message for the account (its own or one sent to all); 204 when none.</summary>
    [HttpGet("account/{accountId:guid}")]
    public async Task<OverlayMessage> Latest(Guid accountId) =>
        (await Db.OverlayMessages.Where(m => m.AccountId == accountId || m.AccountId == Guid.Empty).ToListAsync())
            .OrderByDescending(m => m.SentUtc).FirstOrDefault();

    private async Task KeepAsync(Guid accountId, string html)
    {
        var message = await Db.OverlayMessages.FirstOrDefaultAsync(m => m.AccountId == accountId);
        if (message == null)
            Db.OverlayMessages.Add(message = new OverlayMessage { Id = Guid.NewGuid(), AccountId = accountId });
        message.Html = html ?? string.Empty;
        message.SentUtc = DateTime.UtcNow;
    }
}
