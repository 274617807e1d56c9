/*
 * Covers account self-service and account administration end to end: password reset by mailed
 * link, viewing profiles, editing one's own profile or, as an admin, another account's, the
 * top-bar account search, and the accounts admin grid. Tests seed rows through Api.WithDb or call
 * the API over HTTP as a given account through ClientAsAsync. They set the URL with
 * NavigationManager before rendering a page, then compare markup, alerts and stored rows. The
 * constructor adds a logger provider to the API host so the reset mail can be read back from log
 * output. The role checks render the whole App, so the router's refusal text is what they see.
 */
using AngleSharp.Dom;
using System.Net.Http.Json;
using Bunit;
using Kick_Events.Pages.Admin_Pages;
using Kick_Events.Pages.Forms;
using Kick_Events.Pages.Main_Pages;
using Kick_Events.Pages.Social_Pages;
using Kick_Events.Shared;
using Kick_Events.Tests.Support;
using KickEventsApi.Data;
using KickEventsDataTier.Enum;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Kick_Events.Tests;

/// <summary>
/// Password reset, profiles, profile editing, account search and the account admin pages, through
/// the real pages and the in-process stand-in.
/// </summary>
public class ProfileJobTests : ClientTestBase
{
    /// <summary>
    /// Each test instance gets its own list, filled only by lines logged after this instance
    /// registered the provider.
    /// </summary>
    private readonly MailLog mail = new();

    public ProfileJobTests(ApiFactory api) : base(api)
    {
        // Registers the collector with the API host's logger factory; only the StandInMail
        // category writes into Lines.
        api.Services.GetRequiredService<ILoggerFactory>().AddProvider(mail);
    }

    private NavigationManager Navigation => Services.GetRequiredService<NavigationManager>();

    /// <summary>
    /// Single throws unless the account has exactly one credential row, so every comparison reads
    /// that row's hash.
    /// </summary>
    private static string Hash(ApiDbContext db, Guid id) => db.Credentials.Single(c => c.AccountId == id).PasswordHash;

    /// <summary>
    /// Callers add a suffix unique to the test, so a label matched by exact text finds only that
    /// test's type.
    /// </summary>
    private Guid AddGameAccountType(string name) => Api.WithDb(db =>
    {
        var type = new GameAccountType { Id = Guid.NewGuid(), Name = name };
        db.GameAccountTypes.Add(type);
        db.SaveChanges();
        return type.Id;
    });

    /// <summary>
    /// The URL carries the account id as u and the security id as s and is set before rendering;
    /// the first password input is the new password, the second its confirmation.
    /// </summary>
    private async Task ResetAndSubmitAsync(Guid accountId, string securityId, string password, string confirm)
    {
        Navigation.NavigateTo($"/Reset?u={accountId}&s={securityId}");
        var reset = Render<Reset>();
        await ChangeAsync(reset, () => reset.FindAll("input[type=password]")[0], password);
        await ChangeAsync(reset, () => reset.FindAll("input[type=password]")[1], confirm);
        await ClickAsync(reset, () => reset.Find("button"));
    }

