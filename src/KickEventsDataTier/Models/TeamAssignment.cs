namespace KickEventsDataTier.Models;

/// <summary>
/// Places a team in a bracket slot: round, match and position (0 = team A, 1 = team B).
/// </summary>
public class TeamAssignment
{
    public Guid Id { get; set; }
    public Event Event { get; set; }
    public Team Team { get; set; }
    public int Round { get; set; }
    public int Match { get; set; }
    public int Position { get; set; }
}
