namespace KickEventsDataTier.Models;

/// <summary>
/// What a notification button does with its URL: navigate to it (Route) or send that HTTP
/// request to the API.
/// </summary>
public enum NotificationButtonMethodType
{
    Route = 0,
    Get = 1,
    Post = 2,
    Patch = 3,
    Delete = 4
}
