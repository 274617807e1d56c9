using System.Net;
using System.Net.Http.Json;
using AngleSharp.Dom;
using Bunit;
using Kick_Events.Pages.Admin_Pages;
using Kick_Events.Pages.Main_Pages;
using Kick_Events.Pages.Social_Pages;
using Kick_Events.Services;
using Kick_Events.Shared;
using Kick_Events.Tests.Support;
using KickEventsDataTier.Auth;
using KickEventsDataTier.Enum;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Kick_Events.Tests;

/// <summary>
/// Teams and looking-for-group through the real pages and the in-process stand-in. Events come
/// from another area: they are inserted into the stand-in's database, and the pages that read the
/// upcoming team events find them in their cache.
/// </summary>
public class TeamJobTests : ClientTestBase
{
    public TeamJobTests(ApiFactory api) : base(api) { }

    private static readonly TimeSpan Long = TimeSpan.FromSeconds(10);

    private Guid SeedEvent(string name, int daysAhead = 7, int minPlayers = 3) => Api.WithDb(db =>
    {
        var evt = new Event
        {
            Id = Guid.NewGuid(), Name = name, StartDateTime = DateTime.Now.AddDays(daysAhead), EventCompleted = daysAhead < 0,
            EventType = new EventType { Id = Guid.NewGuid(), Name = name + " type", AllowTeams = true, MinNumberOfPlayersPerTeam = minPlayers }
        };
        db.Events.Add(evt);
        db.SaveChanges();
        return evt.Id;
    });

    /// <summary>Puts events where TeamManagement and TeamsAdmin look first (the list Event/upcoming/team would give).</summary>
    private async Task CacheTeamEvents(params Guid[] ids)
    {
        var events = Api.WithDb(db => db.Events.Include(e => e.EventType).Where(e => ids.Contains(e.Id)).ToList());
        await Services.GetRequiredService<CacheService>().SetCacheItemAsync("Event/upcoming/team", events, TimeSpan.FromMinutes(10));
    }

    private async Task SignInAs(string email)
    {
        await Services.GetRequiredService<CacheService>().RemoveCacheItemAsync("/Account/me");
        await SignInAsync(email);
    }

    /// <summary>An HttpClient signed in as the account, for what other pages (Register, EditProfile) do.</summary>
    private async Task<HttpClient> ClientFor(string email)
    {
        var http = Api.CreateClient();
        var login = await (await http.PostAsJsonAsync("api/auth/login", new LoginModel { email = email, password = "Passw0rd!" })).Content.ReadFromJsonAsync<LoginResult>();
        http.DefaultRequestHeaders.Authorization = new("Bearer", login.jwtBearer);
        return http;
    }

    private Guid TeamNamed(string name) => Api.WithDb(db => db.Teams.Single(t => t.Name == name).Id);

    private List<TeamMember> MembersOf(Guid teamId) => Api.WithDb(db => db.TeamMembers.Where(m => m.TeamId == teamId).ToList());

    private static IElement Button<T>(IRenderedComponent<T> page, string text) where T : class, Microsoft.AspNetCore.Components.IComponent =>
        page.FindAll("button").First(b => b.TextContent.Trim() == text);

    private static void ClickInRow<T>(IRenderedComponent<T> page, string rowText, string button) where T : class, Microsoft.AspNetCore.Components.IComponent =>
        page.WaitForAssertion(() => page.FindAll("tr").First(r => r.TextContent.Contains(rowText)).QuerySelectorAll("button").First(b => b.TextContent == button).Click(), Long);

    /// <summary>Retries an assertion for a while: alerts and saves do not always cause a render to wait on.</summary>
    private static async Task Until(Action assertion)
    {
        for (var i = 0; ; i++)
        {
            try { assertion(); return; }
            catch (Exception) when (i < 50) { await Task.Delay(100); }
        }
    }

    private IEnumerable<string> Alerts => JSInterop.Invocations["alert"].Select(i => i.Arguments[0]?.ToString());