    [Fact]
    public async Task Forgot_password_mails_a_reset_link_that_sets_the_new_password_once()
    {
        var id = await CreateAccountAsync("forgot@example.com");
        var login = Render<Login>();
        await ChangeAsync(login, () => login.Find("input[type=email]"), "forgot@example.com");
        await ClickAsync(login, "Forgot Password");
        await EventuallyAsync(() => Assert.Contains("An email with instructions to reset your password has been sent to forgot@example.com.", Alerts));

        // The predicate must match exactly one logged mail; the mail's final line is parsed as the
        // reset link.
        var text = Assert.Single(mail.Lines, l => l.Contains("forgot@example.com"));
        var link = new Uri(text.Split('\n').Last().Trim());
        // GetLeftPart(UriPartial.Path) drops the query, so only scheme, host, port and the /Reset
        // path are compared.
        Assert.Equal("http://127.0.0.1:5100/Reset", link.GetLeftPart(UriPartial.Path));
        var query = System.Web.HttpUtility.ParseQueryString(link.Query);
        Assert.Equal(id.ToString(), query["u"]);
        var before = Api.WithDb(db => Hash(db, id));

        // A mismatched confirmation is refused before anything is stored, which the unchanged hash
        // shows.
        await ResetAndSubmitAsync(id, query["s"], "NewPass1!", "Other1!x");
        Assert.Contains("The passwords do not match.", Alerts);
        Assert.Equal(before, Api.WithDb(db => Hash(db, id)));

        // Matching passwords change the hash and send the user to the login page.
        await ResetAndSubmitAsync(id, query["s"], "NewPass1!", "NewPass1!");
        await EventuallyAsync(() => Assert.Contains("Your password has been reset.", Alerts));
        await EventuallyAsync(() => Assert.EndsWith("/Login", Navigation.Uri));
        var reset = Api.WithDb(db => Hash(db, id));
        Assert.NotEqual(before, reset);

        // Reusing the same s after a successful reset is refused and the new hash stays, so a link
        // works once.
        await ResetAndSubmitAsync(id, query["s"], "Again1!x", "Again1!x");
        await EventuallyAsync(() => Assert.Contains("There was an error resetting your password. This reset link is not valid or has already been used. ", Alerts));
        Assert.Equal(reset, Api.WithDb(db => Hash(db, id)));

        // A fresh Login render for an address with no account; the refusal is matched by prefix
        // because more text may follow it.
        var unknown = Render<Login>();
        await ChangeAsync(unknown, () => unknown.Find("input[type=email]"), "nobody.here@example.com");
        await ClickAsync(unknown, "Forgot Password");
        await EventuallyAsync(() => Assert.Contains(Alerts, a => a.StartsWith("There was an error resetting your password. No account uses this e-mail address.")));
    }

    /// <summary>Another account with a Battle.net tag, one won Ranked event and an Overwatch record.</summary>
    private async Task<Guid> PlayerWithHistoryAsync(string email, string battleTag, bool withStats)
    {
        // The platform username is the address's local part plus Tv, which the profile test looks
        // for in the markup.
        var id = await CreateAccountAsync(email, platformUsername: email.Split('@')[0] + "Tv");
        var battleNet = AddGameAccountType("Battle.net " + email);
        var http = await ClientAsAsync(email);
        // The game account is saved through the API as the player itself, with ShowOnProfile set,
        // and the request must succeed.
        Assert.True((await http.PatchAsJsonAsync("UserGameAccounts", new List<UserGameAccount> {
            new() { Account = new Account { Id = id }, GameAccountType = new GameAccountType { Id = battleNet }, GameAccountName = battleTag, ShowOnProfile = true } })).IsSuccessStatusCode);
        Api.WithDb(db =>
        {
            var account = db.Accounts.Find(id);
            // A completed Ranked event with an approved registration and an approved result gives
            // the profile one tournament and one win.
            var type = new EventType { Id = Guid.NewGuid(), Name = "OW Ranked", EventStyle = EventStyleEnum.Ranked, Game = new Game { Id = Guid.NewGuid(), Name = "Overwatch" } };
            var won = new Event { Id = Guid.NewGuid(), Name = "Spring Cup " + email, StartDateTime = DateTime.UtcNow.AddDays(-30), EventCompleted = true, EventType = type };
            db.EventRegistrations.Add(new EventRegistration { Id = Guid.NewGuid(), Event = won, Account = account, IsApproved = true });
            db.RankedEventResults.Add(new RankedEventResult { Id = Guid.NewGuid(), Event = won, Competitor = account, CalculatedScore = 42.5m, IsApproved = true });
            if (withStats)
                db.OverwatchRecords.Add(new OverwatchRecord { Id = Guid.NewGuid(), BattleTag = battleTag.Replace("#", "-"), ResultJson =
                    """{"summary":{"username":"x","competitive":{"pc":{"tank":{"division":"gold","tier":2,"rank_icon":"/r/gold.png","tier_icon":"/t/2.png"}}}}}""" });
            return db.SaveChanges();
        });
        return id;
    }

