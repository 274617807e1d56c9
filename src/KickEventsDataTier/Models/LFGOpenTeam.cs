namespace KickEventsDataTier.Models;

/// <summary>
/// A team looking for players in an event.
/// </summary>
public class LFGOpenTeam
{
    public Guid Id { get; set; }
    public Event Event { get; set; }
    public Team Team { get; set; }
}
