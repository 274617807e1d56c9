// Stand-in for the missing Kick_Events backend API: ranked match stats, scored and approved.
using KickEventsApi.Services;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

[Route("RankedSubmission")]
public class RankedSubmissionController : ResultsControllerBase
{
    private IQueryable<RankedEventResult> Submissions => Db.RankedEventResults
        .Include(r => r.Event).ThenInclude(e => e.EventType)
        .Include(r => r.Competitor).Include(r => r.Team).Include(r => r.Approver);

    /// <summary>
    /// A competitor submits their stats for the scoring match, with proof. Staff may submit for any
    /// competitor and any match, with or without proof (the missing-score page).
    /// </summary>
    [Authorize]
    [HttpPost]
    public async Task<IActionResult> Post([FromBody] RankedEventResult sent)
    {
        if (sent?.Event == null || sent.Competitor == null)
            return BadRequest("The submission names no event or competitor.");
        var ev = await EventsWithType.FirstOrDefaultAsync(e => e.Id == sent.Event.Id);
        var competitor = await StoredAsync<Account>(sent.Competitor.Id);
        if (ev?.EventType == null || competitor == null)
            return BadRequest("The event or competitor is not known.");
        if (!IsStaff)
        {
            if (competitor.Id != CurrentAccountId)
                return Forbid();
            if (string.IsNullOrWhiteSpace(sent.ProofUrl))
                return BadRequest("A proof URL is required.");
            var refusal = await SubmissionRefusalAsync(ev.Id, sent.Match);
            if (refusal != null)
                return BadRequest(refusal);
        }
        if (sent.Match < 1 || (ev.EventType.RankedMatches > 0 && sent.Match > ev.EventType.RankedMatches))
            return BadRequest($"This event has matches 1 to {ev.EventType.RankedMatches}.");

        var submission = new RankedEventResult
        {
            Id = Guid.NewGuid(),
            Event = ev,
            Match = sent.Match,
            Competitor = competitor,
            Team = await StoredAsync<Team>(sent.Team?.Id),
            SubmittedResultsJson = sent.SubmittedResultsJson,
            ProofUrl = sent.ProofUrl,
            DateSubmitted = sent.DateSubmitted == default ? DateTime.Now : sent.DateSubmitted
        };
        var error = Rescore(submission, ev.EventType);
        if (error != null)
            return BadRequest(error);
        Db.RankedEventResults.Add(submission);
        await Db.SaveChangesAsync();
        await Hub.SubmittedScoresUpdated();
        return Ok(submission);
    }

    /// <summary>Staff approve a submission or change its stats; the score is computed again.</summary>
    [Authorize(Roles = StaffRoles)]
    [HttpPatch]
    public async Task<IActionResult> Patch([FromBody] RankedEventResult sent)
    {
        var submission = sent == null ? null : await Submissions.FirstOrDefaultAsync(r => r.Id == sent.Id);
        if (submission == null)
            return NotFound("Submission not found.");
        submission.SubmittedResultsJson = sent.SubmittedResultsJson;
        submission.ProofUrl = sent.ProofUrl ?? submission.ProofUrl;
        if (sent.DateSubmitted != default)
            submission.DateSubmitted = sent.DateSubmitted;
        if (sent.IsApproved && !submission.IsApproved)
        {
            submission.Approver = await StoredAsync<Account>(CurrentAccountId);
            submission.DateReviewed = sent.DateReviewed ?? DateTime.Now;
        }
        submission.IsApproved = sent.IsApproved;
        var error = Rescore(submission, submission.Event.EventType);
        if (error != null)
            return BadRequest(error);
        await Db.SaveChangesAsync();
        await Hub.SubmittedScoresUpdated();
        return Ok(submission);
    }

    [Authorize(Roles = StaffRoles)]
    [HttpGet("{id:guid}")]
    public async Task<ActionResult<RankedEventResult>> Get(Guid id)
    {
        var submission = await Submissions.FirstOrDefaultAsync(r => r.Id == id);
        return submission == null ? NotFound() : submission;
    }

    [Authorize(Roles = StaffRoles)]
    [HttpDelete("{id:guid}")]
    public async Task<IActionResult> Delete(Guid id)
    {
        var submission = await Db.RankedEventResults.FindAsync(id);
        if (submission == null)
            return NotFound("Submission not found.");
        Db.RankedEventResults.Remove(submission);
        await Db.SaveChangesAsync();
        await Hub.SubmittedScoresUpdated();
        return Ok();
    }

    /// <summary>Every submission of the event, approved or not (staff review them).</summary>
    [Authorize(Roles = StaffRoles)]
    [HttpGet("event/{eventId:guid}")]
    public async Task<List<RankedEventResult>> ForEvent(Guid eventId) =>
        (await Submissions.Where(r => r.Event.Id == eventId).ToListAsync()).OrderBy(r => r.Match).ThenBy(r => r.DateSubmitted).ToList();

    /// <summary>The approved submissions the scoreboard totals.</summary>
    [HttpGet("event/{eventId:guid}/approved")]
    public async Task<List<RankedEventResult>> Approved(Guid eventId) =>
        (await Submissions.Where(r => r.Event.Id == eventId && r.IsApproved).ToListAsync()).OrderBy(r => r.Match).ToList();

    /// <summary>Computes the score from the stats; returns the reason when they cannot be scored.</summary>
    private static string Rescore(RankedEventResult submission, EventType eventType)
    {
        try
        {
            submission.CalculatedScore = RankedScoring.Score(eventType?.ScoringScript, RankedScoring.ReadFields(submission.SubmittedResultsJson));
            return null;
        }
        catch (FormatException e)
        {
            return e.Message;
        }
    }
}
