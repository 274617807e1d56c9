namespace KickEventsDataTier.Models;

/// <summary>
/// An account looking for a team in an event.
/// </summary>
public class LFGFreeAgent
{
    public Guid Id { get; set; }
    public Event Event { get; set; }
    public Account Account { get; set; }
}
