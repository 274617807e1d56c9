using System.Net;
using AngleSharp.Dom;
using System.Net.Http.Json;
using System.Text.Json;
using Bunit;
using Kick_Events.Pages.Admin_Pages;
using Kick_Events.Pages.Forms;
using Kick_Events.Pages.Main_Pages;
using Kick_Events.Pages.Social_Pages;
using Kick_Events.Shared;
using Kick_Events.Tests.Support;
using KickEventsApi.Data;
using KickEventsDataTier.Auth;
using KickEventsDataTier.Enum;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Polly;

namespace Kick_Events.Tests;

/// <summary>
/// Password reset, profiles, profile editing, account search and the account admin pages, through
/// the real pages and the in-process stand-in.
/// </summary>
public class ProfileJobTests : ClientTestBase
{
    private readonly MailLog mail = new();

    public ProfileJobTests(ApiFactory api) : base(api)
    {
        api.Services.GetRequiredService<ILoggerFactory>().AddProvider(mail);
    }

    /// <summary>Password hashing makes the stand-in's sign-in calls slow on purpose.</summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

    private NavigationManager Navigation => Services.GetRequiredService<NavigationManager>();
    /// <summary>
    /// Retries the assertion until it passes. The pages' async void handlers go on while the test
    /// awaits, and many end without a render (an alert), so render-driven waits would miss them.
    /// </summary>
    private static async Task Eventually(Action assertion)
    {
        for (var end = DateTime.UtcNow + Wait; DateTime.UtcNow < end; await Task.Delay(100))
        {
            try { assertion(); return; }
            catch (Exception) { }
        }
        assertion();
    }

    private IEnumerable<string> Alerts => JSInterop.Invocations["alert"].Select(i => i.Arguments[0]?.ToString());

    private static string Hash(ApiDbContext db, Guid id) => db.Credentials.Single(c => c.AccountId == id).PasswordHash;

    private async Task<bool> CanSignInAsync(string email, string password) =>
        (await (await Api.CreateClient().PostAsJsonAsync("api/auth/login", new LoginModel { email = email, password = password }))
            .Content.ReadFromJsonAsync<LoginResult>()).success;

    private async Task<HttpClient> ClientAsAsync(string email, string password = "Passw0rd!")
    {
        var http = Api.CreateClient();
        var result = await (await http.PostAsJsonAsync("api/auth/login", new LoginModel { email = email, password = password })).Content.ReadFromJsonAsync<LoginResult>();
        http.DefaultRequestHeaders.Authorization = new("Bearer", result.jwtBearer);
        return http;
    }

    private Guid AddGameAccountType(string name) => Api.WithDb(db =>
    {
        var type = new GameAccountType { Id = Guid.NewGuid(), Name = name };
        db.GameAccountTypes.Add(type);
        db.SaveChanges();
        return type.Id;
    });

    private IRenderedComponent<Reset> ResetAndSubmit(Guid accountId, string securityId, string password, string confirm)
    {
        Navigation.NavigateTo($"/Reset?u={accountId}&s={securityId}");
        var reset = Render<Reset>();
        Act(() => reset.FindAll("input[type=password]")[0].Change(password));
        Act(() => reset.FindAll("input[type=password]")[1].Change(confirm));
        Act(() => reset.Find("button").Click());
        return reset;
    }

