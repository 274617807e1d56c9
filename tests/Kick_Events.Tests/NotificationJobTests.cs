using Bunit;
using Kick_Events.Pages.Admin_Pages;
using Kick_Events.Services;
using Kick_Events.Shared;
using Kick_Events.Tests.Support;
using KickEventsApi.Data;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Kick_Events.Tests;

/// <summary>
/// Admin notifications, the receiver's badge and inbox, and push subscription, through the real
/// pages and the in-process stand-in.
/// </summary>
public class NotificationJobTests : ClientTestBase
{
    public NotificationJobTests(ApiFactory api) : base(api) { }

    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    private List<Notification> InboxOf(Guid accountId) => Api.WithDb(db =>
        db.Notifications.Where(n => EF.Property<Guid>(n, Shadow.AccountId) == accountId).ToList());

    /// <summary>An upcoming event with the given registrants; the page reads the list from its cache.</summary>
    private async Task<Guid> CreateEventAsync(string name, params Guid[] registrants)
    {
        var id = Api.WithDb(db =>
        {
            var added = new Event { Id = Guid.NewGuid(), Name = name, StartDateTime = DateTime.UtcNow.AddDays(7) };
            db.Events.Add(added);
            foreach (var accountId in registrants)
                db.EventRegistrations.Add(new EventRegistration { Id = Guid.NewGuid(), Event = added, Account = db.Accounts.Find(accountId), RegistrationDateTime = DateTime.UtcNow });
            db.SaveChanges();
            return added.Id;
        });
        return id;
    }

    private static void Send(IRenderedComponent<AdminNotifs> page, string radioValue, string message)
    {
        Act(() => page.FindAll("input[type=radio]").Single(r => r.GetAttribute("value") == radioValue).Change(radioValue));
        Act(() => page.Find("textarea").Change(message));
        Act(() => page.FindAll("button").Single(b => b.TextContent == "Send").Click());
    }

    /// <summary>Waits for a result that no render announces (an alert, a stored record).</summary>
    internal static async Task Eventually(Action assertion)
    {
        for (var i = 0; ; i++)
        {
            try { assertion(); return; }
            catch (Exception) when (i < 100) { await Task.Delay(100); }
        }
    }

    private async Task WaitForBadge(IRenderedComponent<TopNavBar> nav, string count)
    {
        // The hub handler sets the count off the renderer's thread, so the bar is drawn again here.
        for (var i = 0; i < 100 && nav.FindAll(".button_badge").FirstOrDefault()?.TextContent != count; i++)
        {
            await Task.Delay(100);
            nav.Render();
        }
        Assert.Equal(count, nav.Find(".button_badge").TextContent);
    }

    [Fact]
    public async Task Admin_sends_to_everyone_and_to_registrants_the_receivers_badge_updates_and_the_popup_lists_and_deletes()
    {
        var receiver = await CreateAccountAsync("receiver@example.com");
        await SignInAsync("receiver@example.com");
        var nav = Render<TopNavBar>();
        var hub = Services.GetRequiredService<HubConnection>();
        for (var i = 0; i < 100 && hub.State != HubConnectionState.Connected; i++) await Task.Delay(100);

        // The hub keeps the receiver's identity; the page's requests now carry the Admin's token.
        await SignInAsync(ApiFactory.AdminEmail, ApiFactory.AdminPassword);
        var eventId = await CreateEventAsync("Spring Cup", receiver);
        var page = Render<AdminNotifs>();
        page.WaitForAssertion(() => Assert.Contains("Spring Cup", page.Markup), Wait);
        Send(page, "2", "Hello everyone");
        page.WaitForAssertion(() => Assert.Single(InboxOf(receiver)), Wait);
        await WaitForBadge(nav, "1");

        Act(() => page.Find("select").Change(eventId.ToString()));
        Act(() => page.Find("input[aria-label='Discord checkbox']").Change(true));
        Send(page, "3", "Spring Cup check-in is open");
        page.WaitForAssertion(() => Assert.Equal(2, InboxOf(receiver).Count), Wait);
        Assert.Equal("Spring Cup check-in is open", Api.WithDb(db => db.WebhookMessages.Single(m => m.Channel.StartsWith("announcement:"))).Body);
        await WaitForBadge(nav, "2");
        Assert.Equal("", page.Find("textarea").GetAttribute("value") ?? "");
        Assert.All(InboxOf(receiver), n => Assert.Equal("SiteAdmin", n.From));

        await SignInAsync("receiver@example.com");
        Act(() => nav.WaitForElement(".notif", Wait).Click());
        var popup = nav.FindComponent<NotifPopup>();
        popup.WaitForAssertion(() => Assert.Contains("Spring Cup check-in is open", popup.Markup), Wait);
        Assert.Contains("Hello everyone", popup.Markup);
        Act(() => popup.FindAll("button.bg-transparent")[0].Click());
        popup.WaitForAssertion(() => Assert.Single(InboxOf(receiver)), Wait);
        await WaitForBadge(nav, "1");
        popup.WaitForAssertion(() => Assert.DoesNotContain("Spring Cup check-in is open", popup.Markup), Wait);
        Act(() => popup.Find("button.bg-transparent").Click());
        popup.WaitForAssertion(() => Assert.Contains("d-none", popup.Find(".toast-container").GetAttribute("class")), Wait);
        Assert.Empty(InboxOf(receiver));
    }

