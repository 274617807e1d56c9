// Stand-in for the missing Kick_Events backend API: looking-for-group lists (free agents, open teams).
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

/// <summary>
/// Per event, accounts that look for a team and teams that look for players. The caller adds and
/// removes only their own entries (an Admin any).
/// </summary>
[Authorize]
[Route("LFG")]
public class LFGController : ApiControllerBase
{
    private bool IsAdmin => User.IsInRole("Admin");

    [HttpGet("FreeAgents/{eventId:guid}")]
    public async Task<List<LFGFreeAgent>> FreeAgents(Guid eventId) =>
        await Db.FreeAgents.Include(f => f.Event).Include(f => f.Account)
            .Where(f => f.Event.Id == eventId).ToListAsync();

    /// <summary>Puts the caller on the event's free-agent list.</summary>
    [HttpPost("FreeAgent")]
    public async Task<IActionResult> AddFreeAgent([FromBody] LFGFreeAgent freeAgent)
    {
        var evt = freeAgent?.Event == null ? null : await Db.Events.FindAsync(freeAgent.Event.Id);
        if (evt == null)
            return BadRequest("Event not found.");
        var accountId = freeAgent.Account == null || freeAgent.Account.Id == Guid.Empty ? CurrentAccountId : freeAgent.Account.Id;
        if (accountId != CurrentAccountId && !IsAdmin)
            return StatusCode(StatusCodes.Status403Forbidden, "You may only add yourself as a free agent.");
        if (await Db.FreeAgents.AnyAsync(f => f.Event.Id == evt.Id && f.Account.Id == accountId))
            return BadRequest("You are already a free agent for this event.");
        Db.FreeAgents.Add(new LFGFreeAgent { Id = Guid.NewGuid(), Event = evt, Account = await Db.Accounts.FindAsync(accountId) });
        await Db.SaveChangesAsync();
        return Ok();
    }

    [HttpDelete("FreeAgent/{freeAgentId:guid}")]
    public async Task<IActionResult> RemoveFreeAgent(Guid freeAgentId)
    {
        var freeAgent = await Db.FreeAgents.Include(f => f.Account).FirstOrDefaultAsync(f => f.Id == freeAgentId);
        if (freeAgent == null)
            return NotFound("Free agent not found.");
        if (freeAgent.Account?.Id != CurrentAccountId && !IsAdmin)
            return StatusCode(StatusCodes.Status403Forbidden, "You may only remove yourself from the free agents.");
        Db.FreeAgents.Remove(freeAgent);
        await Db.SaveChangesAsync();
        return Ok();
    }

    [HttpGet("OpenTeams/{eventId:guid}")]
    public async Task<List<LFGOpenTeam>> OpenTeams(Guid eventId) =>
        await Db.OpenTeams.AsSplitQuery().Include(o => o.Event)
            .Include(o => o.Team).ThenInclude(t => t.TeamOwner)
            .Include(o => o.Team).ThenInclude(t => t.Members).ThenInclude(m => m.Account)
            .Where(o => o.Event.Id == eventId && o.Team != null).ToListAsync();

    /// <summary>
    /// Opens a team for recruiting. The page sends an empty Team: then the caller's own team in
    /// the event is meant.
    /// </summary>
    [HttpPost("OpenTeam")]
    public async Task<IActionResult> AddOpenTeam([FromBody] LFGOpenTeam openTeam)
    {
        var evt = openTeam?.Event == null ? null : await Db.Events.FindAsync(openTeam.Event.Id);
        if (evt == null)
            return BadRequest("Event not found.");
        var teamId = openTeam.Team?.Id ?? Guid.Empty;
        var team = await Db.Teams.Include(t => t.TeamOwner).FirstOrDefaultAsync(t => t.Event.Id == evt.Id
            && (teamId == Guid.Empty ? t.TeamOwner.Id == CurrentAccountId : t.Id == teamId));
        if (team == null)
            return BadRequest("You must own a team for this event.");
        if (team.TeamOwner?.Id != CurrentAccountId && !IsAdmin)
            return StatusCode(StatusCodes.Status403Forbidden, "Only the team's owner may open it for recruiting.");
        if (await Db.OpenTeams.AnyAsync(o => o.Team.Id == team.Id))
            return BadRequest("Your team is already open for recruiting.");
        Db.OpenTeams.Add(new LFGOpenTeam { Id = Guid.NewGuid(), Event = evt, Team = team });
        await Db.SaveChangesAsync();
        return Ok();
    }

    [HttpDelete("OpenTeam/{openTeamId:guid}")]
    public async Task<IActionResult> RemoveOpenTeam(Guid openTeamId)
    {
        var openTeam = await Db.OpenTeams.Include(o => o.Team).ThenInclude(t => t.TeamOwner).FirstOrDefaultAsync(o => o.Id == openTeamId);
        if (openTeam == null)
            return NotFound("Open team not found.");
        if (openTeam.Team?.TeamOwner?.Id != CurrentAccountId && !IsAdmin)
            return StatusCode(StatusCodes.Status403Forbidden, "Only the team's owner may close it for recruiting.");
        Db.OpenTeams.Remove(openTeam);
        await Db.SaveChangesAsync();
        return Ok();
    }
}
