namespace KickEventsDataTier.Models;

/// <summary>
/// A browser push subscription. Url, P256dh and Auth come from the browser's push service.
/// </summary>
public class NotificationSubscription
{
    public Guid Id { get; set; }
    public string UserId { get; set; }
    public string Url { get; set; }
    public string P256dh { get; set; }
    public string Auth { get; set; }
}