    [Fact]
    public async Task Receivers_are_picked_by_target_type_and_senders_and_empty_targets_are_checked()
    {
        var picked = await CreateAccountAsync("picked@example.com");
        var owner = await CreateAccountAsync("owner@example.com");
        var member = await CreateAccountAsync("member@example.com");
        var invited = await CreateAccountAsync("invited@example.com");
        var registrant = await CreateAccountAsync("registrant@example.com");
        var teamId = Api.WithDb(db =>
        {
            var team = new Team { Id = Guid.NewGuid(), Name = "Blue", TeamOwner = db.Accounts.Find(owner) };
            team.Members.Add(new TeamMember { Id = Guid.NewGuid(), AccountId = member, AcceptedInvite = true });
            team.Members.Add(new TeamMember { Id = Guid.NewGuid(), AccountId = invited, AcceptedInvite = false });
            db.Teams.Add(team);
            db.SaveChanges();
            return team.Id;
        });
        await SignInAsync(ApiFactory.AdminEmail, ApiFactory.AdminPassword);
        var eventId = await CreateEventAsync("Receivers Cup", registrant);
        var page = Render<AdminNotifs>();
        page.WaitForAssertion(() => Assert.Contains("Receivers Cup", page.Markup), Wait);

        // No account picked: the stand-in refuses and the page shows why.
        Send(page, "0", "To nobody");
        await Eventually(() => Assert.Contains(JSInterop.Invocations["alert"], c => c.Arguments[0].ToString().Contains("Account not found.")));

        await page.InvokeAsync(() => page.FindComponent<AccountSearch>().Instance.AccountIdChanged.InvokeAsync(picked));
        Send(page, "0", "To one account");
        page.WaitForAssertion(() => Assert.Single(InboxOf(picked)), Wait);
        Assert.All(new[] { owner, member, invited, registrant }, id => Assert.Empty(InboxOf(id)));

        await page.InvokeAsync(() => page.FindComponent<TeamSearch>().Instance.TeamIdChanged.InvokeAsync(teamId));
        Send(page, "1", "To the team");
        page.WaitForAssertion(() => Assert.Single(InboxOf(member)), Wait);
        Assert.Single(InboxOf(owner));
        Assert.Empty(InboxOf(invited));

        Act(() => page.Find("select").Change(eventId.ToString()));
        Send(page, "3", "To the registrants");
        page.WaitForAssertion(() => Assert.Single(InboxOf(registrant)), Wait);
        Assert.Single(InboxOf(picked));

        // A plain user may write to an account but not to everyone.
        await SignInAsync("picked@example.com");
        var userPage = Render<AdminNotifs>();
        userPage.WaitForAssertion(() => Assert.Contains("Receivers Cup", userPage.Markup), Wait);
        Send(userPage, "2", "To everyone from a user");
        await Eventually(() => Assert.Contains(JSInterop.Invocations["alert"], c => c.Arguments[0].ToString().StartsWith("Notification failed to send.")));
        Assert.Empty(InboxOf(invited));
    }