    [Fact]
    public async Task Profile_shows_another_accounts_tournament_history_wins_and_Overwatch_rank_or_the_no_stats_path()
    {
        var id = await PlayerWithHistoryAsync("ranked.player@example.com", "Ranker#1234", withStats: true);
        var noStats = await PlayerWithHistoryAsync("unranked.player@example.com", "Nobody#999", withStats: false);
        await CreateAccountAsync("viewer@example.com");
        await SignInAsync("viewer@example.com");

        Navigation.NavigateTo($"/Profile?userid={id}");
        var page = Render<Profile>();
        // Waiting for the event name first means the history has loaded before the rank image is
        // looked up.
        page.WaitForAssertion(() => Assert.Contains("Spring Cup ranked.player@example.com", page.Markup));
        // The rank image is found by its icon path, and its title joins division and tier from the
        // stored JSON.
        page.WaitForAssertion(() => Assert.Equal("gold 2", page.Find("img[src='/r/gold.png']").GetAttribute("title")));
        Assert.Contains("ranked.playerTv", page.Markup);
        // The first two grey counters read 1 Tournaments and 1 Wins, from the single approved
        // registration and result.
        Assert.Equal("1 Tournaments 1 Wins", string.Join(" ", page.FindAll("p.col-auto.fs-6.text-secondary").Take(2).Select(p => p.TextContent.Trim())));
        Assert.Contains("Ranker#1234", page.Markup);
        Assert.Equal(new[] { "1", "1" }, page.FindAll("p.mt-4 span.text-white").Select(s => s.TextContent.Trim()));
        // A plain user viewing another account's profile gets no edit link.
        Assert.DoesNotContain("Edit Profile", page.Markup);

        Navigation.NavigateTo($"/Profile?userid={noStats}");
        var other = Render<Profile>();
        other.WaitForAssertion(() => Assert.Contains("Spring Cup unranked.player@example.com", other.Markup));
        // With no stored record the page keeps its loading text and shows no rank.
        Assert.Contains("Loading public Overwatch player data...", other.Markup);
    }

    [Fact]
    public async Task OldProfile_shows_the_game_account_names_an_account_shows_on_its_profile()
    {
        var id = await CreateAccountAsync("old.profile@example.com", platformUsername: "OldTimer");
        var steam = AddGameAccountType("Steam old");
        var riot = AddGameAccountType("Riot old");
        var http = await ClientAsAsync("old.profile@example.com");
        // One game account has ShowOnProfile true and the other false; only the first may appear.
        await http.PatchAsJsonAsync("UserGameAccounts", new List<UserGameAccount> {
            new() { Account = new Account { Id = id }, GameAccountType = new GameAccountType { Id = steam }, GameAccountName = "steam_old", ShowOnProfile = true },
            new() { Account = new Account { Id = id }, GameAccountType = new GameAccountType { Id = riot }, GameAccountName = "hidden_riot", ShowOnProfile = false } });

        Navigation.NavigateTo($"/OldProfile?userid={id}");
        var page = Render<OldProfile>();
        // Shown game account names sit in disabled inputs and are read from their value attribute.
        page.WaitForAssertion(() => Assert.Contains("steam_old", page.FindAll("input[disabled]").Select(i => i.GetAttribute("value"))));
        Assert.Contains("OldTimer", page.Markup);
        Assert.DoesNotContain("hidden_riot", page.Markup);
    }

    /// <summary>The edit page once it shows the account (and a game account type, when named, which another loader brings).</summary>
    private IRenderedComponent<EditProfile> RenderEditProfile(Guid? userid = null, string gameAccountType = null)
    {
        // Without userid the page edits the signed-in account.
        Navigation.NavigateTo(userid == null ? "/Profile/Edit" : $"/Profile/Edit?userid={userid}");
        var page = Render<EditProfile>();
        // A non-empty First name means the account has loaded; reading fields earlier would see
        // empty values.
        page.WaitForAssertion(() => Assert.NotEqual(string.Empty, page.Find("input[aria-label='First name']").GetAttribute("value") ?? string.Empty));
        if (gameAccountType != null)
            page.WaitForAssertion(() => Assert.Single(page.FindAll("label"), l => l.TextContent == gameAccountType));
        return page;
    }

