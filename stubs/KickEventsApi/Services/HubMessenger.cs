// Stand-in for the missing Kick_Events backend API: pushes the hub messages the client listens for.
using KickEventsApi.Hubs;
using Microsoft.AspNetCore.SignalR;

namespace KickEventsApi.Services;

public class HubMessenger
{
    private readonly IHubContext<NotificationHub> hub;

    public HubMessenger(IHubContext<NotificationHub> hub)
    {
        this.hub = hub;
    }

    public Task NotificationCount(Guid accountId, int count) =>
        hub.Clients.User(accountId.ToString()).SendAsync("UpdateNotificationCount", count);

    /// <summary>
    /// Tells one account's browsers, or all when no account is named, to drop cached entries.
    /// </summary>
    public Task ClearCachePath(string path, Guid? accountId = null) =>
        (accountId == null ? hub.Clients.All : hub.Clients.User(accountId.ToString())).SendAsync("ClearCachePath", path);

    public Task SubmittedScoresUpdated() => hub.Clients.All.SendAsync("SubmittedScoresUpdated");

    public Task LeaderboardResultsUpdated() => hub.Clients.All.SendAsync("LeaderboardResultsUpdated");

    public Task DiscordStatus(string notes) => hub.Clients.All.SendAsync("DiscordStatus", notes);
}
