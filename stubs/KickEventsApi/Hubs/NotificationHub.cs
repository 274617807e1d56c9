// Stand-in for the missing Kick_Events backend API: the SignalR hub the client listens on.
using KickEventsApi.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Hubs;

/// <summary>
/// The client only listens: every message is pushed by the API when its data changes, and a new
/// connection is sent its account's current notification count.
/// </summary>
[Authorize]
public class NotificationHub : Hub
{
    private readonly ApiDbContext db;

    public NotificationHub(ApiDbContext db)
    {
        this.db = db;
    }

    public override async Task OnConnectedAsync()
    {
        var accountId = Guid.Parse(Context.UserIdentifier);
        var count = await db.Notifications.CountAsync(n => EF.Property<Guid>(n, Shadow.AccountId) == accountId);
        await Clients.Caller.SendAsync("UpdateNotificationCount", count);
        await base.OnConnectedAsync();
    }
}

/// <summary>
/// Hub users are known by their account id, the token's "jti" claim.
/// </summary>
public class AccountIdProvider : IUserIdProvider
{
    public string GetUserId(HubConnectionContext connection) => connection.User?.FindFirst("jti")?.Value;
}