    private static Task SaveAsync(IRenderedComponent<EditProfile> page) => ClickAsync(page, "Save All");

    /// <summary>
    /// The gamer tag input sits in the element right after the type's label; Single fails if the
    /// label is missing or repeated.
    /// </summary>
    private static IElement GamerTag(IRenderedComponent<EditProfile> page, string type) =>
        page.FindAll("label").Single(l => l.TextContent == type).NextElementSibling.QuerySelector("input");

    [Fact]
    public async Task EditProfile_saves_names_Discord_PayPal_gamer_tag_and_email_and_refuses_an_unknown_Discord_name()
    {
        var id = await CreateAccountAsync("editor@example.com");
        await CreateAccountAsync("discord.friend@example.com");
        var steam = AddGameAccountType("Steam edit");
        await SignInAsync("editor@example.com");

        var page = RenderEditProfile(gameAccountType: "Steam edit");
        // A Discord name that matches no account is refused, and the stored name stays editor.
        await ChangeAsync(page, () => page.Find("input[aria-label='Discord Username']"), "not.a.member");
        await SaveAsync(page);
        await EventuallyAsync(() => Assert.Contains(Alerts, a => a.StartsWith("Discord name is not valid.")));
        Assert.Equal("editor", Api.WithDb(db => db.Accounts.Find(id).DiscordName));

        await ChangeAsync(page, () => page.Find("input[aria-label='First name']"), "Edda");
        // discord.friend matches the second account's name, so this save passes; one Save All
        // sends every field changed here.
        await ChangeAsync(page, () => page.Find("input[aria-label='Discord Username']"), "discord.friend");
        await ChangeAsync(page, () => page.Find("input[placeholder='PayPal Email']"), "edda.pay@example.com");
        await ChangeAsync(page, () => GamerTag(page, "Steam edit"), "edda_steam");
        await ChangeAsync(page, () => page.Find("input[placeholder='name@example.com']"), "edda@mail.example.online");
        await ChangeAsync(page, () => page.Find("input[placeholder='verify email']"), "edda@mail.example.online");
        await SaveAsync(page);
        // A successful save of one's own profile lands on /Profile with no userid.
        await EventuallyAsync(() => Assert.EndsWith("/Profile", Navigation.Uri));

        var saved = Api.WithDb(db => db.Accounts.Find(id));
        Assert.Equal(("Edda", "discord.friend", "edda.pay@example.com", "edda@mail.example.online"), (saved.FirstName, saved.DiscordName, saved.PayPalAccount, saved.Email));
        Assert.Equal("edda_steam", Api.WithDb(db => db.UserGameAccounts.Single(g => g.Account.Id == id && g.GameAccountType.Id == steam).GameAccountName));
        // A new render loads from the API again, so the gamer tag must have been stored and read
        // back into its input.
        var again = RenderEditProfile(gameAccountType: "Steam edit");
        again.WaitForAssertion(() => Assert.Equal("edda_steam", GamerTag(again, "Steam edit").GetAttribute("value")));
    }

    [Fact]
    public async Task EditProfile_changes_the_password_and_signs_out()
    {
        var id = await CreateAccountAsync("new.password@example.com");
        await SignInAsync("new.password@example.com");
        var before = Api.WithDb(db => Hash(db, id));
        var page = RenderEditProfile();
        // Both password inputs get the same new value; the save then ends the session.
        await ChangeAsync(page, () => page.FindAll("input[type=password]")[0], "Changed9!");
        await ChangeAsync(page, () => page.FindAll("input[type=password]")[1], "Changed9!");
        await SaveAsync(page);

        await EventuallyAsync(() => Assert.EndsWith("/Login", Navigation.Uri));
        // The authentication state provider no longer reports an authenticated user.
        Assert.False((await Services.GetRequiredService<CustomAuthenticationStateProvider>().GetAuthenticationStateAsync()).User.Identity.IsAuthenticated);
        Assert.NotEqual(before, Api.WithDb(db => Hash(db, id)));
    }

