// Stand-in for the missing Kick_Events backend API: notifications (one stored per receiving account) and push subscriptions.
using KickEventsApi.Data;
using KickEventsApi.Services;
using KickEventsDataTier.DTO;
using KickEventsDataTier.Enum;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

[Authorize]
[Route("Notification")]
public class NotificationController : ApiControllerBase
{
    private readonly StandInMail mail;

    public NotificationController(StandInMail mail)
    {
        this.mail = mail;
    }

    /// <summary>The caller's inbox, newest first.</summary>
    [HttpGet]
    public async Task<List<Notification>> Get()
    {
        var mine = await Db.Notifications.Where(n => EF.Property<Guid>(n, Shadow.AccountId) == CurrentAccountId).ToListAsync();
        return mine.OrderByDescending(n => n.Date).ToList();
    }

    /// <summary>
    /// Stores one copy for every receiver of the target: one account (User), a team's owner and
    /// accepted members (Team), an event's registrants (EventRegistrant, Admin only) or every
    /// account (All, Admin only). Each receiver's badge is told its new count; e-mail and push are
    /// written to the log; a Discord one is kept as a global announcement.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Post([FromBody] NewNotification newNotification)
    {
        if (newNotification == null || string.IsNullOrWhiteSpace(newNotification.Message))
            return BadRequest("The notification has no message.");
        var isAdmin = User.IsInRole(nameof(AccountPermissionRolesEnum.Admin));
        List<Guid> receivers;
        switch (newNotification.ToType)
        {
            case NewNotificationToType.User:
                if (!await Db.Accounts.AnyAsync(a => a.Id == newNotification.ToId))
                    return NotFound("Account not found.");
                receivers = new List<Guid> { newNotification.ToId };
                break;
            case NewNotificationToType.Team:
                var team = await Db.Teams.Include(t => t.TeamOwner).Include(t => t.Members).FirstOrDefaultAsync(t => t.Id == newNotification.ToId);
                if (team == null)
                    return NotFound("Team not found.");
                receivers = team.Members.Where(m => m.AcceptedInvite).Select(m => m.AccountId).ToList();
                if (team.TeamOwner != null)
                    receivers.Add(team.TeamOwner.Id);
                break;
            case NewNotificationToType.EventRegistrant:
                if (!isAdmin)
                    return Forbid();
                if (!await Db.Events.AnyAsync(e => e.Id == newNotification.ToId))
                    return NotFound("Event not found.");
                receivers = await Db.EventRegistrations.Where(r => r.Event.Id == newNotification.ToId && r.Account != null).Select(r => r.Account.Id).ToListAsync();
                break;
            case NewNotificationToType.All:
                if (!isAdmin)
                    return Forbid();
                receivers = await Db.Accounts.Select(a => a.Id).ToListAsync();
                break;
            default:
                return BadRequest("Unknown receiver type.");
        }
        receivers = receivers.Distinct().ToList();
        if (receivers.Count == 0)
            return BadRequest("There is no one to receive this notification.");

        var sender = await Db.Accounts.FindAsync(CurrentAccountId);
        var now = DateTime.UtcNow;
        foreach (var accountId in receivers)
        {
            var notification = new Notification
            {
                Id = Guid.NewGuid(),
                From = sender?.PlatformUsername,
                Message = newNotification.Message,
                Date = now,
                ActionButton1Text = newNotification.ActionButton1Text,
                ActionButton1Method = newNotification.ActionButton1Method,
                ActionButton1Url = newNotification.ActionButton1Url,
                ActionButton2Text = newNotification.ActionButton2Text,
                ActionButton2Method = newNotification.ActionButton2Method,
                ActionButton2Url = newNotification.ActionButton2Url
            };
            Db.Notifications.Add(notification);
            Db.Entry(notification).Property(Shadow.AccountId).CurrentValue = accountId;
        }
        if (newNotification.SendDiscord)
            Db.WebhookMessages.Add(new WebhookMessage { Id = Guid.NewGuid(), Channel = "announcement:notification", Body = newNotification.Message, ReceivedUtc = now });
        await Db.SaveChangesAsync();

        var accounts = await Db.Accounts.Where(a => receivers.Contains(a.Id)).ToListAsync();
        var ids = receivers.Select(r => r.ToString()).ToList();
        var subscriptions = newNotification.SendPush
            ? await Db.NotificationSubscriptions.Where(s => ids.Contains(s.UserId)).ToListAsync()
            : new List<NotificationSubscription>();
        foreach (var account in accounts)
        {
            if (newNotification.SendEmail && !string.IsNullOrEmpty(account.Email))
                mail.SendEmail(account.Email, $"New notification from {sender?.PlatformUsername}", newNotification.Message);
            foreach (var subscription in subscriptions.Where(s => s.UserId == account.Id.ToString()))
                mail.SendPush(subscription.Url, newNotification.Message, newNotification.PushUrl);
            await Hub.NotificationCount(account.Id, await CountAsync(account.Id));
        }
        return Ok($"Notification sent to {receivers.Count} account(s).");
    }

    /// <summary>Deletes one of the caller's own notifications.</summary>
    [HttpDelete("{notificationId:guid}")]
    public async Task<IActionResult> Delete(Guid notificationId)
    {
        var notification = await Db.Notifications.FirstOrDefaultAsync(n => n.Id == notificationId && EF.Property<Guid>(n, Shadow.AccountId) == CurrentAccountId);
        if (notification == null)
            return NotFound("Notification not found.");
        Db.Notifications.Remove(notification);
        await Db.SaveChangesAsync();
        await Hub.NotificationCount(CurrentAccountId, await CountAsync(CurrentAccountId));
        return Ok();
    }

    /// <summary>Keeps this browser's push subscription for the caller (one per endpoint url).</summary>
    [HttpPut("subscribe")]
    public async Task<IActionResult> Subscribe([FromBody] NotificationSubscription subscription)
    {
        if (subscription == null || string.IsNullOrEmpty(subscription.Url))
            return BadRequest("The subscription has no endpoint.");
        if (subscription.UserId != CurrentAccountId.ToString())
            return Forbid();
        var kept = await Db.NotificationSubscriptions.FirstOrDefaultAsync(s => s.Url == subscription.Url);
        if (kept == null)
        {
            kept = new NotificationSubscription { Id = Guid.NewGuid(), Url = subscription.Url };
            Db.NotificationSubscriptions.Add(kept);
        }
        kept.UserId = subscription.UserId;
        kept.P256dh = subscription.P256dh;
        kept.Auth = subscription.Auth;
        await Db.SaveChangesAsync();
        return Ok();
    }

    private Task<int> CountAsync(Guid accountId) =>
        Db.Notifications.CountAsync(n => EF.Property<Guid>(n, Shadow.AccountId) == accountId);
}
