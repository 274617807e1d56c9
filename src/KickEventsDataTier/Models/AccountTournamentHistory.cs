namespace KickEventsDataTier.Models;

/// <summary>
/// An account's tournament record for its profile page.
/// </summary>
public class AccountTournamentHistory
{
    public Account Account { get; set; }
    public int Tournaments { get; set; }
    public int Wins { get; set; }
    public List<TournamentHistoryItem> TournamentHistory { get; set; } = new();
}
