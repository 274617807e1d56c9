namespace KickEventsDataTier.Models;

/// <summary>
/// An account's registration for an event.
/// </summary>
public class EventRegistration
{
    public Guid Id { get; set; }
    public Event Event { get; set; }
    public Account Account { get; set; }
    public DateTime RegistrationDateTime { get; set; }
    public bool IsApproved { get; set; }
}
