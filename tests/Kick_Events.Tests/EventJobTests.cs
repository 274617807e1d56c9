/*
 * Drives the event and registration pages through bUnit against the API and checks both the
 * rendered markup and the database rows behind it. Each test seeds its own data directly through
 * Api.WithDb with the private helpers, which build a catalogue of event types, a platform and a
 * tag, events whose rules and description come from their name, and registrations with the
 * IsConfirmed shadow property set. Where a page needs an account the test signs in first. Pages
 * that read an eventid from the query string get their URI set through NavigationManager before
 * they render. UI events go through the base class's ChangeAsync, InputAsync, ClickAsync and
 * SubmitAsync. Alerts and JS module calls arrive after asynchronous work, so they are polled with
 * EventuallyAsync or WaitForAssertion.
 */
using Bunit;
using Kick_Events.Pages;
using Kick_Events.Pages.Admin_Pages;
using Kick_Events.Pages.Forms;
using Kick_Events.Pages.Main_Pages;
using RulesPage = Kick_Events.Pages.Rules.Rules;
using Kick_Events.Pages.Rules;
using Kick_Events.Shared;
using Kick_Events.Tests.Support;
using KickEventsApi.Data;
using KickEventsDataTier.DTO;
using KickEventsDataTier.Enum;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace Kick_Events.Tests;

/// <summary>
/// Events and registration through the real pages and the in-process stand-in: Admin/Events, the
/// home page, the rules pages, EventPanel, Register, Registered and Watch.
/// </summary>
public class EventJobTests : ClientTestBase
{
    /// <summary>
    /// Hands the ApiFactory to ClientTestBase; every database helper below reaches it through Api.
    /// </summary>
    public EventJobTests(ApiFactory api) : base(api) { }

    /// <summary>
    /// The rows a test points its events at: Solo is a ranked type, Teams allows teams of at least
    /// five players, and Platform and Tag carry the same name suffix.
    /// </summary>
    private record Catalogue(EventType Solo, EventType Teams, GameAccountType Platform, Tag Tag);

    /// <summary>
    /// Saves one game, platform, two event types and a tag in a single SaveChanges. All names
    /// derive from the platform name, which ends in the first four characters of a new Guid, so
    /// repeated calls in one database do not collide and a test can find its own tag by text.
    /// </summary>
    private Catalogue AddCatalogue() => Api.WithDb(db =>
    {
        var game = new Game { Id = Guid.NewGuid(), Name = "Overwatch 2" };
        // The range [..4] keeps the first four characters, so a Guid starting 3f2a9c... gives a
        // name ending in " 3f2a".
        var platform = new GameAccountType { Id = Guid.NewGuid(), Name = "Battle.net " + Guid.NewGuid().ToString()[..4] };
        var solo = new EventType { Id = Guid.NewGuid(), Name = "Solo " + platform.Name, Game = game, EventStyle = EventStyleEnum.Ranked };
        var teams = new EventType { Id = Guid.NewGuid(), Name = "Teams " + platform.Name, Game = game, AllowTeams = true, MinNumberOfPlayersPerTeam = 5 };
        var tag = new Tag { Id = Guid.NewGuid(), Name = "Tag " + platform.Name, TagType = TagType.Event };
        db.AddRange(game, platform, solo, teams, tag);
        db.SaveChanges();
        return new Catalogue(solo, teams, platform, tag);
    });

    /// <summary>
    /// The type and platform are looked up with Find in this context, so EF links the existing rows
    /// instead of treating the passed objects as new ones to insert. The rules are "&lt;b&gt;Play
    /// fair&lt;/b&gt; in " plus the name, and the rules test looks for that text, markup included.
    /// </summary>
    private Event AddEvent(string name, DateTime start, EventType type = null, GameAccountType platform = null, bool completed = false, string video = null) => Api.WithDb(db =>
    {
        var evt = new Event
        {
            Id = Guid.NewGuid(), Name = name, StartDateTime = start, EventCompleted = completed, BackgroundYouTubeVideo = video,
            EventRules = "<b>Play fair</b> in " + name, Description = "About " + name,
            EventType = type == null ? null : db.EventTypes.Find(type.Id), GameAccountType = platform == null ? null : db.GameAccountTypes.Find(platform.Id)
        };
        db.Events.Add(evt);
        db.SaveChanges();
        return evt;
    });