    /// <summary>Picks an account in an AccountSearch box as its drop-down does (its list comes from another area).</summary>
    private static void PickAccount<T>(IRenderedComponent<T> page, Guid accountId, string name) where T : class, Microsoft.AspNetCore.Components.IComponent
    {
        var search = page.FindComponent<AccountSearch>();
        page.InvokeAsync(async () =>
        {
            await search.Instance.ValueChanged.InvokeAsync(name);
            await search.Instance.AccountIdChanged.InvokeAsync(accountId);
        }).Wait();
    }

    private async Task<Guid> CreateTeamAsync(string ownerEmail, string name, Guid eventId)
    {
        var reply = await (await ClientFor(ownerEmail)).PostAsJsonAsync("Team", new Team { Name = name, Event = new Event { Id = eventId } });
        Assert.True(reply.IsSuccessStatusCode, await reply.Content.ReadAsStringAsync());
        return TeamNamed(name);
    }

    private async Task AcceptAsync(string email, Guid teamId, Guid accountId) =>
        Assert.True((await (await ClientFor(email)).PostAsync($"Team/{teamId}/members/{accountId}/acceptinvite", null)).IsSuccessStatusCode);

    [Fact]
    public async Task TeamManagement_creates_a_team_for_an_upcoming_event_and_edits_it()
    {
        var owner = await CreateAccountAsync("tm.create@example.com");
        var evt = SeedEvent("Spring Cup");
        await SignInAs("tm.create@example.com");
        await CacheTeamEvents(evt);

        var page = Render<TeamManagement>();
        page.WaitForAssertion(() => Assert.Contains("Spring Cup", page.Find("select").TextContent), Long);
        page.Find("input[placeholder='Team Name']").Change("Raiders");
        page.Find("select").Change(evt.ToString());
        page.Find("textarea").Change("We raid.");
        Button(page, "Add Team").Click();

        page.WaitForAssertion(() => Assert.Contains("Raiders", page.Find("tbody").TextContent), Long);
        var teamId = TeamNamed("Raiders");
        var captain = Assert.Single(MembersOf(teamId));
        Assert.True(captain.AccountId == owner && captain.AcceptedInvite && captain.TeamMemberType == TeamMemberTypeEnum.Captain);

        Button(page, "Edit").Click();
        page.Find("input[placeholder='Team Name']").Change("Raiders II");
        Button(page, "Edit Team").Click();
        page.WaitForAssertion(() => Assert.Equal("Raiders II", Api.WithDb(db => db.Teams.Single(t => t.Id == teamId).Name)), Long);
        page.WaitForAssertion(() => Assert.Contains("Raiders II", page.Find("tbody").TextContent), Long);
        page.WaitForAssertion(() => Button(page, "Add Team"), Long);
    }

    [Fact]
    public async Task TeamManagement_invites_a_member_who_stays_pending_and_refuses_someone_already_on_a_team_for_the_event()
    {
        await CreateAccountAsync("tm.invite@example.com");
        var invitee = await CreateAccountAsync("tm.invitee@example.com", platformUsername: "Invitee");
        var taken = await CreateAccountAsync("tm.taken@example.com", platformUsername: "Taken");
        var evt = SeedEvent("Invite Cup");
        var teamId = await CreateTeamAsync("tm.invite@example.com", "Inviters", evt);
        await CreateTeamAsync("tm.taken@example.com", "Others", evt);
        await SignInAs("tm.invite@example.com");
        await CacheTeamEvents(evt);

        var page = Render<TeamManagement>();
        page.WaitForAssertion(() => Button(page, "Edit").Click(), Long);
        PickAccount(page, invitee, "Invitee");
        Button(page, "Add").Click();
        page.WaitForAssertion(() => Assert.Contains(page.FindAll("tr"), r => r.TextContent.Contains("Invitee") && r.TextContent.Contains("No")), Long);
        Assert.False(Assert.Single(MembersOf(teamId), m => m.AccountId == invitee).AcceptedInvite);
        Assert.Equal("1", page.Find("tbody td:nth-child(4)").TextContent);

        PickAccount(page, taken, "Taken");
        Button(page, "Add").Click();
        await Until(() => Assert.Contains("Unable to add member to team. The person you are trying to add is already a member of a team for this event.", Alerts));
        Assert.DoesNotContain(MembersOf(teamId), m => m.AccountId == taken);

        // The invitee accepts (through /Register?teamid=): the team now counts two members.
        await AcceptAsync("tm.invitee@example.com", teamId, invitee);
        var again = Render<TeamManagement>();
        again.WaitForAssertion(() => Assert.Equal("2", again.Find("tbody td:nth-child(4)").TextContent), Long);
    }

