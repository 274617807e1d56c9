// Stand-in for the missing Kick_Events backend API: an account's tournament history for its profile.
using KickEventsDataTier.Enum;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

public partial class AccountController
{
    /// <summary>
    /// The events that have started in which the account took part (an approved registration, or an
    /// accepted place on one of the event's teams), newest first. A completed event is a win when
    /// the account's team won the last bracket round (Brackets), or when the account or its team
    /// has the highest sum of approved scores (Ranked).
    /// </summary>
    [HttpGet("TournamentHistory/{accountId:guid}")]
    public async Task<ActionResult<AccountTournamentHistory>> TournamentHistory(Guid accountId)
    {
        var account = await Db.Accounts.FindAsync(accountId);
        if (account == null)
            return NotFound();
        var teamIds = await Db.TeamMembers.Where(m => m.AccountId == accountId && m.AcceptedInvite).Select(m => m.TeamId)
            .Union(Db.Teams.Where(t => t.TeamOwner.Id == accountId).Select(t => t.Id)).ToListAsync();
        var eventIds = await Db.EventRegistrations.Where(r => r.Account.Id == accountId && r.IsApproved).Select(r => r.Event.Id)
            .Union(Db.Teams.Where(t => teamIds.Contains(t.Id) && t.Event != null).Select(t => t.Event.Id)).ToListAsync();
        var now = DateTime.UtcNow;
        var events = await Db.Events.Include(e => e.EventType).ThenInclude(t => t.Game)
            .Where(e => eventIds.Contains(e.Id) && (e.EventCompleted || e.StartDateTime <= now)).ToListAsync();

        var history = new AccountTournamentHistory { Account = account };
        foreach (var evt in events.OrderByDescending(e => e.StartDateTime))
            history.TournamentHistory.Add(new TournamentHistoryItem { Event = evt, IsWinner = evt.EventCompleted && await IsWinner(evt, accountId, teamIds) });
        history.Tournaments = history.TournamentHistory.Count;
        history.Wins = history.TournamentHistory.Count(h => h.IsWinner);
        return history;
    }

    private async Task<bool> IsWinner(Event evt, Guid accountId, List<Guid> teamIds)
    {
        if (evt.EventType?.EventStyle == EventStyleEnum.Ranked)
        {
            // Decimals are summed in memory (SQLite cannot).
            var scores = (await Db.RankedEventResults.Where(r => r.Event.Id == evt.Id && r.IsApproved)
                    .Select(r => new { Team = (Guid?)r.Team.Id, Competitor = (Guid?)r.Competitor.Id, r.CalculatedScore }).ToListAsync())
                .GroupBy(r => r.Team ?? r.Competitor).Select(g => new { Id = g.Key, Score = g.Sum(r => r.CalculatedScore) })
                .OrderByDescending(g => g.Score).FirstOrDefault();
            return scores?.Id != null && (scores.Id == accountId || teamIds.Contains(scores.Id.Value));
        }
        var final = await Db.LeaderboardResults.Where(r => r.Event.Id == evt.Id)
            .OrderByDescending(r => r.Round).Select(r => new { A = (Guid?)r.TeamA.Id, B = (Guid?)r.TeamB.Id, r.TeamAScore, r.TeamBScore })
            .FirstOrDefaultAsync();
        var winner = final == null || final.TeamAScore == final.TeamBScore ? null : final.TeamAScore > final.TeamBScore ? final.A : final.B;
        return winner != null && teamIds.Contains(winner.Value);
    }
}
