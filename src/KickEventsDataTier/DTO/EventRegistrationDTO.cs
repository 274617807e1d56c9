using KickEventsDataTier.Enum;

namespace KickEventsDataTier.DTO;

/// <summary>
/// An event registration flattened with the account and event details the pages show.
/// </summary>
public class EventRegistrationDTO
{
    public Guid Id { get; set; }

    public Guid EventId { get; set; }
    public string EventName { get; set; }
    public DateTime EventStartDateTime { get; set; }

    public Guid AccountId { get; set; }
    public string PlatformUsername { get; set; }
    public StreamingPlatformEnum StreamingPlatform { get; set; }
    public string ProfilePicURL { get; set; }
    public string GamerTag { get; set; }

    public bool IsConfirmed { get; set; }
    public DateTime? UserConfirmationDateTime { get; set; }
}