    /// <summary>
    /// IsApproved and the IsConfirmed shadow property are both set from confirmed, and the
    /// registration is dated now.
    /// </summary>
    private Guid AddRegistration(Guid accountId, Guid eventId, bool confirmed = false) => Api.WithDb(db =>
    {
        var registration = new EventRegistration { Id = Guid.NewGuid(), Account = db.Accounts.Find(accountId), Event = db.Events.Find(eventId), RegistrationDateTime = DateTime.Now, IsApproved = confirmed };
        db.EventRegistrations.Add(registration);
        // A shadow property has no CLR member, so it is written through the change tracker, which
        // only works once Add has made the entry tracked.
        db.Entry(registration).Property(Shadow.IsConfirmed).CurrentValue = confirmed;
        db.SaveChanges();
        return registration.Id;
    });

    /// <summary>
    /// Pages read the event id from the current URI, so tests call this before Render.
    /// </summary>
    private void NavigateTo(string uri) => Services.GetRequiredService<NavigationManager>().NavigateTo(uri);

    [Fact]
    public async Task EventAdmin_adds_an_event_with_type_platform_logo_tags_staff_and_video_then_edits_and_deletes_it()
    {
        var cat = AddCatalogue();
        // The video id reuses the tag's Guid prefix, so it is unique to this run and the video
        // select can be set by that value.
        Api.WithDb(db => { db.YouTubeVideos.Add(new YouTubeVideo { Id = "hero" + cat.Tag.Id.ToString()[..4], Title = "Hype reel" }); return db.SaveChanges(); });
        var adminId = await SignInAsync(ApiFactory.AdminEmail, ApiFactory.AdminPassword);
        // Answering confirm with true lets the Delete click go ahead.
        JSInterop.Setup<bool>("confirm", _ => true).SetResult(true);

        var page = Render<EventAdmin>();
        // Videos and tags load asynchronously; the form is filled only once both have appeared.
        page.WaitForAssertion(() => Assert.Contains("Hype reel", page.Markup));
        page.WaitForAssertion(() => Assert.Contains(cat.Tag.Name, page.Markup));
        await ChangeAsync(page, () => page.Find("input[placeholder='Event Name']"), "Spring Cup");
        // Three bytes named logo.png; the saved URL must later end in a Guid-named .png under
        // /uploads/images.
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(new byte[] { 1, 2, 3 }, "logo.png"));
        // The first form-select is the event type and the second the platform.
        await ChangeAsync(page, () => page.FindAll("select.form-select")[0], cat.Solo.Id.ToString());
        // With no platform yet the platform list shows an empty choice, not the first platform.
        Assert.Equal("", page.FindAll("select.form-select")[1].QuerySelector("option").GetAttribute("value"));
        await ChangeAsync(page, () => page.FindAll("select.form-select")[1], cat.Platform.Id.ToString());
        await ChangeAsync(page, () => page.Find("input[type=datetime-local]"), "2031-05-01T18:30:00");
        await ChangeAsync(page, () => page.Find("textarea[placeholder='Event Rules']"), "<b>No cheating</b>");
        // The tag's checkbox is found through the label carrying the tag's name.
        await ChangeAsync(page, () => page.FindAll("label").Single(l => l.TextContent.Contains(cat.Tag.Name)).QuerySelector("input"), true);
        // The select.form-control element is the background video list.
        await ChangeAsync(page, () => page.Find("select.form-control"), "hero" + cat.Tag.Id.ToString()[..4]);
        // Typing into the staff autocomplete offers a suggestion; the staff assertion after saving
        // shows that picking it adds the signed-in admin's account.
        await InputAsync(page, () => page.Find("td .autocomplete input"), "SiteA");
        await ClickAsync(page, () => page.Find("li.option"));
        await ClickAsync(page, () => page.FindAll("td button").Single(b => b.TextContent == "Add"));
        // Cancel puts back the staff type changed during an edit.
        await ClickAsync(page, "Edit", "SiteA");
        await ChangeAsync(page, () => page.Find("td select"), "GameAnalyst");
        await ClickAsync(page, () => page.FindAll("td button").Single(b => b.TextContent == "Cancel"));
        // The row shows Play-by-Play again after Cancel, the type it had before the edit switched
        // it to GameAnalyst.
        page.WaitForAssertion(() => Assert.Contains("Play-by-Play", page.FindAll("tr").Last(r => r.TextContent.Contains("SiteA")).TextContent));
        await SubmitAsync(page);

