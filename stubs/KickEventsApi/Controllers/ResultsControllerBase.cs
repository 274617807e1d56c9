// Stand-in for the missing Kick_Events backend API: what the results and live-event controllers share.
using KickEventsDataTier.Models;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

public abstract class ResultsControllerBase : ApiControllerBase
{
    /// <summary>Events with their type and game, as the pages read them.</summary>
    protected IQueryable<Event> EventsWithType => Db.Events.Include(e => e.EventType).ThenInclude(t => t.Game).Include(e => e.GameAccountType);

    /// <summary>Teams with their owner and members, as the pages read them.</summary>
    protected IQueryable<Team> TeamsWithMembers => Db.Teams.Include(t => t.TeamOwner).Include(t => t.Members).ThenInclude(m => m.Account);

    /// <summary>The stored record the client names by Id inside a sent object graph; null when none.</summary>
    protected async Task<T> StoredAsync<T>(Guid? id) where T : class =>
        id == null || id == Guid.Empty ? null : await Db.Set<T>().FindAsync(id.Value);

    /// <summary>
    /// An event takes submissions while its live config has a round in progress: the event is
    /// running and a scoring round (1 or more) is open. Returns the refusal, or null when open for
    /// <paramref name="round"/>.
    /// </summary>
    protected async Task<string> SubmissionRefusalAsync(Guid eventId, int round)
    {
        var config = await Db.LiveEventConfigs.FirstOrDefaultAsync(c => c.EventId == eventId);
        if (config == null || config.CurrentEventState != LiveEventState.InProgress || config.ScoringRound == 0)
            return "This event is not currently accepting score submissions.";
        if (round != config.ScoringRound)
            return $"Only round {config.ScoringRound} is accepting score submissions.";
        return null;
    }
}
