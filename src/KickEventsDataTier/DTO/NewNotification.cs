using KickEventsDataTier.Models;

namespace KickEventsDataTier.DTO;

/// <summary>
/// A notification to send. ToType says who receives it; ToId is the user, team or event id
/// (unused for All).
/// </summary>
public class NewNotification
{
    public string Message { get; set; }

    public NewNotificationToType ToType { get; set; }
    public Guid ToId { get; set; }

    public bool SendEmail { get; set; }
    public bool SendPush { get; set; }
    public bool SendDiscord { get; set; }
    public string PushUrl { get; set; }

    public string ActionButton1Text { get; set; }
    public NotificationButtonMethodType ActionButton1Method { get; set; }
    public string ActionButton1Url { get; set; }

    public string ActionButton2Text { get; set; }
    public NotificationButtonMethodType ActionButton2Method { get; set; }
    public string ActionButton2Url { get; set; }
}