        page.WaitForAssertion(() => Assert.Contains("Spring Cup", page.Find(".col-8").TextContent));
        var saved = Api.WithDb(db => db.Events.Include(e => e.EventType).Include(e => e.GameAccountType).Include(e => e.Tags).ThenInclude(t => t.Tag).Single(e => e.Name == "Spring Cup"));
        Assert.Equal(cat.Solo.Id, saved.EventType.Id);
        Assert.Equal(cat.Platform.Id, saved.GameAccountType.Id);
        // The datetime-local text 2031-05-01T18:30:00 is stored as exactly 18:30 on 1 May 2031,
        // with no shift for a time zone.
        Assert.Equal(new DateTime(2031, 5, 1, 18, 30, 0), saved.StartDateTime);
        Assert.Equal(cat.Tag.Id, Assert.Single(saved.Tags).Tag.Id);
        Assert.Equal("hero" + cat.Tag.Id.ToString()[..4], saved.BackgroundYouTubeVideo);
        // The name must be 36 characters of hex digits and dashes, the Guid text form; the next
        // check rules out the all-zero Guid.
        Assert.Matches("/uploads/images/[0-9a-f-]{36}\\.png$", saved.EventLogoURL);
        Assert.DoesNotContain(Guid.Empty.ToString(), saved.EventLogoURL);
        Assert.Equal(adminId, Api.WithDb(db => Assert.Single(db.EventStaff.Where(s => s.EventId == saved.Id)).AccountId));

