// Stand-in for the missing Kick_Events backend API: approved bracket match results.
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

[Route("LeaderboardResult")]
public class LeaderboardResultController : ResultsControllerBase
{
    private IQueryable<LeaderboardResult> Results => Db.LeaderboardResults
        .Include(r => r.Event).Include(r => r.TeamA).Include(r => r.TeamB).Include(r => r.ApprovedBy);

    [HttpGet("event/{eventId:guid}")]
    public async Task<List<LeaderboardResult>> ForEvent(Guid eventId) =>
        (await Results.Where(r => r.Event.Id == eventId).ToListAsync()).OrderBy(r => r.Round).ThenBy(r => r.Match).ToList();

    /// <summary>The match's result; an empty 204 reply when there is none yet.</summary>
    [HttpGet("event/{eventId:guid}/round/{round:int}/match/{match:int}")]
    public async Task<LeaderboardResult> ForMatch(Guid eventId, int round, int match) =>
        await Results.FirstOrDefaultAsync(r => r.Event.Id == eventId && r.Round == round && r.Match == match);

    /// <summary>Records a match's result; a match keeps one result, so a second one replaces it.</summary>
    [Authorize(Roles = StaffRoles)]
    [HttpPost]
    public async Task<IActionResult> Post([FromBody] LeaderboardResult sent)
    {
        if (sent?.Event == null || await StoredAsync<Event>(sent.Event.Id) == null)
            return BadRequest("The result names no known event.");
        var result = await SaveAsync(sent, await StoredAsync<Team>(sent.TeamA?.Id), await StoredAsync<Team>(sent.TeamB?.Id));
        result.ApprovedBy = await StoredAsync<Account>(CurrentAccountId);
        await Db.SaveChangesAsync();
        await Hub.LeaderboardResultsUpdated();
        await Hub.SubmittedScoresUpdated();
        return Ok(result);
    }

    /// <summary>
    /// The bracket editor saves its results with the assignments: each result is stored for its
    /// match with the teams now assigned to that match.
    /// </summary>
    [Authorize(Roles = StaffRoles)]
    [HttpPatch("assign")]
    public async Task<IActionResult> Assign([FromBody] TeamAssignmentsAndResults sent)
    {
        if (sent == null)
            return BadRequest("Nothing was sent.");
        foreach (var sentResult in sent.LeaderboardResults.Where(r => r.Event != null))
        {
            var eventId = sentResult.Event.Id;
            var slots = await Db.TeamAssignments.Include(a => a.Team)
                .Where(a => a.Event.Id == eventId && a.Round == sentResult.Round && a.Match == sentResult.Match).ToListAsync();
            if (await StoredAsync<Event>(eventId) == null)
                return BadRequest("A result names no known event.");
            var result = await SaveAsync(sentResult, slots.FirstOrDefault(a => a.Position == 0)?.Team, slots.FirstOrDefault(a => a.Position == 1)?.Team);
            result.ApprovedBy ??= await StoredAsync<Account>(CurrentAccountId);
        }
        await Db.SaveChangesAsync();
        await Hub.LeaderboardResultsUpdated();
        await Hub.SubmittedScoresUpdated();
        return Ok();
    }

    /// <summary>Stores the sent scores on the match's result, making one when there is none.</summary>
    private async Task<LeaderboardResult> SaveAsync(LeaderboardResult sent, Team teamA, Team teamB)
    {
        var result = await Results.FirstOrDefaultAsync(r => r.Event.Id == sent.Event.Id && r.Round == sent.Round && r.Match == sent.Match);
        if (result == null)
        {
            result = new LeaderboardResult { Id = Guid.NewGuid(), Event = await StoredAsync<Event>(sent.Event.Id), Round = sent.Round, Match = sent.Match };
            Db.LeaderboardResults.Add(result);
        }
        result.TeamA = teamA;
        result.TeamB = teamB;
        result.TeamAScore = sent.TeamAScore;
        result.TeamBScore = sent.TeamBScore;
        result.AutoApproved = sent.AutoApproved;
        result.ApprovedDateTime = sent.ApprovedDateTime == default ? DateTime.Now : sent.ApprovedDateTime;
        return result;
    }
}
