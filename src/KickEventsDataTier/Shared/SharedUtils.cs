using KickEventsDataTier.Models;

namespace KickEventsDataTier.Shared;

/// <summary>
/// Rules shared by the client and the API.
/// </summary>
public static class SharedUtils
{
    /// <summary>
    /// How long before an event's start registrants can confirm their attendance.
    /// </summary>
    public static readonly TimeSpan ConfirmWindowLength = TimeSpan.FromHours(24);

    /// <summary>
    /// True while registrants can confirm attendance: from 24 hours before the event starts
    /// until it starts (start excluded). A UTC start is compared with the current UTC time,
    /// any other start with the current local time.
    /// </summary>
    public static bool IsConfirmWindow(DateTime eventStart)
    {
        DateTime now = eventStart.Kind == DateTimeKind.Utc ? DateTime.UtcNow : DateTime.Now;
        return now >= eventStart - ConfirmWindowLength && now < eventStart;
    }

    /// <summary>
    /// The confirm window as text for "confirm ... between {window}", e.g.
    /// "1/4/2026 6:00 PM and 1/5/2026 6:00 PM", in local time (a UTC start is converted).
    /// </summary>
    public static string GetConfirmationWindow(DateTime eventStart)
    {
        DateTime start = eventStart.Kind == DateTimeKind.Utc ? eventStart.ToLocalTime() : eventStart;
        DateTime opens = start - ConfirmWindowLength;
        return $"{opens.ToShortDateString()} {opens.ToShortTimeString()} and {start.ToShortDateString()} {start.ToShortTimeString()}";
    }

    /// <summary>
    /// Totals approved ranked results per competitor: per team when <paramref name="isTeams"/>,
    /// otherwise per account. Each row's score is the sum of the competitor's
    /// <see cref="RankedEventResult.CalculatedScore"/> over its approved results. Results that are
    /// not approved or have no team/account are skipped. Rows are ordered by score, highest first
    /// (ties by name).
    /// </summary>
    public static List<RankedScoreboardItem> GetTotalRankedScore(List<RankedEventResult> results, bool isTeams)
    {
        if (results == null)
        {
            return new List<RankedScoreboardItem>();
        }

        IEnumerable<RankedEventResult> approved = results.Where(r => r != null && r.IsApproved);

        IEnumerable<RankedScoreboardItem> rows;
        if (isTeams)
        {
            rows = approved
                .Where(r => r.Team != null)
                .GroupBy(r => r.Team.Id)
                .Select(g => new RankedScoreboardItem
                {
                    CompetitorId = g.Key,
                    Name = g.First().Team.Name,
                    isTeam = true,
                    Score = g.Sum(r => r.CalculatedScore)
                });
        }
        else
        {
            rows = approved
                .Where(r => r.Competitor != null)
                .GroupBy(r => r.Competitor.Id)
                .Select(g => new RankedScoreboardItem
                {
                    CompetitorId = g.Key,
                    Name = g.First().Competitor.PlatformUsername,
                    isTeam = false,
                    Score = g.Sum(r => r.CalculatedScore)
                });
        }

        return rows
            .OrderByDescending(x => x.Score)
            .ThenBy(x => x.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }
}
