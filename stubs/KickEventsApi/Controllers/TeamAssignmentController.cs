// Stand-in for the missing Kick_Events backend API: teams placed in bracket rounds and matches.
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

[Route("TeamAssignment")]
public class TeamAssignmentController : ResultsControllerBase
{
    private IQueryable<TeamAssignment> Assignments => Db.TeamAssignments.Include(a => a.Event)
        .Include(a => a.Team).ThenInclude(t => t.TeamOwner);

    [HttpGet("event/{eventId:guid}")]
    public async Task<List<TeamAssignment>> ForEvent(Guid eventId) =>
        (await Assignments.Where(a => a.Event.Id == eventId).ToListAsync())
            .OrderBy(a => a.Round).ThenBy(a => a.Match).ThenBy(a => a.Position).ToList();

    [HttpGet("event/{eventId:guid}/round/{round:int}")]
    public async Task<List<TeamAssignment>> ForRound(Guid eventId, int round) =>
        (await Assignments.Where(a => a.Event.Id == eventId && a.Round == round).ToListAsync())
            .OrderBy(a => a.Match).ThenBy(a => a.Position).ToList();

    /// <summary>
    /// The bracket editor sends its whole list: it replaces the stored assignments of the events it
    /// names.
    /// </summary>
    [Authorize(Roles = StaffRoles)]
    [HttpPost("bulk")]
    public async Task<IActionResult> Bulk([FromBody] List<TeamAssignment> sent)
    {
        if (sent == null)
            return BadRequest("No assignments were sent.");
        var assignments = new List<TeamAssignment>();
        foreach (var a in sent)
        {
            var ev = await StoredAsync<Event>(a.Event?.Id);
            var team = await StoredAsync<Team>(a.Team?.Id);
            if (ev == null || team == null)
                return BadRequest($"Round {a.Round}, match {a.Match}: the event or team is not known.");
            if (a.Position != 0 && a.Position != 1)
                return BadRequest($"Round {a.Round}, match {a.Match}: the position must be 0 or 1.");
            if (assignments.Any(x => x.Event == ev && x.Round == a.Round && x.Match == a.Match && x.Position == a.Position))
                return BadRequest($"Round {a.Round}, match {a.Match} has two teams in one position.");
            assignments.Add(new TeamAssignment { Id = Guid.NewGuid(), Event = ev, Team = team, Round = a.Round, Match = a.Match, Position = a.Position });
        }
        var eventIds = assignments.Select(a => a.Event.Id).Distinct().ToList();
        Db.TeamAssignments.RemoveRange(Db.TeamAssignments.Where(a => eventIds.Contains(a.Event.Id)));
        Db.TeamAssignments.AddRange(assignments);
        await Db.SaveChangesAsync();
        await Hub.SubmittedScoresUpdated();
        return Ok();
    }

    [Authorize(Roles = StaffRoles)]
    [HttpDelete("event/{eventId:guid}")]
    public async Task<IActionResult> DeleteForEvent(Guid eventId)
    {
        Db.TeamAssignments.RemoveRange(Db.TeamAssignments.Where(a => a.Event.Id == eventId));
        await Db.SaveChangesAsync();
        await Hub.SubmittedScoresUpdated();
        return Ok();
    }
}