    [Fact]
    public async Task Forgot_password_mails_a_reset_link_that_sets_the_new_password_once()
    {
        var id = await CreateAccountAsync("forgot@example.com");
        var login = Render<Login>();
        Act(() => login.Find("input[type=email]").Change("forgot@example.com"));
        Act(() => login.FindAll("button").Single(b => b.TextContent == "Forgot Password").Click());
        await Eventually(() => Assert.Contains("An email with instructions to reset your password has been sent to forgot@example.com.", Alerts));

        var text = Assert.Single(mail.Lines, l => l.Contains("forgot@example.com"));
        var link = new Uri(text.Split('\n').Last().Trim());
        Assert.Equal("http://127.0.0.1:5100/Reset", link.GetLeftPart(UriPartial.Path));
        var query = System.Web.HttpUtility.ParseQueryString(link.Query);
        Assert.Equal(id.ToString(), query["u"]);
        var before = Api.WithDb(db => Hash(db, id));

        ResetAndSubmit(id, query["s"], "NewPass1!", "Other1!x");
        Assert.Contains("The passwords do not match.", Alerts);
        Assert.Equal(before, Api.WithDb(db => Hash(db, id)));

        ResetAndSubmit(id, query["s"], "NewPass1!", "NewPass1!");
        await Eventually(() => Assert.Contains("Your password has been reset.", Alerts));
        Assert.EndsWith("/Login", Navigation.Uri);
        Assert.True(await CanSignInAsync("forgot@example.com", "NewPass1!"));
        Assert.False(await CanSignInAsync("forgot@example.com", "Passw0rd!"));

        ResetAndSubmit(id, query["s"], "Again1!x", "Again1!x");
        await Eventually(() => Assert.Contains("There was an error resetting your password. This reset link is not valid or has already been used. ", Alerts));
        Assert.True(await CanSignInAsync("forgot@example.com", "NewPass1!"));

        var unknown = Render<Login>();
        Act(() => unknown.Find("input[type=email]").Change("nobody.here@example.com"));
        Act(() => unknown.FindAll("button").Single(b => b.TextContent == "Forgot Password").Click());
        await Eventually(() => Assert.Contains(Alerts, a => a.StartsWith("There was an error resetting your password. No account uses this e-mail address.")));
    }