    [Fact]
    public async Task Popup_buttons_navigate_with_the_notification_id_or_call_the_api_and_then_delete_it()
    {
        var id = await CreateAccountAsync("buttons@example.com");
        var notificationId = Guid.NewGuid();
        Api.WithDb(db =>
        {
            var n = new Notification
            {
                Id = notificationId, From = "SiteAdmin", Message = "Join us", Date = DateTime.UtcNow,
                ActionButton1Text = "Open", ActionButton1Method = NotificationButtonMethodType.Route, ActionButton1Url = "/register?teamid=abc",
                ActionButton2Text = "Check", ActionButton2Method = NotificationButtonMethodType.Get, ActionButton2Url = "Notification"
            };
            db.Notifications.Add(n);
            db.Entry(n).Property(Shadow.AccountId).CurrentValue = id;
            return db.SaveChanges();
        });
        await SignInAsync("buttons@example.com");
        var nav = Render<TopNavBar>();
        Act(() => nav.WaitForElement(".notif", Wait).Click());
        var popup = nav.FindComponent<NotifPopup>();
        popup.WaitForAssertion(() => Assert.Contains("Join us", popup.Markup), Wait);

        Act(() => popup.FindAll("button").Single(b => b.TextContent == "Open").Click());
        popup.WaitForAssertion(() => Assert.EndsWith($"/register?teamid=abc&notificationid={notificationId}", Services.GetRequiredService<NavigationManager>().Uri), Wait);
        Assert.Single(InboxOf(id));

        Act(() => nav.WaitForElement(".notif", Wait).Click());
        popup.WaitForAssertion(() => Assert.Contains("Check", popup.Markup), Wait);
        Act(() => popup.FindAll("button").Single(b => b.TextContent == "Check").Click());
        popup.WaitForAssertion(() => Assert.Empty(InboxOf(id)), Wait);
    }

    [Fact]
    public async Task A_receiver_who_signs_in_with_unread_notifications_sees_their_count_when_the_hub_connects()
    {
        var id = await CreateAccountAsync("unread@example.com");
        Api.WithDb(db =>
        {
            foreach (var message in new[] { "First", "Second" })
            {
                var n = new Notification { Id = Guid.NewGuid(), From = "SiteAdmin", Message = message, Date = DateTime.UtcNow };
                db.Notifications.Add(n);
                db.Entry(n).Property(Shadow.AccountId).CurrentValue = id;
            }
            return db.SaveChanges();
        });
        await SignInAsync("unread@example.com");
        var nav = Render<TopNavBar>();
        await WaitForBadge(nav, "2");
    }

    [Fact]
    public async Task NotificationPrompt_subscribes_this_browser_and_the_stand_in_keeps_it_for_the_account()
    {
        var id = await CreateAccountAsync("push@example.com");
        await SignInAsync("push@example.com");
        JSInterop.Setup<bool>("blazorPushNotifications.isNotificationsEnabled").SetResult(false);
        JSInterop.Setup<NotificationSubscription>("blazorPushNotifications.requestSubscription")
            .SetResult(new NotificationSubscription { Url = "https://push.example/endpoint-1", P256dh = "key", Auth = "secret" });
        // The prompt sits on the account's own profile page.
        Services.GetRequiredService<NavigationManager>().NavigateTo("/Profile");
        var prompt = Render<Kick_Events.Pages.Social_Pages.Profile>();
        prompt.WaitForAssertion(() => Assert.Contains("Enable Push Notifications", prompt.Markup), Wait);

        Act(() => prompt.FindAll("button").Single(b => b.TextContent == "Enable Push Notifications").Click());
        prompt.WaitForAssertion(() => Assert.Contains("Push notifications are enabled.", prompt.Markup), Wait);
        var kept = Api.WithDb(db => db.NotificationSubscriptions.Single(s => s.Url == "https://push.example/endpoint-1"));
        Assert.Equal((id.ToString(), "key", "secret"), (kept.UserId, kept.P256dh, kept.Auth));
    }
}
