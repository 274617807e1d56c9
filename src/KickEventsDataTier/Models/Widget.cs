namespace KickEventsDataTier.Models;

/// <summary>
/// A named value shown for a game or an event type, in display order.
/// </summary>
public class Widget
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string Value { get; set; }
    public int Order { get; set; }
    public Game Game { get; set; }
    public EventType EventType { get; set; }
}
