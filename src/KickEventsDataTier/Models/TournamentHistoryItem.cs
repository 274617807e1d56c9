namespace KickEventsDataTier.Models;

/// <summary>
/// One event in an account's tournament history.
/// </summary>
public class TournamentHistoryItem
{
    public Event Event { get; set; }
    public bool IsWinner { get; set; }
}
