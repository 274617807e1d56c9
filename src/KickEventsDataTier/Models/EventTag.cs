namespace KickEventsDataTier.Models;

/// <summary>
/// Links a tag to an event (an element of <see cref="Event.Tags"/>).
/// </summary>
public class EventTag
{
    public Guid Id { get; set; }
    public Tag Tag { get; set; }
}
