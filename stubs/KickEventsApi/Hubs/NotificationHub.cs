// Stand-in for the missing Kick_Events backend API: the SignalR hub the client listens on.
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;

namespace KickEventsApi.Hubs;

/// <summary>
/// The client only listens: every message is pushed by the API when its data changes.
/// </summary>
[Authorize]
public class NotificationHub : Hub
{
}

/// <summary>
/// Hub users are known by their account id, the token's "jti" claim.
/// </summary>
public class AccountIdProvider : IUserIdProvider
{
    public string GetUserId(HubConnectionContext connection) => connection.User?.FindFirst("jti")?.Value;
}
