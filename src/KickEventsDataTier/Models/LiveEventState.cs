namespace KickEventsDataTier.Models;

/// <summary>
/// State of a live event.
/// </summary>
public enum LiveEventState
{
    NotStarted = 0,
    InProgress = 1,
    Concluded = 2
}