        // A logo picked and then cancelled is neither uploaded nor kept on the event.
        var folder = Path.Combine(Api.Services.GetRequiredService<Microsoft.AspNetCore.Hosting.IWebHostEnvironment>().WebRootPath, "uploads", "images");
        var images = Directory.GetFiles(folder).Length;
        // The first button in the event's row opens it for editing.
        await ClickAsync(page, () => page.FindAll("tr").First(r => r.TextContent.Contains("Spring Cup")).QuerySelector("button"));
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(new byte[] { 4, 5, 6 }, "other.png"));
        await ClickAsync(page, "Cancel");
        // Editing is opened again after Cancel; the form must show Update Event before the name is
        // changed.
        await ClickAsync(page, () => page.FindAll("tr").First(r => r.TextContent.Contains("Spring Cup")).QuerySelector("button"));
        page.WaitForAssertion(() => Assert.Contains(page.FindAll("form button"), b => b.TextContent == "Update Event"));
        await ChangeAsync(page, () => page.Find("input[placeholder='Event Name']"), "Spring Cup Finals");
        await SubmitAsync(page);
        // The row shows the typed name at once; the form returns to adding once the PATCH is saved.
        page.WaitForAssertion(() => Assert.DoesNotContain(page.FindAll("form button"), b => b.TextContent == "Update Event"));
        Assert.True(Api.WithDb(db => db.Events.Any(e => e.Id == saved.Id && e.Name == "Spring Cup Finals" && e.EventType.Id == cat.Solo.Id)));
        // Saving an edit without a new upload leaves the stored logo URL as it was.
        Assert.Equal(saved.EventLogoURL, Api.WithDb(db => db.Events.Find(saved.Id).EventLogoURL));
        Assert.Equal(images, Directory.GetFiles(folder).Length);

        // Delete goes through the confirm prompt answered true above.
        await ClickAsync(page, () => page.FindAll("tr").First(r => r.TextContent.Contains("Spring Cup Finals")).QuerySelectorAll("button").Single(b => b.TextContent == "Delete"));
        page.WaitForAssertion(() => Assert.DoesNotContain("Spring Cup Finals", page.Markup));
        // Deleting removes the event and its staff rows together.
        Assert.False(Api.WithDb(db => db.Events.Any(e => e.Id == saved.Id) || db.EventStaff.Any(s => s.EventId == saved.Id)));
    }

    [Fact]
    public async Task Home_page_plays_the_next_upcoming_events_video_and_shows_the_three_latest_completed_events()
    {
        // The module records every call, so the video the page chose can be read from its
        // arguments.
        var module = new RecordingModule();
        JSInterop.Setup<IJSInProcessObjectReference>("import", "/js/YouTubeBackground.js").SetResult(module);
        // All events are cleared so only the rows below decide the upcoming and completed lists.
        Api.WithDb(db => { db.Events.RemoveRange(db.Events); return db.SaveChanges(); });
        // Upcoming: not completed and starting today or later, soonest first.
        AddEvent("Completed future cup", DateTime.Today.AddDays(1), completed: true, video: "completedvid");
        // Not completed but dated yesterday, so it falls outside the upcoming choice.
        AddEvent("Started yesterday cup", DateTime.Today.AddDays(-1), video: "yesterdayvid");
        AddEvent("Later cup", DateTime.Today.AddDays(9), video: "latervid");
        // One hour from now is before Later cup's ninth day, so Soon cup is the next upcoming
        // event and its video plays.
        AddEvent("Soon cup", DateTime.Now.AddHours(1), video: "soonvid");
        // Completed: the completed flag, newest first, three of them.
        AddEvent("Oldest done", DateTime.Today.AddDays(-30), completed: true);
        AddEvent("Done A", DateTime.Today.AddDays(-3), completed: true);
        AddEvent("Done B", DateTime.Today.AddDays(-10), completed: true);

        var page = Render<Pages.Index>();

        // The video is set through the module only after the events load, so the call is polled
        // for.
        await EventuallyAsync(() => Assert.Contains(module.Calls, c => c.Identifier == "setYouTubeVideo"));
        Assert.Equal("soonvid", module.Calls.Single(c => c.Identifier == "setYouTubeVideo").Args[0]);
        page.WaitForAssertion(() => Assert.Contains("Done B", page.Markup));
        var text = page.Find(".carousel-inner").TextContent;
        // Newest first: Completed future cup (tomorrow), Done A (3 days ago), Done B (10 days
        // ago); Oldest done, 30 days ago, is the fourth and is dropped.
        Assert.True(text.IndexOf("Completed future cup") < text.IndexOf("Done A") && text.IndexOf("Done A") < text.IndexOf("Done B"));
        Assert.DoesNotContain("Oldest done", text);
        // No alert means loading the lists raised no error.
        Assert.Empty(JSInterop.Invocations["alert"]);
    }

    [Fact]
    public async Task Rules_pages_show_the_event_panel_and_its_rules_in_the_browsers_time_zone_and_report_an_unknown_event()
    {
        // The page asks the browser for its time zone name and shows it next to the start time.
        JSInterop.Setup<string>("getBrowserTimeZone").SetResult("Europe/Paris");
        var evt = AddEvent("Rules cup", new DateTime(2031, 6, 2, 20, 15, 0), AddCatalogue().Solo);

        NavigateTo($"/Rules?eventid={evt.Id}");
        var rules = Render<RulesPage>();
        rules.WaitForAssertion(() => Assert.Contains("<b>Play fair</b> in Rules cup", rules.Markup));
        // The start time appears as its stored date and time followed by the zone name, not
        // converted into that zone.
        Assert.Contains($"{evt.StartDateTime.ToShortDateString()} {evt.StartDateTime.ToShortTimeString()} Europe/Paris", rules.Markup);

        NavigateTo($"/CopsRules?eventid={evt.Id}");
        var cops = Render<CopsRules>();
        cops.WaitForAssertion(() => Assert.Contains("<b>Play fair</b> in Rules cup", cops.Markup));
        // CopsRules shows the same event rules plus its own COPS heading.
        Assert.Contains("COPS", cops.Markup);
        NavigateTo($"/ConfirmedRules?eventid={evt.Id}");
        var confirmed = Render<ConfirmedRules>();
        confirmed.WaitForAssertion(() => Assert.Contains("<b>Play fair</b> in Rules cup", confirmed.Markup));

        // A fresh Guid matches no event, so the page must raise the not-found alert.
        NavigateTo($"/Rules?eventid={Guid.NewGuid()}");
        Render<RulesPage>();
        await EventuallyAsync(() => Assert.Contains(Alerts, a => a.Contains("Event was not found.")));
    }

    [Fact]
    public void Live_renders_nothing_for_a_channel_the_channel_API_does_not_know()
    {
        // Renders the Live component for a channel name the channel lookup has no entry for.
        var live = Render<Kick_Events.Shared.Live>(p => p.Add(l => l.channel, "nosuchchannel"));
        // The second render follows the finished lookup.
        live.WaitForAssertion(() => Assert.Equal(2, live.RenderCount));
        Assert.Empty(live.Markup.Trim());
    }

    [Fact]
    public async Task EventPanel_buttons_lead_to_pages_that_exist_and_confirm_attendance_in_the_window()
    {
        var cat = AddCatalogue();
        var accountId = await CreateAccountAsync("panel.player@example.com");
        await SignInAsync("panel.player@example.com");
        var evt = AddEvent("Panel cup", DateTime.Now.AddDays(3), cat.Solo, cat.Platform);
        // Collects every page route template in the client assembly, lowercased, so each button's
        // target can be checked against a real page.
        var routes = typeof(Program).Assembly.GetTypes()
            .SelectMany(t => t.GetCustomAttributes(typeof(RouteAttribute), false).Cast<RouteAttribute>())
            .Select(r => r.Template.ToLowerInvariant()).ToHashSet();
        var navigation = Services.GetRequiredService<NavigationManager>();

        var panel = Render<EventPanel>(p => p.Add(x => x.Event, evt).Add(x => x.ShowRegisterButton, true).Add(x => x.ShowWatchButton, true)
            .Add(x => x.ShowRulesButton, true).Add(x => x.ShowScoreboardButton, true).Add(x => x.ShowRegisteredButton, true).Add(x => x.ShowLFGButton, true));
        // With every Show flag set and the event three days away, all six buttons render enabled.
        panel.WaitForAssertion(() => Assert.Equal(6, panel.FindAll("button:not([disabled])").Count));
        foreach (var label in new[] { "Watch Party", "Signup", "Rules", "Scoreboard", "Registered", "LFG" })
        {
            await ClickAsync(panel, () => panel.FindAll("button").Single(b => b.TextContent == label));
            // The path after each click must match a route case-insensitively, and the URI must
            // carry the event's id.
            Assert.Contains(new Uri(navigation.Uri).AbsolutePath.ToLowerInvariant(), routes);
            Assert.Contains(evt.Id.ToString(), navigation.Uri);
        }

        // Inside the 24 hours before the start a registrant confirms attendance.
        var soon = AddEvent("Soon cup", DateTime.Now.AddHours(10), cat.Solo, cat.Platform);
        var registrationId = AddRegistration(accountId, soon.Id);
        // The DTO mirrors the stored registration, so the panel's confirm call acts on that row.
        var dto = new EventRegistrationDTO { Id = registrationId, EventId = soon.Id, AccountId = accountId };
        var confirm = Render<EventPanel>(p => p.Add(x => x.Event, soon).Add(x => x.EventRegistration, dto));
        await ClickAsync(confirm, () => confirm.FindAll("button").Single(b => b.TextContent == "Confirm Attendance"));
        await EventuallyAsync(() => Assert.Contains(Alerts, a => a.Contains("You have confirmed your availability")));
        confirm.WaitForAssertion(() => Assert.Contains("Your attendance has been confirmed", confirm.Markup));
        // The shadow property is read in the query through EF.Property.
        Assert.True(Api.WithDb(db => db.EventRegistrations.Any(r => r.Id == registrationId && EF.Property<bool>(r, Shadow.IsConfirmed))));
    }

    [Fact]
    public async Task Register_records_a_solo_registration_with_profile_fixes_and_shows_it_on_Registered()
    {
        var cat = AddCatalogue();
        // The platform username is what Registered later lists for this player.
        var accountId = await CreateAccountAsync("solo.player@example.com", platformUsername: "soloplays");
        // A second account exists so the Discord name typed on the form names a real member.
        await CreateAccountAsync("solo_discord@example.com"); // the Discord member the player names
        await SignInAsync("solo.player@example.com");
        var evt = AddEvent("Solo cup", DateTime.Now.AddDays(4), cat.Solo, cat.Platform);

        NavigateTo($"/Register?eventid={evt.Id}");
        var page = Render<Register>();
        // Waiting for the payment email prompt means the form for this event has loaded.
        page.WaitForAssertion(() => Assert.Contains("PayPal account email", page.Markup));
        // Inputs by position: 0 is the Discord name, 1 the gamertag, 2 the payment email.
        await ChangeAsync(page, () => page.FindAll(".input-group input.form-control")[1], "Solo#1234");
        await ChangeAsync(page, () => page.FindAll(".input-group input.form-control")[2], "solo@paypal.example");
        await ChangeAsync(page, () => page.FindAll(".input-group input.form-control")[0], "solo_discord");
        // The agreement checkbox must be ticked before the Register button appears.
        await ChangeAsync(page, () => page.Find("input[type=checkbox]"), true);
        page.WaitForAssertion(() => Assert.NotNull(page.Find("button.btn-primary")));
        await ClickAsync(page, () => page.Find("button.btn-primary"));

        await EventuallyAsync(() => Assert.Contains(Alerts, a => a.Contains("You have been registered for the Solo cup event")));
        // Registering sends the player on to Registered for the same event.
        Assert.EndsWith($"/Registered?eventid={evt.Id}", Services.GetRequiredService<NavigationManager>().Uri);
        Assert.True(Api.WithDb(db => db.EventRegistrations.Any(r => r.Account.Id == accountId && r.Event.Id == evt.Id)));
        var account = Api.WithDb(db => db.Accounts.Find(accountId));
        // The Discord name and payment email typed on the form are saved to the account itself.
        Assert.Equal(("solo_discord", "solo@paypal.example"), (account.DiscordName, account.PayPalAccount));

        NavigateTo($"/Register?eventid={evt.Id}");
        var again = Render<Register>();
        // A second visit is refused because the account already has a registration for this event.
        again.WaitForAssertion(() => Assert.Contains("You have already registered for this event.", again.Markup));

        NavigateTo($"/Registered?eventId={evt.Id}");
        var registered = Render<Registered>();
        registered.WaitForAssertion(() => Assert.Contains("soloplays", registered.Markup));
        // Registered shows the gamertag typed during registration.
        Assert.Contains("Solo#1234", registered.Markup);
    }

    [Fact]
    public async Task Register_offers_its_button_as_soon_as_the_last_missing_field_is_typed()
    {
        var cat = AddCatalogue();
        var accountId = await CreateAccountAsync("last.field@example.com");
        // With the payment email already stored, the gamertag is the only field typed, and the
        // button must appear right after that change.
        Api.WithDb(db => { db.Accounts.Find(accountId).PayPalAccount = "last@paypal.example"; return db.SaveChanges(); });
        await SignInAsync("last.field@example.com");
        var evt = AddEvent("Last field cup", DateTime.Now.AddDays(4), cat.Solo, cat.Platform);

        NavigateTo($"/Register?eventid={evt.Id}");
        var page = Render<Register>();
        page.WaitForAssertion(() => Assert.Contains("gamertag for this game", page.Markup));
        await ChangeAsync(page, () => page.FindAll(".input-group input.form-control")[1], "Last#1");
        page.WaitForAssertion(() => Assert.NotNull(page.Find("button.btn-primary")));
    }

    [Fact]
    public async Task Register_on_a_team_event_creates_the_team_registers_its_captain_and_lists_the_team_on_Registered()
    {
        var cat = AddCatalogue();
        var accountId = await CreateAccountAsync("team.captain@example.com", platformUsername: "captainplays");
        await CreateAccountAsync("captain_discord@example.com");
        await SignInAsync("team.captain@example.com");
        var evt = AddEvent("Squad cup", DateTime.Now.AddDays(4), cat.Teams, cat.Platform);

        NavigateTo($"/Register?eventid={evt.Id}");
        var page = Render<Register>();
        // A team event adds a fourth input, the team name, at position 2, which moves the payment
        // email to position 3.
        page.WaitForAssertion(() => Assert.Equal(4, page.FindAll(".input-group input.form-control").Count));
        // Without a team or a team name typed, the page says so and offers no Register button.
        page.WaitForAssertion(() => Assert.Contains("You must be part of a team to register for this event.", page.Markup));
        Assert.Empty(page.FindAll("button.btn-primary"));
        await ChangeAsync(page, () => page.FindAll(".input-group input.form-control")[1], "Cap#1");
        await ChangeAsync(page, () => page.FindAll(".input-group input.form-control")[2], "Squad Goals");
        await ChangeAsync(page, () => page.FindAll(".input-group input.form-control")[3], "cap@paypal.example");
        await ChangeAsync(page, () => page.FindAll(".input-group input.form-control")[0], "captain_discord");
        await ChangeAsync(page, () => page.Find("input[type=checkbox]"), true);
        page.WaitForAssertion(() => Assert.NotNull(page.Find("button.btn-primary")));
        await ClickAsync(page, () => page.Find("button.btn-primary"));

        await EventuallyAsync(() => Assert.Contains(Alerts, a => a.Contains("You have been registered for the Squad cup event")));
        // The page posts only the team; the captain's registration comes with it, once.
        Assert.Equal(1, Api.WithDb(db => db.EventRegistrations.Count(r => r.Account.Id == accountId && r.Event.Id == evt.Id)));
        // The team is saved under the typed name, owned by the captain and tied to the event.
        Assert.True(Api.WithDb(db => db.Teams.Any(t => t.Name == "Squad Goals" && t.TeamOwner.Id == accountId && t.Event.Id == evt.Id)));

        NavigateTo($"/Registered?eventId={evt.Id}");
        var registered = Render<Registered>();
        registered.WaitForAssertion(() => Assert.Contains("Squad Goals", registered.Markup));
        Assert.Contains("captainplays", registered.Markup);
    }

    [Fact]
    public async Task Registered_marks_teams_larger_than_the_minimum_as_confirmed_or_awaiting_confirmation()
    {
        // A minimum of one player per team makes both the two-player and three-player teams larger
        // than the minimum.
        var duos = new EventType { Id = Guid.NewGuid(), Name = "Duos " + Guid.NewGuid().ToString()[..4], AllowTeams = true, MinNumberOfPlayersPerTeam = 1 };
        Api.WithDb(db => { db.EventTypes.Add(duos); return db.SaveChanges(); });
        var evt = AddEvent("Open size cup", DateTime.Now.AddDays(4), duos);
        // Pair has every member confirmed; Trio has one of its three unconfirmed.
        foreach (var (name, confirmed) in new[] { ("Pair", new[] { true, true }), ("Trio", new[] { true, true, false }) })
        {
            var team = new Team { Id = Guid.NewGuid(), Name = name, CreatedDateTime = DateTime.Now };
            foreach (var isConfirmed in confirmed)
            {
                // A Guid in N format keeps each member's email unique across teams and runs.
                var member = await CreateAccountAsync($"{name.ToLower()}.{Guid.NewGuid():N}@example.com");
                AddRegistration(member, evt.Id, isConfirmed);
                // Members are added to the unsaved team and saved together with it once per team.
                team.Members.Add(new TeamMember { Id = Guid.NewGuid(), AccountId = member, TeamMemberType = TeamMemberTypeEnum.Normal, AcceptedInvite = true });
            }
            // The event is fetched in the saving context so the team links to the existing row.
            Api.WithDb(db => { team.Event = db.Events.Find(evt.Id); db.Teams.Add(team); return db.SaveChanges(); });
        }

        NavigateTo($"/Registered?eventId={evt.Id}");
        var page = Render<Registered>();
        // Reads the title of the icon in the team's row, or null when the row has no icon.
        string Marker(string team) => page.FindAll("tbody tr").Single(r => r.TextContent.Contains(team)).QuerySelector("i")?.GetAttribute("title");
        page.WaitForAssertion(() => Assert.Equal("Confirmed Team", Marker("Pair")));
        // Trio's one unconfirmed member keeps it at the size-requirement message rather than
        // Confirmed Team.
        Assert.StartsWith("Team meets the size requirements", Marker("Trio"));
    }

    [Fact]
    public async Task Watch_shows_the_main_stream_and_the_confirmed_competitors_streams()
    {
        var cat = AddCatalogue();
        var confirmed = await CreateAccountAsync("watch.one@example.com", platformUsername: "watchone");
        var unconfirmed = await CreateAccountAsync("watch.two@example.com", platformUsername: "watchtwo");
        // Two hours ahead gives an event starting soon, with registrations added below.
        var evt = AddEvent("Watch cup", DateTime.Now.AddHours(2), cat.Solo, cat.Platform);
        AddRegistration(confirmed, evt.Id, confirmed: true);
        AddRegistration(unconfirmed, evt.Id);

        NavigateTo($"/Watch?eventId={evt.Id}");
        var page = Render<Watch>();
        // Two frames: the main stream plus the one confirmed competitor; the unconfirmed
        // registrant gets none.
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("iframe").Count));
        // The main stream's player comes first, then the confirmed competitor's, named by the
        // platform username.
        Assert.Equal(new[] { ApiBase + "player/belrovo", ApiBase + "player/watchone" }, page.FindAll("iframe").Select(f => f.GetAttribute("src")));
    }

    [Fact]
    public void Forms_and_the_user_agreement_show()
    {
        // Both pages are static, so one render is enough to find their headings.
        Assert.Contains("FORMS", Render<Kick_Events.Pages.Main_Pages.Forms>().Markup);
        Assert.Contains("USER AGREEMENTS", Render<MelveNex.Pages.Main_Pages.Policy>().Markup);
    }

    /// <summary>The imported YouTube background module, recording what the page asks of it.</summary>
    private sealed class RecordingModule : IJSInProcessObjectReference
    {
        /// <summary>
        /// Each call is kept in order with its identifier and arguments; tests read the first
        /// argument of setYouTubeVideo.
        /// </summary>
        public List<(string Identifier, object[] Args)> Calls { get; } = new();
        /// <summary>
        /// Records the call and returns the default value, since the page needs nothing back from
        /// the module.
        /// </summary>
        public TValue Invoke<TValue>(string identifier, params object[] args) { Calls.Add((identifier, args)); return default; }
        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object[] args) { Calls.Add((identifier, args)); return ValueTask.FromResult<TValue>(default); }
        /// <summary>
        /// Forwards to the overload without a token, so calls passing one are recorded the same
        /// way.
        /// </summary>
        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object[] args) => InvokeAsync<TValue>(identifier, args);
        public void Dispose() { }
        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }
}