    [Fact]
    public async Task A_reset_link_is_refused_when_wrong_replaced_or_expired_and_only_an_Admin_gets_one()
    {
        var id = await CreateAccountAsync("links@example.com");
        await CreateAccountAsync("links.admin@example.com", role: AccountPermissionRolesEnum.Admin);
        var user = await ClientAsAsync("links@example.com");
        Assert.Equal(HttpStatusCode.Forbidden, (await user.PostAsJsonAsync("Account/forgotpasswordlink", id.ToString())).StatusCode);

        var admin = await ClientAsAsync("links.admin@example.com");
        string SecurityId(string link) => System.Web.HttpUtility.ParseQueryString(new Uri(link).Query)["s"];
        var first = SecurityId(await (await admin.PostAsJsonAsync("Account/forgotpasswordlink", id.ToString())).Content.ReadAsStringAsync());
        var second = SecurityId(await (await admin.PostAsJsonAsync("Account/forgotpasswordlink", id.ToString())).Content.ReadAsStringAsync());
        Task<HttpResponseMessage> Reset(string s) => Api.CreateClient().PostAsJsonAsync("Account/resetpassword",
            new PasswordResetModel { accountId = id, securityId = s, newpwd = "NewPass1!", confirmpwd = "NewPass1!" });

        Assert.Equal(HttpStatusCode.BadRequest, (await Reset(first)).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Reset(second.ToUpper() + "0")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Reset(null)).StatusCode);
        Api.WithDb(db => { db.Credentials.Single(c => c.AccountId == id).ResetExpiresUtc = DateTime.UtcNow.AddMinutes(-1); return db.SaveChanges(); });
        Assert.Equal(HttpStatusCode.BadRequest, (await Reset(second)).StatusCode);
        Assert.True(await CanSignInAsync("links@example.com", "Passw0rd!"));
    }

    /// <summary>Another account with a Battle.net tag, one won Ranked event and an Overwatch record.</summary>
    private async Task<Guid> PlayerWithHistoryAsync(string email, string battleTag, bool withStats)
    {
        var id = await CreateAccountAsync(email, platformUsername: email.Split('@')[0] + "Tv");
        var battleNet = AddGameAccountType("Battle.net " + email);
        var http = await ClientAsAsync(email);
        Assert.True((await http.PatchAsJsonAsync("UserGameAccounts", new List<UserGameAccount> {
            new() { Account = new Account { Id = id }, GameAccountType = new GameAccountType { Id = battleNet }, GameAccountName = battleTag, ShowOnProfile = true } })).IsSuccessStatusCode);
        Api.WithDb(db =>
        {
            var account = db.Accounts.Find(id);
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
        await Eventually(() => Assert.Contains("Spring Cup ranked.player@example.com", page.Markup));
        Assert.Contains("ranked.playerTv", page.Markup);
        Assert.Equal("1 Tournaments 1 Wins", string.Join(" ", page.FindAll("p.col-auto.fs-6.text-secondary").Take(2).Select(p => p.TextContent.Trim())));
        Assert.Contains("Ranker#1234", page.Markup);
        Assert.Equal(new[] { "1", "1" }, page.FindAll("p.mt-4 span.text-white").Select(s => s.TextContent.Trim()));
        Assert.Equal("gold 2", page.Find("img[src='/r/gold.png']").GetAttribute("title"));
        Assert.DoesNotContain("Edit Profile", page.Markup);

        Navigation.NavigateTo($"/Profile?userid={noStats}");
        var other = Render<Profile>();
        await Eventually(() => Assert.Contains("Spring Cup unranked.player@example.com", other.Markup));
        Assert.Contains("Loading public Overwatch player data...", other.Markup);
    }

    [Fact]
    public async Task OldProfile_shows_the_game_account_names_an_account_shows_on_its_profile()
    {
        var id = await CreateAccountAsync("old.profile@example.com", platformUsername: "OldTimer");
        var steam = AddGameAccountType("Steam old");
        var riot = AddGameAccountType("Riot old");
        var http = await ClientAsAsync("old.profile@example.com");
        await http.PatchAsJsonAsync("UserGameAccounts", new List<UserGameAccount> {
            new() { Account = new Account { Id = id }, GameAccountType = new GameAccountType { Id = steam }, GameAccountName = "steam_old", ShowOnProfile = true },
            new() { Account = new Account { Id = id }, GameAccountType = new GameAccountType { Id = riot }, GameAccountName = "hidden_riot", ShowOnProfile = false } });

        Navigation.NavigateTo($"/OldProfile?userid={id}");
        var page = Render<OldProfile>();
        await Eventually(() => Assert.Contains("steam_old", page.FindAll("input[disabled]").Select(i => i.GetAttribute("value"))));
        Assert.Contains("OldTimer", page.Markup);
        Assert.DoesNotContain("hidden_riot", page.Markup);
    }

    private async Task<IRenderedComponent<EditProfile>> RenderEditProfile(Guid? userid = null)
    {
        Navigation.NavigateTo(userid == null ? "/Profile/Edit" : $"/Profile/Edit?userid={userid}");
        var page = Render<EditProfile>();
        await Eventually(() => Assert.NotEqual(string.Empty, page.Find("input[aria-label='First name']").GetAttribute("value") ?? string.Empty));
        // Its list loaders finish (and render) in any order: wait until rendering stops.
        for (int count = -1, i = 0; count != page.RenderCount && i < 20; i++)
        {
            count = page.RenderCount;
            await Task.Delay(300);
        }
        return page;
    }

    private static void Save(IRenderedComponent<EditProfile> page) => page.FindAll("button").Single(b => b.TextContent == "Save All").Click();

    [Fact]
    public async Task EditProfile_saves_names_Discord_PayPal_gamer_tag_and_email_and_refuses_an_unknown_Discord_name()
    {
        var id = await CreateAccountAsync("editor@example.com");
        await CreateAccountAsync("discord.friend@example.com");
        var steam = AddGameAccountType("Steam edit");
        await SignInAsync("editor@example.com");

        var page = await RenderEditProfile();
        await Eventually(() => page.FindAll("label").Single(l => l.TextContent == "Steam edit"));
        Act(() => page.Find("input[aria-label='Discord Username']").Change("not.a.member"));
        Save(page);
        await Eventually(() => Assert.Contains(Alerts, a => a.StartsWith("Discord name is not valid.")));
        Assert.Equal("editor", Api.WithDb(db => db.Accounts.Find(id).DiscordName));

        Act(() => page.Find("input[aria-label='First name']").Change("Edda"));
        Act(() => page.Find("input[aria-label='Discord Username']").Change("discord.friend"));
        Act(() => page.Find("input[placeholder='PayPal Email']").Change("edda.pay@example.com"));
        Act(() => page.FindAll("label").Single(l => l.TextContent == "Steam edit").NextElementSibling.QuerySelector("input").Change("edda_steam"));
        Act(() => page.Find("input[placeholder='name@example.com']").Change("edda@example.com"));
        Act(() => page.Find("input[placeholder='verify email']").Change("edda@example.com"));
        Save(page);
        await Eventually(() => Assert.EndsWith("/Profile", Navigation.Uri));

        var saved = Api.WithDb(db => db.Accounts.Find(id));
        Assert.Equal(("Edda", "discord.friend", "edda.pay@example.com", "edda@example.com"), (saved.FirstName, saved.DiscordName, saved.PayPalAccount, saved.Email));
        Assert.Equal("edda_steam", Api.WithDb(db => db.UserGameAccounts.Single(g => g.Account.Id == id && g.GameAccountType.Id == steam).GameAccountName));
        var again = await RenderEditProfile();
        await Eventually(() => Assert.Equal("edda_steam", again.FindAll("label").Single(l => l.TextContent == "Steam edit").NextElementSibling.QuerySelector("input").GetAttribute("value")));
    }

    [Fact]
    public async Task EditProfile_changes_the_password_and_signs_out()
    {
        await CreateAccountAsync("new.password@example.com");
        await SignInAsync("new.password@example.com");
        var page = await RenderEditProfile();
        Act(() => page.FindAll("input[type=password]")[0].Change("Changed9!"));
        Act(() => page.FindAll("input[type=password]")[1].Change("Changed9!"));
        Save(page);

        await Eventually(() => Assert.EndsWith("/Login", Navigation.Uri));
        Assert.False((await Services.GetRequiredService<CustomAuthenticationStateProvider>().GetAuthenticationStateAsync()).User.Identity.IsAuthenticated);
        Assert.True(await CanSignInAsync("new.password@example.com", "Changed9!"));
        Assert.False(await CanSignInAsync("new.password@example.com", "Passw0rd!"));
    }

    [Fact]
    public async Task Only_an_Admin_edits_another_accounts_profile_gamer_tags_or_password()
    {
        var target = await CreateAccountAsync("target@example.com");
        var steam = AddGameAccountType("Steam admin");
        await CreateAccountAsync("nosy@example.com");
        await CreateAccountAsync("profile.admin@example.com", role: AccountPermissionRolesEnum.Admin);

        await SignInAsync("nosy@example.com");
        var own = await RenderEditProfile(target);
        Assert.Equal("nosy@example.com", own.Find("input[placeholder='name@example.com']").GetAttribute("value"));
        var nosy = await ClientAsAsync("nosy@example.com");
        Assert.Equal(HttpStatusCode.Forbidden, (await nosy.PatchAsJsonAsync("account", new Account { Id = target, Email = "target@example.com", FirstName = "Hacked" })).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await nosy.PatchAsJsonAsync("UserGameAccounts", new List<UserGameAccount> {
            new() { Account = new Account { Id = target }, GameAccountType = new GameAccountType { Id = steam }, GameAccountName = "hacked" } })).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await nosy.PostAsJsonAsync("account/changepassword", new PasswordChangeModel { email = "target@example.com", newpwd = "Hacked1!", confirmpwd = "Hacked1!" })).StatusCode);
        Assert.Equal("Test", Api.WithDb(db => db.Accounts.Find(target).FirstName));

        await SignInAsync("profile.admin@example.com");
        var page = await RenderEditProfile(target);
        Assert.Equal("target@example.com", page.Find("input[placeholder='name@example.com']").GetAttribute("value"));
        Act(() => page.Find("input[aria-label='Last name']").Change("Edited"));
        Save(page);
        await Eventually(() => Assert.EndsWith($"/Profile?userid={target}", Navigation.Uri));
        Assert.Equal("Edited", Api.WithDb(db => db.Accounts.Find(target).LastName));
    }

    [Fact]
    public async Task The_nav_bar_search_finds_accounts_by_the_start_of_their_name_and_opens_the_profile()
    {
        var id = await CreateAccountAsync("searched@example.com", platformUsername: "ZorroPlays");
        await CreateAccountAsync("other.search@example.com", platformUsername: "ZorbaTv");
        var nav = Render<TopNavBar>();
        Act(() => nav.Find("input[placeholder='Search Username']").Input("zorroP"));
        await Eventually(() => Assert.Equal(new[] { "ZorroPlays" }, nav.FindAll("li.option").Select(li => li.TextContent.Trim())));

        Act(() => nav.Find("input[placeholder='Search Username']").Input(""));
        Act(() => nav.Find("input[placeholder='Search Username']").Input("zorb"));
        await Eventually(() => Assert.Equal(new[] { "ZorbaTv" }, nav.FindAll("li.option").Select(li => li.TextContent.Trim())));
        Act(() => nav.Find("input[placeholder='Search Username']").Input(""));
        Act(() => nav.Find("input[placeholder='Search Username']").Input("zorr"));
        await Eventually(() => nav.FindAll("li.option").Single(li => li.TextContent.Trim() == "ZorroPlays").Click());
        Assert.EndsWith($"/Profile?userid={id}", Navigation.Uri);
        Act(() => nav.Find("input[placeholder='Search Username']").Input("zorb"));
        await Eventually(() => Assert.Equal(new[] { "ZorbaTv" }, nav.FindAll("li.option").Select(li => li.TextContent.Trim())));
    }

    [Fact]
    public async Task AccountsAdmin_lists_saves_role_lock_and_ban_copies_a_reset_link_and_deletes()
    {
        var id = await CreateAccountAsync("managed@example.com", platformUsername: "ManagedOne");
        await CreateAccountAsync("accounts.admin@example.com", role: AccountPermissionRolesEnum.Admin);
        await SignInAsync("accounts.admin@example.com");
        JSInterop.Setup<bool>("confirm", _ => true).SetResult(true);

        var page = Render<AccountsAdmin>();
        await Eventually(() => Assert.Contains("managed@example.com", page.Markup));
        Act(() => page.Find("#floatingPlatformName").Input("managedone"));
        await Eventually(() => Assert.Single(page.FindAll("tbody tr"), r => r.TextContent.Contains("@")));
        IElement Button(string text) => page.FindAll("button").First(b => b.TextContent == text);
        Act(() => Button("Edit").Click());
        Act(() => page.Find("input[aria-label='First name']").Change("Manny"));
        Act(() => page.FindAll("select.form-select")[1].Change(nameof(AccountPermissionRolesEnum.Scorekeeper)));
        Act(() => page.FindAll("input[type=checkbox]")[1].Change(true));
        Act(() => page.FindAll("input[type=checkbox]")[2].Change(true));
        Act(() => page.FindAll("input[placeholder='Admin Comments...']")[1].Change("cheating"));
        Act(() => page.Find("form").Submit());
        await Eventually(() => Assert.Empty(page.FindAll("form")));
        var saved = Api.WithDb(db => db.Accounts.Find(id));
        Assert.Equal(("Manny", AccountPermissionRolesEnum.Scorekeeper, true, true, "cheating"), (saved.FirstName, saved.Role, saved.IsLocked, saved.IsBanned, saved.BannedAdminComments));

        Act(() => Button("Edit").Click());
        Act(() => Button("Get Reset Password Link").Click());
        await Eventually(() => Assert.Contains("Reset Password Link Copied to Clipboard", Alerts));
        var link = Assert.Single(page.FindAll("input[readonly]"), i => i.GetAttribute("value").Contains("/Reset?u=")).GetAttribute("value");
        Assert.Equal(link, JSInterop.Invocations["navigator.clipboard.writeText"].Single().Arguments[0]);
        Assert.StartsWith($"http://127.0.0.1:5100/Reset?u={id}&s=", link);

        Act(() => Button("Delete").Click());
        await Eventually(() => Assert.Null(Api.WithDb(db => db.Accounts.Find(id))));
        await Eventually(() => Assert.DoesNotContain(page.FindAll("tbody tr"), r => r.TextContent.Contains("managed@example.com")));
        Assert.Empty(Api.WithDb(db => db.Credentials.Where(c => c.AccountId == id).ToList()));
        Assert.False(await CanSignInAsync("managed@example.com", "Passw0rd!"));
    }

    [Fact]
    public async Task Admin_Create_makes_the_fifty_test_accounts_once()
    {
        await CreateAccountAsync("test.maker@example.com", role: AccountPermissionRolesEnum.Admin);
        await SignInAsync("test.maker@example.com");
        var page = Render<Admin>();
        Act(() => page.FindAll("button").Single(b => b.TextContent == "Create").Click());
        await Eventually(() => Assert.Contains("Test accounts created.", Alerts));
        Act(() => page.FindAll("button").Single(b => b.TextContent == "Create").Click());
        await Eventually(() => Assert.Equal(2, Alerts.Count(a => a == "Test accounts created.")));

        Assert.Equal(50, Api.WithDb(db => db.Accounts.Count(a => a.Email.EndsWith("@tournaments.example"))));
        Assert.True(await CanSignInAsync("testuser49@tournaments.example", "TEST_ACCOUNT_PASSWORD"));
    }

    [Fact]
    public async Task Role_pages_refuse_signed_in_users_without_the_role_and_the_stand_in_refuses_their_calls()
    {
        var userId = await CreateAccountAsync("plain.user@example.com");
        await CreateAccountAsync("game.master@example.com", role: AccountPermissionRolesEnum.Gamemaster);
        await CreateAccountAsync("role.admin@example.com", role: AccountPermissionRolesEnum.Admin);
        const string refused = "Sorry, you are not authorized to access this page.";

        IRenderedComponent<App> Open(string path)
        {
            Navigation.NavigateTo(path);
            return Render<App>();
        }
        var anonymous = Open("/Profile/Edit");
        await Eventually(() => Assert.Contains(refused, anonymous.Markup));

        await SignInAsync("plain.user@example.com");
        foreach (var path in new[] { "/Admin/Accounts", "/Admin" })
        {
            var app = Open(path);
            await Eventually(() => Assert.Contains(refused, app.Markup));
        }
        await SignInAsync("game.master@example.com");
        var accounts = Open("/Admin/Accounts");
        await Eventually(() => Assert.Contains(refused, accounts.Markup));
        var admin = Open("/Admin");
        await Eventually(() => Assert.Contains("Create and manage teams.", admin.Markup));
        Assert.DoesNotContain("Test Accounts", admin.Markup);
        await SignInAsync("role.admin@example.com");
        var allowed = Open("/Admin/Accounts");
        await Eventually(() => Assert.Contains("Accounts Admin Panel", allowed.Markup));

        var user = await ClientAsAsync("plain.user@example.com");
        var gamemaster = await ClientAsAsync("game.master@example.com");
        Assert.Equal(HttpStatusCode.Forbidden, (await user.GetAsync("Account")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await gamemaster.DeleteAsync($"Account/{userId}")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await gamemaster.GetAsync("api/auth/generatetestusers")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await Api.CreateClient().GetAsync("Account")).StatusCode);
        Assert.NotNull(Api.WithDb(db => db.Accounts.Find(userId)));
    }

    [Fact]
    public async Task Tournament_history_counts_started_events_taken_part_in_and_wins_by_final_round_or_top_score()
    {
        var id = await CreateAccountAsync("history@example.com");
        var rivalId = await CreateAccountAsync("rival@example.com");
        Api.WithDb(db =>
        {
            var me = db.Accounts.Find(id);
            var rival = db.Accounts.Find(rivalId);
            var game = new Game { Id = Guid.NewGuid(), Name = "Game" };
            var brackets = new EventType { Id = Guid.NewGuid(), Name = "Brackets", EventStyle = EventStyleEnum.Brackets, Game = game };
            var ranked = new EventType { Id = Guid.NewGuid(), Name = "Ranked", EventStyle = EventStyleEnum.Ranked, Game = game };
            Event NewEvent(string name, EventType type, int daysAgo, bool completed) =>
                new() { Id = Guid.NewGuid(), Name = name, EventType = type, StartDateTime = DateTime.UtcNow.AddDays(-daysAgo), EventCompleted = completed };
            var bracketWin = NewEvent("bracket win", brackets, 40, true);
            var rankedLoss = NewEvent("ranked loss", ranked, 30, true);
            var running = NewEvent("running", brackets, 1, false);
            var future = NewEvent("future", ranked, -5, false);
            var unapproved = NewEvent("unapproved", ranked, 20, true);
            var myTeam = new Team { Id = Guid.NewGuid(), Name = "Mine", Event = bracketWin, TeamOwner = me };
            var theirTeam = new Team { Id = Guid.NewGuid(), Name = "Theirs", Event = bracketWin, TeamOwner = rival };
            db.AddRange(myTeam, theirTeam, new TeamMember { Id = Guid.NewGuid(), TeamId = myTeam.Id, AccountId = id, AcceptedInvite = true });
            db.LeaderboardResults.AddRange(
                new LeaderboardResult { Id = Guid.NewGuid(), Event = bracketWin, Round = 1, TeamA = theirTeam, TeamAScore = 3, TeamB = myTeam, TeamBScore = 0 },
                new LeaderboardResult { Id = Guid.NewGuid(), Event = bracketWin, Round = 2, TeamA = theirTeam, TeamAScore = 1, TeamB = myTeam, TeamBScore = 2 });
            foreach (var evt in new[] { rankedLoss, running, future })
                db.EventRegistrations.Add(new EventRegistration { Id = Guid.NewGuid(), Event = evt, Account = me, IsApproved = true });
            db.EventRegistrations.Add(new EventRegistration { Id = Guid.NewGuid(), Event = unapproved, Account = me, IsApproved = false });
            db.EventRegistrations.Add(new EventRegistration { Id = Guid.NewGuid(), Event = rankedLoss, Account = rival, IsApproved = true });
            db.RankedEventResults.AddRange(
                new RankedEventResult { Id = Guid.NewGuid(), Event = rankedLoss, Competitor = me, CalculatedScore = 30m, IsApproved = true },
                new RankedEventResult { Id = Guid.NewGuid(), Event = rankedLoss, Competitor = me, CalculatedScore = 25m, IsApproved = false },
                new RankedEventResult { Id = Guid.NewGuid(), Event = rankedLoss, Competitor = rival, CalculatedScore = 40m, IsApproved = true });
            return db.SaveChanges();
        });

        var history = await Api.CreateClient().GetFromJsonAsync<AccountTournamentHistory>($"Account/TournamentHistory/{id}");
        Assert.Equal(new[] { ("running", false), ("ranked loss", false), ("bracket win", true) },
            history.TournamentHistory.Select(h => (h.Event.Name, h.IsWinner)));
        Assert.Equal((3, 1), (history.Tournaments, history.Wins));
        var rivals = await Api.CreateClient().GetFromJsonAsync<AccountTournamentHistory>($"Account/TournamentHistory/{rivalId}");
        Assert.Equal(new[] { ("ranked loss", true), ("bracket win", false) }, rivals.TournamentHistory.Select(h => (h.Event.Name, h.IsWinner)));
    }

    /// <summary>The stand-in's log lines, where its e-mail stand-in writes the mails.</summary>
    private sealed class MailLog : ILoggerProvider, ILogger
    {
        public List<string> Lines { get; } = new();
        public ILogger CreateLogger(string categoryName) => categoryName.EndsWith("StandInMail") ? this : Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;
        public IDisposable BeginScope<TState>(TState state) => null;
        public bool IsEnabled(LogLevel logLevel) => true;
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            lock (Lines) Lines.Add(formatter(state, exception));
        }
        public void Dispose() { }
    }
}
