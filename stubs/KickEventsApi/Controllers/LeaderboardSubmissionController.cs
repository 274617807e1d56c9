// Stand-in for the missing Kick_Events backend API: bracket match scores submitted by team owners.
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

[Route("LeaderboardSubmission")]
public class LeaderboardSubmissionController : ResultsControllerBase
{
    private IQueryable<LeaderboardResultsSubmission> Submissions => Db.LeaderboardSubmissions
        .Include(s => s.Event).ThenInclude(e => e.EventType)
        .Include(s => s.TeamA).Include(s => s.TeamB).Include(s => s.SubmittedBy).Include(s => s.Approver);

    /// <summary>
    /// A team owner submits the score of a match their team plays in the scoring round, with proof.
    /// </summary>
    [Authorize]
    [HttpPost]
    public async Task<IActionResult> Post([FromBody] LeaderboardResultsSubmission sent)
    {
        if (sent == null || sent.Event == null)
            return BadRequest("No submission was sent.");
        if (string.IsNullOrWhiteSpace(sent.ProofURL))
            return BadRequest("A proof URL is required.");
        var refusal = await SubmissionRefusalAsync(sent.Event.Id, sent.Round);
        if (refusal != null)
            return BadRequest(refusal);
        var slots = await Db.TeamAssignments.Include(a => a.Team).ThenInclude(t => t.TeamOwner)
            .Where(a => a.Event.Id == sent.Event.Id && a.Round == sent.Round && a.Match == sent.Match).ToListAsync();
        var teamA = slots.FirstOrDefault(a => a.Position == 0)?.Team;
        var teamB = slots.FirstOrDefault(a => a.Position == 1)?.Team;
        if (teamA == null || teamB == null || teamA.Id != sent.TeamA?.Id || teamB.Id != sent.TeamB?.Id)
            return BadRequest("These teams do not play this match.");
        if (!IsStaff && teamA.TeamOwner?.Id != CurrentAccountId && teamB.TeamOwner?.Id != CurrentAccountId)
            return BadRequest("Only an owner of one of the two teams may submit this score.");

        var submission = new LeaderboardResultsSubmission
        {
            Id = Guid.NewGuid(),
            Event = await StoredAsync<Event>(sent.Event.Id),
            Round = sent.Round,
            Match = sent.Match,
            TeamA = teamA,
            TeamAScore = sent.TeamAScore,
            TeamB = teamB,
            TeamBScore = sent.TeamBScore,
            ProofURL = sent.ProofURL,
            SubmittedBy = await StoredAsync<Account>(CurrentAccountId),
            SubmittedDateTime = sent.SubmittedDateTime == default ? DateTime.Now : sent.SubmittedDateTime
        };
        Db.LeaderboardSubmissions.Add(submission);
        await Db.SaveChangesAsync();
        await Hub.SubmittedScoresUpdated();
        return Ok(submission);
    }

    [Authorize(Roles = StaffRoles)]
    [HttpGet("event/{eventId:guid}")]
    public async Task<List<LeaderboardResultsSubmission>> ForEvent(Guid eventId) =>
        (await Submissions.Where(s => s.Event.Id == eventId).ToListAsync())
            .OrderBy(s => s.Round).ThenBy(s => s.Match).ThenBy(s => s.SubmittedDateTime).ToList();

    [Authorize(Roles = StaffRoles)]
    [HttpGet("event/{eventId:guid}/round/{round:int}/match/{match:int}")]
    public async Task<List<LeaderboardResultsSubmission>> ForMatch(Guid eventId, int round, int match) =>
        await Submissions.Where(s => s.Event.Id == eventId && s.Round == round && s.Match == match).ToListAsync();

    [Authorize(Roles = StaffRoles)]
    [HttpDelete("{id:guid}")]
    public async Task<IActionResult> Delete(Guid id)
    {
        var submission = await Db.LeaderboardSubmissions.FindAsync(id);
        if (submission == null)
            return NotFound("Submission not found.");
        Db.LeaderboardSubmissions.Remove(submission);
        await Db.SaveChangesAsync();
        await Hub.SubmittedScoresUpdated();
        return Ok();
    }
}
