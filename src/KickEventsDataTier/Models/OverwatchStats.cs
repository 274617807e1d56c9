namespace KickEventsDataTier.Models;

/// <summary>
/// Overwatch player stats as returned by the GameStats/Overwatch endpoint (OverFast-style JSON,
/// hence the lower-case names). Callers import the nested types with
/// <c>using static KickEventsDataTier.Models.OverwatchStats;</c>.
/// </summary>
public static class OverwatchStats
{
    public class OverwatchStatsResult
    {
        public Summary summary { get; set; }

        /// <summary>Set instead of a summary when the lookup failed.</summary>
        public string error { get; set; }
    }

    public class Summary
    {
        public string username { get; set; }
        public Competitive competitive { get; set; }
    }

    public class Competitive
    {
        public CompetitivePlatform pc { get; set; }
    }

    public class CompetitivePlatform
    {
        public CompetitiveRole tank { get; set; }
        public CompetitiveRole damage { get; set; }
        public CompetitiveRole support { get; set; }
    }

    public class CompetitiveRole
    {
        public string division { get; set; }
        public int tier { get; set; }
        public string rank_icon { get; set; }
        public string tier_icon { get; set; }
    }
}
