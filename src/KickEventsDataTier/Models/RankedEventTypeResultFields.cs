namespace KickEventsDataTier.Models;

/// <summary>
/// A stat field competitors fill in for each match of a Ranked event type.
/// </summary>
public class RankedEventTypeResultFields
{
    public Guid Id { get; set; }
    public EventType EventType { get; set; }
    public string FieldName { get; set; }
    public string FieldDescription { get; set; }
    public int DisplayOrder { get; set; }
}