    [Fact]
    public async Task Only_an_Admin_edits_another_accounts_profile()
    {
        var target = await CreateAccountAsync("target@example.com");
        await CreateAccountAsync("nosy@example.com");
        await CreateAccountAsync("profile.admin@example.com", role: AccountPermissionRolesEnum.Admin);

        await SignInAsync("nosy@example.com");
        // A plain user asking for another account's editor still gets their own account, which the
        // email field shows.
        var own = RenderEditProfile(target);
        Assert.Equal("nosy@example.com", own.Find("input[placeholder='name@example.com']").GetAttribute("value"));

        await SignInAsync("profile.admin@example.com");
        var evt = Guid.NewGuid();
        // Add and SaveChanges are chained in one boolean expression so WithDb has a value to
        // return.
        Api.WithDb(db => db.Events.Add(new Event { Id = evt, Name = "Target Cup", StartDateTime = DateTime.Now.AddDays(7) }) != null && db.SaveChanges() > 0);
        // The target account creates a team for that event over HTTP, so the editor's team tables
        // have a row to show.
        Assert.True((await (await ClientAsAsync("target@example.com")).PostAsJsonAsync("Team", new Team { Name = "Targets", Event = new Event { Id = evt } })).IsSuccessStatusCode);
        // The profile pages give the admin the editor of the account shown.
        Navigation.NavigateTo($"/OldProfile?userid={target}");
        var old = Render<OldProfile>();
        await ClickAsync(old, "Edit Profile");
        Assert.EndsWith($"/Profile/Edit?userid={target}", Navigation.Uri);
        Navigation.NavigateTo($"/Profile?userid={target}");
        var profile = Render<Profile>();
        await ClickAsync(profile, "Edit Profile");
        Assert.EndsWith($"/Profile/Edit?userid={target}", Navigation.Uri);

        var page = RenderEditProfile(target);
        Assert.Equal("target@example.com", page.Find("input[placeholder='name@example.com']").GetAttribute("value"));
        // The team lists are the edited account's: its team is among those it owns and those it is a member of.
        page.WaitForAssertion(() => Assert.Equal(new[] { true, true, false }, page.FindAll("#collapseTwo table").Select(t => t.TextContent.Contains("Targets"))));
        await ChangeAsync(page, () => page.Find("input[aria-label='Last name']"), "Edited");
        await SaveAsync(page);
        // An admin saving another account goes back to that account's profile with the userid
        // kept.
        await EventuallyAsync(() => Assert.EndsWith($"/Profile?userid={target}", Navigation.Uri));
        Assert.Equal("Edited", Api.WithDb(db => db.Accounts.Find(target).LastName));
    }

    [Fact]
    public async Task The_nav_bar_search_finds_accounts_by_the_start_of_their_name_and_opens_the_profile()
    {
        var id = await CreateAccountAsync("searched@example.com", platformUsername: "ZorroPlays");
        await CreateAccountAsync("other.search@example.com", platformUsername: "ZorbaTv");
        var nav = Render<TopNavBar>();
        IElement Search() => nav.Find("input[placeholder='Search Username']");
        string[] Options() => nav.FindAll("li.option").Select(li => li.TextContent.Trim()).ToArray();
        // A lower-case prefix finds ZorroPlays, so the search ignores case.
        await InputAsync(nav, Search, "zorroP");
        nav.WaitForAssertion(() => Assert.Equal(new[] { "ZorroPlays" }, Options()));

        await InputAsync(nav, Search, "");
        await InputAsync(nav, Search, "zorb");
        nav.WaitForAssertion(() => Assert.Equal(new[] { "ZorbaTv" }, Options()));
        await InputAsync(nav, Search, "");
        await InputAsync(nav, Search, "zorr");
        // Picking an option opens that account's profile by its id.
        await ClickAsync(nav, () => nav.FindAll("li.option").Single(li => li.TextContent.Trim() == "ZorroPlays"));
        Assert.EndsWith($"/Profile?userid={id}", Navigation.Uri);
        // After a pick, the next search asks the stand-in again.
        await InputAsync(nav, Search, "zorb");
        nav.WaitForAssertion(() => Assert.Equal(new[] { "ZorbaTv" }, Options()));
        // Edited to another start without clearing the box, it asks the stand-in again.
        await InputAsync(nav, Search, "zorr");
        nav.WaitForAssertion(() => Assert.Equal(new[] { "ZorroPlays" }, Options()));
    }

