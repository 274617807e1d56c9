/*
 * Holds a team entered in one event, with its owner account and a member list that starts empty
 * rather than null.
 */
namespace KickEventsDataTier.Models;

/// <summary>
/// A team registered for one event.
/// </summary>
public class Team
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string TeamLogoURL { get; set; }
    public DateTime CreatedDateTime { get; set; }

    public Event Event { get; set; }
    public Account TeamOwner { get; set; }
    public List<TeamMember> Members { get; set; } = new();
}
