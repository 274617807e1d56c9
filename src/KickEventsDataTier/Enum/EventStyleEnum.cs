namespace KickEventsDataTier.Enum;

/// <summary>
/// How an event is played and scored.
/// </summary>
public enum EventStyleEnum
{
    /// <summary>Team matchups arranged in rounds and matches, scored per matchup.</summary>
    Brackets = 0,

    /// <summary>Competitors submit per-match stats that are scored and summed on a ranked scoreboard.</summary>
    Ranked = 1
}