    [Fact]
    public async Task AccountsAdmin_lists_saves_role_lock_and_ban_copies_a_reset_link_and_deletes()
    {
        var id = await CreateAccountAsync("managed@example.com", platformUsername: "ManagedOne");
        await CreateAccountAsync("accounts.admin@example.com", role: AccountPermissionRolesEnum.Admin);
        await SignInAsync("accounts.admin@example.com");
        // Every confirm call answers true, so Delete goes ahead.
        JSInterop.Setup<bool>("confirm", _ => true).SetResult(true);

        var page = Render<AccountsAdmin>();
        page.WaitForAssertion(() => Assert.Contains("managed@example.com", page.Markup));
        // Filtering by platform name narrows the grid to one account row, the only row containing
        // @.
        await InputAsync(page, () => page.Find("#floatingPlatformName"), "managedone");
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr"), r => r.TextContent.Contains("@")));
        await ClickAsync(page, "Edit");
        await ChangeAsync(page, () => page.Find("input[aria-label='First name']"), "Manny");
        // The second select is the role; the second and third checkboxes and the second comment
        // box map, by the assertion below, to lock, ban and the ban comment.
        await ChangeAsync(page, () => page.FindAll("select.form-select")[1], nameof(AccountPermissionRolesEnum.Scorekeeper));
        await ChangeAsync(page, () => page.FindAll("input[type=checkbox]")[1], true);
        await ChangeAsync(page, () => page.FindAll("input[type=checkbox]")[2], true);
        await ChangeAsync(page, () => page.FindAll("input[placeholder='Admin Comments...']")[1], "cheating");
        await SubmitAsync(page);
        // The edit form disappears once the save is accepted.
        page.WaitForAssertion(() => Assert.Empty(page.FindAll("form")));
        var saved = Api.WithDb(db => db.Accounts.Find(id));
        Assert.Equal(("Manny", AccountPermissionRolesEnum.Scorekeeper, true, true, "cheating"), (saved.FirstName, saved.Role, saved.IsLocked, saved.IsBanned, saved.BannedAdminComments));

        // A refused change, then Cancel: the grid shows the stored e-mail again.
        await ClickAsync(page, "Edit");
        // Another account's email is refused on save; Cancel must then show the stored address in
        // the grid, not the typed one.
        await ChangeAsync(page, () => page.Find("input[type=email]"), "accounts.admin@example.com");
        await SubmitAsync(page);
        await EventuallyAsync(() => Assert.Contains(Alerts, a => a.StartsWith("There was a problem saving the account")));
        await ClickAsync(page, "Cancel");
        page.WaitForAssertion(() => Assert.Contains("managed@example.com", page.Find("tbody").TextContent));

        await ClickAsync(page, "Edit");
        await ClickAsync(page, "Get Reset Password Link");
        await EventuallyAsync(() => Assert.Contains("Reset Password Link Copied to Clipboard", Alerts));
        // The link shown in the read-only input is the same text passed to the clipboard write.
        var link = Assert.Single(page.FindAll("input[readonly]"), i => i.GetAttribute("value").Contains("/Reset?u=")).GetAttribute("value");
        Assert.Equal(link, JSInterop.Invocations["navigator.clipboard.writeText"].Single().Arguments[0]);
        // The link points at the reset page for this account, with the security id after s=.
        Assert.StartsWith($"http://127.0.0.1:5100/Reset?u={id}&s=", link);
        // A refused clipboard is reported instead of ending the handler.
        JSInterop.SetupVoid("navigator.clipboard.writeText", _ => true).SetException(new Microsoft.JSInterop.JSException("Write permission denied."));
        await ClickAsync(page, "Get Reset Password Link");
        await EventuallyAsync(() => Assert.Contains(Alerts, a => a.StartsWith("There was a problem getting the reset password link")));

        await ClickAsync(page, "Delete");
        // Delete removes the account and also its credential rows.
        await EventuallyAsync(() => Assert.Null(Api.WithDb(db => db.Accounts.Find(id))));
        page.WaitForAssertion(() => Assert.DoesNotContain(page.FindAll("tbody tr"), r => r.TextContent.Contains("managed@example.com")));
        Assert.Empty(Api.WithDb(db => db.Credentials.Where(c => c.AccountId == id).ToList()));
    }

