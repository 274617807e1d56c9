namespace KickEventsDataTier.Models;

/// <summary>
/// A notification shown to a user, with up to two action buttons.
/// </summary>
public class Notification
{
    public Guid Id { get; set; }
    public string From { get; set; }
    public string Message { get; set; }
    public DateTime Date { get; set; }

    public string ActionButton1Text { get; set; }
    public NotificationButtonMethodType ActionButton1Method { get; set; }
    public string ActionButton1Url { get; set; }

    public string ActionButton2Text { get; set; }
    public NotificationButtonMethodType ActionButton2Method { get; set; }
    public string ActionButton2Url { get; set; }
}
