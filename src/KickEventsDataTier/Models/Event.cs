/*
 * Describes one scheduled event: its start and completion flag, media links and rules, its event
 * type and game account type, and the tags linked to it.
 */
namespace KickEventsDataTier.Models;

/// <summary>
/// A scheduled event (tournament).
/// </summary>
public class Event
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public DateTime StartDateTime { get; set; }
    public bool EventCompleted { get; set; }

    public string EventLogoURL { get; set; }
    public string BackgroundYouTubeVideo { get; set; }
    public string VODLink { get; set; }
    public string EventRules { get; set; }

    public EventType EventType { get; set; }
    public GameAccountType GameAccountType { get; set; }
    /// <summary>
    /// Starts as an empty list, so tags can be added without a null check.
    /// </summary>
    public List<EventTag> Tags { get; set; } = new();
}