    [Fact]
    public async Task Admin_Create_makes_the_fifty_test_accounts_once()
    {
        await CreateAccountAsync("test.maker@example.com", role: AccountPermissionRolesEnum.Admin);
        await SignInAsync("test.maker@example.com");
        var page = Render<Admin>();
        await ClickAsync(page, "Create");
        await EventuallyAsync(() => Assert.Contains("Test accounts created.", Alerts));
        // The second Create reports success again, yet the count stays at fifty, so it adds no
        // accounts.
        await ClickAsync(page, "Create");
        await EventuallyAsync(() => Assert.Equal(2, Alerts.Count(a => a == "Test accounts created.")));
        Assert.Equal(50, Api.WithDb(db => db.Accounts.Count(a => a.Email.EndsWith("@tournaments.example"))));
    }

    [Fact]
    public async Task Role_pages_refuse_signed_in_users_without_the_role()
    {
        await CreateAccountAsync("plain.user@example.com");
        await CreateAccountAsync("game.master@example.com", role: AccountPermissionRolesEnum.Gamemaster);
        await CreateAccountAsync("role.admin@example.com", role: AccountPermissionRolesEnum.Admin);
        const string refused = "Sorry, you are not authorized to access this page.";

        // Rendering App runs the router and its authorization, so refusals appear as the router's
        // text.
        IRenderedComponent<App> Open(string path)
        {
            Navigation.NavigateTo(path);
            return Render<App>();
        }
        // Without signing in, the edit page is refused.
        var anonymous = Open("/Profile/Edit");
        anonymous.WaitForAssertion(() => Assert.Contains(refused, anonymous.Markup));

        await SignInAsync("plain.user@example.com");
        foreach (var path in new[] { "/Admin/Accounts", "/Admin" })
        {
            var app = Open(path);
            app.WaitForAssertion(() => Assert.Contains(refused, app.Markup));
        }
        await SignInAsync("game.master@example.com");
        var accounts = Open("/Admin/Accounts");
        accounts.WaitForAssertion(() => Assert.Contains(refused, accounts.Markup));
        var admin = Open("/Admin");
        // A Gamemaster reaches the admin page but without its test accounts section.
        admin.WaitForAssertion(() => Assert.Contains("Create and manage teams.", admin.Markup));
        Assert.DoesNotContain("Test Accounts", admin.Markup);
        await SignInAsync("role.admin@example.com");
        var allowed = Open("/Admin/Accounts");
        allowed.WaitForAssertion(() => Assert.Contains("Accounts Admin Panel", allowed.Markup));
    }

    /// <summary>The stand-in's log lines, where its e-mail stand-in writes the mails.</summary>
    private sealed class MailLog : ILoggerProvider, ILogger
    {
        public List<string> Lines { get; } = new();
        /// <summary>
        /// Only the mail category gets this logger; every other category gets a no-op logger.
        /// </summary>
        public ILogger CreateLogger(string categoryName) => categoryName.EndsWith("StandInMail") ? this : Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;
        public IDisposable BeginScope<TState>(TState state) => null;
        public bool IsEnabled(LogLevel logLevel) => true;
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            // Lines is locked because the API may log from several threads at once.
            lock (Lines) Lines.Add(formatter(state, exception));
        }
        public void Dispose() { }
    }
}
