namespace KickEventsDataTier.Models;

/// <summary>
/// Live state of a running event: its state, the round being played and the round open for
/// score submissions (0 = closed).
/// </summary>
public class LiveEventConfig
{
    public Guid Id { get; set; }
    public Guid EventId { get; set; }
    public LiveEventState CurrentEventState { get; set; }
    public int CurrentRound { get; set; }
    public int ScoringRound { get; set; }
}