    [Fact]
    public async Task TeamManagement_demotes_promotes_makes_captain_removes_and_disbands()
    {
        var owner = await CreateAccountAsync("tm.roles@example.com");
        var player = await CreateAccountAsync("tm.player@example.com", platformUsername: "Player");
        var sub = await CreateAccountAsync("tm.sub@example.com", platformUsername: "Sub");
        var evt = SeedEvent("Roles Cup");
        var teamId = await CreateTeamAsync("tm.roles@example.com", "Rolers", evt);
        var ownerClient = await ClientFor("tm.roles@example.com");
        foreach (var (id, email) in new[] { (player, "tm.player@example.com"), (sub, "tm.sub@example.com") })
        {
            await ownerClient.PostAsJsonAsync($"Team/{teamId}/members", new TeamMember { AccountId = id, TeamId = teamId });
            await AcceptAsync(email, teamId, id);
        }
        await SignInAs("tm.roles@example.com");
        await CacheTeamEvents(evt);
        JSInterop.Setup<bool>("confirm", _ => true).SetResult(true);

        var page = Render<TeamManagement>();
        page.WaitForAssertion(() => Button(page, "Edit").Click(), Long);
        ClickInRow(page, "Sub", "Demote");
        page.WaitForAssertion(() => Assert.Equal(TeamMemberTypeEnum.Substitute, MembersOf(teamId).Single(m => m.AccountId == sub).TeamMemberType), Long);
        page.WaitForAssertion(() => Button(page, "Promote").Click(), Long);
        page.WaitForAssertion(() => Assert.Equal(TeamMemberTypeEnum.Normal, MembersOf(teamId).Single(m => m.AccountId == sub).TeamMemberType), Long);

        ClickInRow(page, "Sub", "Remove");
        page.WaitForAssertion(() => Assert.DoesNotContain(MembersOf(teamId), m => m.AccountId == sub), Long);
        page.WaitForAssertion(() => Assert.DoesNotContain("Sub", page.FindAll("tr").Select(r => r.TextContent.Trim())), Long);

        page.WaitForAssertion(() => Button(page, "Make Captain").Click(), Long);
        page.WaitForAssertion(() => Assert.Equal(player, Api.WithDb(db => db.Teams.Include(t => t.TeamOwner).Single(t => t.Id == teamId).TeamOwner.Id)), Long);
        var members = MembersOf(teamId);
        Assert.Equal(TeamMemberTypeEnum.Captain, members.Single(m => m.AccountId == player).TeamMemberType);
        Assert.Equal(TeamMemberTypeEnum.Normal, members.Single(m => m.AccountId == owner).TeamMemberType);
        page.WaitForAssertion(() => Assert.Empty(page.FindAll("tbody button")), Long);

        // The new captain disbands the team from the page.
        await SignInAs("tm.player@example.com");
        var captainPage = Render<TeamManagement>();
        captainPage.WaitForAssertion(() => Button(captainPage, "Delete").Click(), Long);
        captainPage.WaitForAssertion(() => Assert.False(Api.WithDb(db => db.Teams.Any(t => t.Id == teamId))), Long);
        Assert.Empty(MembersOf(teamId));
        captainPage.WaitForAssertion(() => Assert.DoesNotContain("Rolers", captainPage.Markup), Long);
    }
}
