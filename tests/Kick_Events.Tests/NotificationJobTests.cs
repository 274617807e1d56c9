/*
 * Drives the admin notification page, the top bar's badge and popup, and the profile's push prompt
 * through bUnit renders against the API the tests host, then checks the database rows each action
 * leaves. Each test creates its accounts and signs in as the right user before rendering. Events
 * and notifications are seeded directly through Api.WithDb. Sends, hub pushes and deletes finish
 * asynchronously, so assertions go through EventuallyAsync or WaitForAssertion, which retry until
 * they pass, rather than running once.
 */
using Bunit;
using Kick_Events.Pages.Admin_Pages;
using Kick_Events.Shared;
using Kick_Events.Tests.Support;
using KickEventsApi.Data;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Components;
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

    /// <summary>
    /// Reads an account's notifications straight from the database through EF.Property on the
    /// shadow property named by Shadow.AccountId. ToList runs the query inside WithDb, so the
    /// returned list does not depend on the context.
    /// </summary>
    private List<Notification> InboxOf(Guid accountId) => Api.WithDb(db =>
        db.Notifications.Where(n => EF.Property<Guid>(n, Shadow.AccountId) == accountId).ToList());

    /// <summary>An upcoming event with the given registrants; the page reads the list from its cache.</summary>
    private Guid CreateEvent(string name, params Guid[] registrants) => Api.WithDb(db =>
    {
        // Seven days past UtcNow keeps the start in the future however long the test takes.
        var added = new Event { Id = Guid.NewGuid(), Name = name, StartDateTime = DateTime.UtcNow.AddDays(7) };
        db.Events.Add(added);
        foreach (var accountId in registrants)
            db.EventRegistrations.Add(new EventRegistration { Id = Guid.NewGuid(), Event = added, Account = db.Accounts.Find(accountId), RegistrationDateTime = DateTime.UtcNow });
        db.SaveChanges();
        return added.Id;
    });

    /// <summary>Sends, and when the stand-in takes it waits for the page to clear its form, which it does after the reply.</summary>
    private static async Task SendAsync(IRenderedComponent<AdminNotifs> page, string radioValue, string message, bool taken = true)
    {
        // Single throws if no radio, or more than one, carries radioValue, so a wrong value fails
        // here instead of sending to another audience.
        await ChangeAsync(page, () => page.FindAll("input[type=radio]").Single(r => r.GetAttribute("value") == radioValue), radioValue);
        await ChangeAsync(page, () => page.Find("textarea"), message);
        await ClickAsync(page, "Send");
        // A refused send leaves the form filled, so waiting for an empty textarea would time out;
        // callers pass taken: false in that case.
        if (taken)
            page.WaitForAssertion(() => Assert.Equal("", page.Find("textarea").GetAttribute("value") ?? ""));
    }

    /// <summary>The hub handler sets the count off the renderer's thread, so the bar is drawn again here.</summary>
    private static Task BadgeAsync(IRenderedComponent<TopNavBar> nav, string count) => EventuallyAsync(() =>
    {
        // EventuallyAsync retries the whole block, so every try redraws the bar before reading the
        // badge text.
        nav.Render();
        Assert.Equal(count, nav.Find(".button_badge").TextContent);
    });

    [Fact]
    public async Task Admin_sends_to_everyone_and_to_registrants_the_receivers_badge_updates_and_the_popup_lists_and_deletes()
    {
        var receiver = await CreateAccountAsync("receiver@example.com");
        await SignInAsync("receiver@example.com");
        // The bar is rendered while signed in as the receiver, so the hub connection that
        // ConnectedHubAsync opens belongs to the receiver.
        var nav = Render<TopNavBar>();
        await ConnectedHubAsync();

        // The hub keeps the receiver's identity; the page's requests now carry the Admin's token.
        await SignInAsync(ApiFactory.AdminEmail, ApiFactory.AdminPassword);
        // The event exists before AdminNotifs renders, so the page's first load already has it
        // with the receiver registered.
        var eventId = CreateEvent("Spring Cup", receiver);
        var page = Render<AdminNotifs>();
        page.WaitForAssertion(() => Assert.Contains("Spring Cup", page.Markup));
        // The disabled sender field shows the name that every stored notification must carry as
        // From.
        page.WaitForAssertion(() => Assert.Equal("SiteAdmin", page.Find("input[disabled]").GetAttribute("value")));
        // The first send must put exactly one row in the receiver's inbox and raise the badge to
        // 1.
        await SendAsync(page, "2", "Hello everyone");
        await EventuallyAsync(() => Assert.Single(InboxOf(receiver)));
        await BadgeAsync(nav, "1");

        // The event and the Discord checkbox are set before the next send; the webhook row checked
        // afterwards comes from that checkbox.
        await ChangeAsync(page, () => page.Find("select"), eventId.ToString());
        await ChangeAsync(page, () => page.Find("input[aria-label='Discord checkbox']"), true);
        await SendAsync(page, "3", "Spring Cup check-in is open");
        await EventuallyAsync(() => Assert.Equal(2, InboxOf(receiver).Count));
        // Single fails on zero or several rows whose channel starts with announcement:, so exactly
        // one announcement was posted.
        Assert.Equal("Spring Cup check-in is open", Api.WithDb(db => db.WebhookMessages.Single(m => m.Channel.StartsWith("announcement:"))).Body);
        await BadgeAsync(nav, "2");
        Assert.All(InboxOf(receiver), n => Assert.Equal("SiteAdmin", n.From));

        // Signing back in as the receiver makes the popup's list and delete requests act on the
        // receiver's own inbox.
        await SignInAsync("receiver@example.com");
        await ClickAsync(nav, () => nav.Find(".notif"));
        var popup = nav.FindComponent<NotifPopup>();
        popup.WaitForAssertion(() => Assert.Contains("Spring Cup check-in is open", popup.Markup));
        Assert.Contains("Hello everyone", popup.Markup);
        // Clicking the first delete button removes the check-in message, the later of the two
        // sends, leaving one row and a badge of 1.
        await ClickAsync(popup, () => popup.FindAll("button.bg-transparent")[0]);
        await EventuallyAsync(() => Assert.Single(InboxOf(receiver)));
        await BadgeAsync(nav, "1");
        popup.WaitForAssertion(() => Assert.DoesNotContain("Spring Cup check-in is open", popup.Markup));
        // With one notification left, Find returns its single delete button; deleting the last one
        // hides the toast container through d-none and empties the inbox.
        await ClickAsync(popup, () => popup.Find("button.bg-transparent"));
        popup.WaitForAssertion(() => Assert.Contains("d-none", popup.Find(".toast-container").GetAttribute("class")));
        Assert.Empty(InboxOf(receiver));
    }

    [Fact]
    public async Task Admin_sends_to_a_picked_account_and_to_a_teams_members_and_the_page_shows_a_refusal()
    {
        var picked = await CreateAccountAsync("picked@example.com");
        var owner = await CreateAccountAsync("owner@example.com");
        var member = await CreateAccountAsync("member@example.com");
        var teamId = Api.WithDb(db =>
        {
            var team = new Team { Id = Guid.NewGuid(), Name = "Blue", TeamOwner = db.Accounts.Find(owner) };
            team.Members.Add(new TeamMember { Id = Guid.NewGuid(), AccountId = member, AcceptedInvite = true });
            db.Teams.Add(team);
            db.SaveChanges();
            return team.Id;
        });
        await SignInAsync(ApiFactory.AdminEmail, ApiFactory.AdminPassword);
        var page = Render<AdminNotifs>();

        // No account picked: the stand-in refuses and the page shows why.
        await SendAsync(page, "0", "To nobody", taken: false);
        await EventuallyAsync(() => Assert.Contains(Alerts, a => a.Contains("Account not found.")));

        // Raising the AccountSearch callback sets the picked account without driving its dropdown;
        // page.InvokeAsync runs it on the renderer's dispatcher.
        await page.InvokeAsync(() => page.FindComponent<AccountSearch>().Instance.AccountIdChanged.InvokeAsync(picked));
        await SendAsync(page, "0", "To one account");
        await EventuallyAsync(() => Assert.Single(InboxOf(picked)));

        // The TeamSearch callback picks the team the same way before the next send.
        await page.InvokeAsync(() => page.FindComponent<TeamSearch>().Instance.TeamIdChanged.InvokeAsync(teamId));
        await SendAsync(page, "1", "To the team");
        // The accepted member gets exactly one notification, and so does the team's owner.
        await EventuallyAsync(() => Assert.Single(InboxOf(member)));
        Assert.Single(InboxOf(owner));
    }

    [Fact]
    public async Task Popup_buttons_navigate_with_the_notification_id_or_call_the_api_and_then_delete_it()
    {
        var id = await CreateAccountAsync("buttons@example.com");
        // The id is fixed in advance so the expected route URL can contain it.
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
            // Setting the shadow property after Add ties the row to the account; InboxOf filters
            // on the same property.
            db.Entry(n).Property(Shadow.AccountId).CurrentValue = id;
            return db.SaveChanges();
        });
        await SignInAsync("buttons@example.com");
        var nav = Render<TopNavBar>();
        await ClickAsync(nav, () => nav.Find(".notif"));
        var popup = nav.FindComponent<NotifPopup>();
        popup.WaitForAssertion(() => Assert.Contains("Join us", popup.Markup));

        // The Route button navigates to its URL with notificationid appended as another query
        // parameter and leaves the notification stored.
        await ClickAsync(popup, "Open");
        popup.WaitForAssertion(() => Assert.EndsWith($"/register?teamid=abc&notificationid={notificationId}", Services.GetRequiredService<NavigationManager>().Uri));
        Assert.Single(InboxOf(id));

        // The bell is clicked again to show the popup before pressing the Get button, which calls
        // the API and then deletes the notification.
        await ClickAsync(nav, () => nav.Find(".notif"));
        await ClickAsync(popup, "Check");
        await EventuallyAsync(() => Assert.Empty(InboxOf(id)));
    }

    [Fact]
    public async Task A_receiver_who_signs_in_with_unread_notifications_sees_their_count_when_the_hub_connects()
    {
        var id = await CreateAccountAsync("unread@example.com");
        // Both rows exist before sign-in and nothing is sent over the hub, so a badge of 2 can
        // only come from what the bar loads when its hub connects.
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
        await BadgeAsync(nav, "2");
    }

    [Fact]
    public async Task NotificationPrompt_subscribes_this_browser_and_the_stand_in_keeps_it_for_the_account()
    {
        var id = await CreateAccountAsync("push@example.com");
        await SignInAsync("push@example.com");
        // Reporting notifications as not yet enabled lets the prompt offer its button;
        // requestSubscription returns the endpoint and keys the API must store.
        JSInterop.Setup<bool>("blazorPushNotifications.isNotificationsEnabled").SetResult(false);
        JSInterop.Setup<NotificationSubscription>("blazorPushNotifications.requestSubscription")
            .SetResult(new NotificationSubscription { Url = "https://push.example/endpoint-1", P256dh = "key", Auth = "secret" });
        // The prompt sits on the account's own profile page.
        Services.GetRequiredService<NavigationManager>().NavigateTo("/Profile");
        var prompt = Render<Kick_Events.Pages.Social_Pages.Profile>();

        await ClickAsync(prompt, "Enable Push Notifications");
        prompt.WaitForAssertion(() => Assert.Contains("Push notifications are enabled.", prompt.Markup));
        // The stored row is looked up by its endpoint URL and must hold the account id as a string
        // along with both keys, unchanged.
        var kept = Api.WithDb(db => db.NotificationSubscriptions.Single(s => s.Url == "https://push.example/endpoint-1"));
        Assert.Equal((id.ToString(), "key", "secret"), (kept.UserId, kept.P256dh, kept.Auth));
    }
}
