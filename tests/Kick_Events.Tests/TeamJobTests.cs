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
using Microsoft.AspNetCore.Components;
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

    private async Task SignInAs(string email, string password = "Passw0rd!")
    {
        await Services.GetRequiredService<CacheService>().RemoveCacheItemAsync("/Account/me");
        await SignInAsync(email, password);
    }

    /// <summary>An HttpClient signed in as the account, for what other pages (Register, EditProfile) do.</summary>
    private async Task<HttpClient> ClientFor(string email, string password = "Passw0rd!")
    {
        var http = Api.CreateClient();
        var login = await (await http.PostAsJsonAsync("api/auth/login", new LoginModel { email = email, password = password })).Content.ReadFromJsonAsync<LoginResult>();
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

        var page = Render<TeamManagement>();
        page.WaitForAssertion(() => Assert.Contains("Spring Cup", page.Find("select").TextContent), Long);
        Act(() => page.Find("input[placeholder='Team Name']").Change("Raiders"));
        Act(() => page.Find("select").Change(evt.ToString()));
        Act(() => page.Find("textarea").Change("We raid."));
        Act(() => Button(page, "Add Team").Click());

        page.WaitForAssertion(() => Assert.Contains("Raiders", page.Find("tbody").TextContent), Long);
        var teamId = TeamNamed("Raiders");
        var captain = Assert.Single(MembersOf(teamId));
        Assert.True(captain.AccountId == owner && captain.AcceptedInvite && captain.TeamMemberType == TeamMemberTypeEnum.Captain);

        Act(() => Button(page, "Edit").Click());
        Act(() => page.Find("input[placeholder='Team Name']").Change("Raiders II"));
        Act(() => Button(page, "Edit Team").Click());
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

        var page = Render<TeamManagement>();
        page.WaitForAssertion(() => Button(page, "Edit").Click(), Long);
        PickAccount(page, invitee, "Invitee");
        Act(() => Button(page, "Add").Click());
        page.WaitForAssertion(() => Assert.Contains(page.FindAll("tr"), r => r.TextContent.Contains("Invitee") && r.TextContent.Contains("No")), Long);
        Assert.False(Assert.Single(MembersOf(teamId), m => m.AccountId == invitee).AcceptedInvite);
        Assert.Equal("1", page.Find("tbody td:nth-child(4)").TextContent);

        PickAccount(page, taken, "Taken");
        Act(() => Button(page, "Add").Click());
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

    [Fact]
    public async Task TeamProfile_shows_the_captain_members_and_ringers_but_not_pending_invites()
    {
        await CreateAccountAsync("tp.captain@example.com", platformUsername: "CaptainCool");
        var mate = await CreateAccountAsync("tp.mate@example.com", platformUsername: "MateOne");
        var ringer = await CreateAccountAsync("tp.ringer@example.com", platformUsername: "RingerOne");
        var pending = await CreateAccountAsync("tp.pending@example.com", platformUsername: "PendingOne");
        var teamId = await CreateTeamAsync("tp.captain@example.com", "Profilers", SeedEvent("Profile Cup"));
        var captain = await ClientFor("tp.captain@example.com");
        foreach (var (id, type) in new[] { (mate, TeamMemberTypeEnum.Normal), (ringer, TeamMemberTypeEnum.Substitute), (pending, TeamMemberTypeEnum.Normal) })
            await captain.PostAsJsonAsync($"Team/{teamId}/members", new TeamMember { AccountId = id, TeamId = teamId, TeamMemberType = type });
        await AcceptAsync("tp.mate@example.com", teamId, mate);
        await AcceptAsync("tp.ringer@example.com", teamId, ringer);

        Services.GetRequiredService<NavigationManager>().NavigateTo($"/TeamProfile?teamid={teamId}");
        var page = Render<TeamProfile>();
        page.WaitForAssertion(() => Assert.Contains("Profilers", page.Find("h2").TextContent), Long);
        Assert.Equal("CaptainCool", page.Find("input").GetAttribute("value"));
        page.WaitForAssertion(() => Assert.Contains("MateOne", page.Find("#collapseOne").TextContent), Long);
        Assert.Contains("CaptainCool", page.Find("#collapseOne").TextContent);
        Assert.Contains("RingerOne", page.Find("#collapseTwo").TextContent);
        Assert.DoesNotContain("RingerOne", page.Find("#collapseOne").TextContent);
        Assert.DoesNotContain("PendingOne", page.Markup);
    }

    [Fact]
    public async Task TeamManagement_shows_a_team_confirmed_only_once_every_member_confirmed_each_time_the_list_reloads()
    {
        await CreateAccountAsync("tc.owner@example.com");
        var mate = await CreateAccountAsync("tc.mate@example.com");
        var evt = SeedEvent("Confirm Cup", minPlayers: 2);
        var teamId = await CreateTeamAsync("tc.owner@example.com", "Confirmers", evt);
        Api.WithDb(db => db.TeamMembers.Add(new TeamMember { Id = Guid.NewGuid(), TeamId = teamId, AccountId = mate, AcceptedInvite = true }) != null && db.SaveChanges() > 0);
        Assert.True((await (await ClientFor("tc.mate@example.com")).PostAsJsonAsync("EventRegistration", new EventRegistration { Event = new Event { Id = evt }, Account = new Account { Id = mate } })).IsSuccessStatusCode);
        await SignInAs(ApiFactory.AdminEmail, ApiFactory.AdminPassword);
        var admin = Services.GetRequiredService<HttpClient>();
        Guid RegistrationOf(string email) => Api.WithDb(db => db.EventRegistrations.Single(r => r.Event.Id == evt && r.Account.Email == email).Id);
        Assert.True((await admin.PostAsync($"EventRegistration/{RegistrationOf("tc.owner@example.com")}/confirm", null)).IsSuccessStatusCode);

        var page = Render<TeamManagement>();
        string ConfirmedCell() => page.FindAll("tbody tr").Single(r => r.TextContent.Contains("Confirmers")).QuerySelectorAll("td")[4].TextContent;
        void ShowAllThenMine(bool mine) => page.WaitForAssertion(() => page.FindAll("input[type=checkbox]")[1].Change(mine), Long);
        ShowAllThenMine(false);
        page.WaitForAssertion(() => Assert.Equal("", ConfirmedCell()), Long);
        // Each reload counts the registrations afresh: the owner's confirmation is not counted twice.
        ShowAllThenMine(true);
        ShowAllThenMine(false);
        page.WaitForAssertion(() => Assert.Equal("", ConfirmedCell()), Long);

        Assert.True((await admin.PostAsync($"EventRegistration/{RegistrationOf("tc.mate@example.com")}/confirm", null)).IsSuccessStatusCode);
        ShowAllThenMine(true);
        ShowAllThenMine(false);
        page.WaitForAssertion(() => Assert.NotEqual("", ConfirmedCell()), Long);
        Assert.True((await admin.PostAsync($"EventRegistration/{RegistrationOf("tc.mate@example.com")}/unconfirm", null)).IsSuccessStatusCode);
        ShowAllThenMine(true);
        ShowAllThenMine(false);
        page.WaitForAssertion(() => Assert.Equal("", ConfirmedCell()), Long);
    }

    [Fact]
    public async Task TeamsAdmin_lists_filters_adds_with_owner_and_logo_edits_and_deletes()
    {
        var owner = await CreateAccountAsync("ta.owner@example.com", platformUsername: "OwnerOne");
        var upcoming = SeedEvent("Admin Cup");
        await CreateTeamAsync("ta.owner@example.com", "Veterans", SeedEvent("Old Cup", daysAhead: -30));
        await SignInAs(ApiFactory.AdminEmail, ApiFactory.AdminPassword);
        JSInterop.Setup<bool>("confirm", _ => true).SetResult(true);

        var page = Render<TeamsAdmin>();
        page.WaitForAssertion(() => Assert.Contains("Admin Cup", page.Find("select").TextContent), Long);
        Assert.DoesNotContain("Veterans", page.Find("tbody").TextContent);
        Act(() => page.Find("input[type=checkbox]").Change(true));
        page.WaitForAssertion(() => Assert.Contains("Veterans", page.Find("tbody").TextContent), Long);

        Act(() => page.Find("input[placeholder='Team Name']").Change("Picked"));
        Act(() => page.Find("textarea").Change("Chosen by the admin."));
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(new byte[] { 1, 2, 3 }, "logo.png"));
        PickAccount(page, owner, "OwnerOne");
        Act(() => page.Find("select").Change(upcoming.ToString()));
        Act(() => page.Find("form").Submit());
        page.WaitForAssertion(() => Assert.Contains(page.FindAll("tbody tr"), r => r.TextContent.Contains("Picked") && r.TextContent.Contains("OwnerOne") && r.TextContent.Contains("Admin Cup")), Long);
        var saved = Api.WithDb(db => db.Teams.Include(t => t.TeamOwner).Single(t => t.Name == "Picked"));
        Assert.Equal(owner, saved.TeamOwner.Id);
        Assert.Matches("/uploads/images/.*\\.png$", saved.TeamLogoURL);

        ClickInRow(page, "Picked", "Edit");
        Act(() => page.Find("input[placeholder='Team Name']").Change("Picked Twice"));
        Act(() => page.Find("form").Submit());
        page.WaitForAssertion(() => Assert.Contains("Picked Twice", page.Find("tbody").TextContent), Long);
        await Until(() => Assert.Equal("Picked Twice", Api.WithDb(db => db.Teams.Single(t => t.Id == saved.Id).Name)));

        ClickInRow(page, "Picked Twice", "Delete");
        page.WaitForAssertion(() => Assert.DoesNotContain("Picked Twice", page.Find("tbody").TextContent), Long);
        Assert.False(Api.WithDb(db => db.Teams.Any(t => t.Id == saved.Id)));
    }

    private async Task<IRenderedComponent<LFG>> RenderLfgAs(string email, Guid eventId)
    {
        await SignInAs(email);
        Services.GetRequiredService<NavigationManager>().NavigateTo($"/LFG?eventId={eventId}");
        var page = Render<LFG>();
        page.WaitForAssertion(() => Assert.DoesNotContain("placeholder-glow", page.Markup), Long);
        return page;
    }

    [Fact]
    public async Task LFG_a_player_becomes_a_free_agent_is_listed_and_leaves()
    {
        await CreateAccountAsync("lfg.solo@example.com", platformUsername: "SoloAgent");
        var evt = SeedEvent("Solo Cup");

        var page = await RenderLfgAs("lfg.solo@example.com", evt);
        Act(() => Button(page, "Become a Free Agent").Click());
        await Until(() => Assert.Contains("You are now a free agent for this event.", Alerts));
        ClickInRow(page, "SoloAgent", "Leave");
        await Until(() => Assert.Contains("You are no longer a free agent for this event.", Alerts));
        page.WaitForAssertion(() => Assert.DoesNotContain("SoloAgent", page.Find("tbody").TextContent), Long);
        await Until(() => Assert.False(Api.WithDb(db => db.FreeAgents.Any(f => f.Event.Id == evt))));
    }

    [Fact]
    public async Task LFG_an_owner_opens_the_team_invites_a_free_agent_a_player_applies_and_the_owner_closes_it()
    {
        await CreateAccountAsync("lfg.owner@example.com", platformUsername: "BossOwner");
        var agent = await CreateAccountAsync("lfg.agent@example.com", platformUsername: "FreeAgentA");
        var taken = await CreateAccountAsync("lfg.taken@example.com", platformUsername: "TakenAgent");
        await CreateAccountAsync("lfg.applicant@example.com", platformUsername: "Applicant");
        var evt = SeedEvent("Group Cup");
        var teamId = await CreateTeamAsync("lfg.owner@example.com", "Seekers", evt);
        await CreateTeamAsync("lfg.taken@example.com", "Rivals", evt);
        foreach (var email in new[] { "lfg.agent@example.com", "lfg.taken@example.com" })
            await (await ClientFor(email)).PostAsJsonAsync("LFG/FreeAgent", new LFGFreeAgent { Event = new Event { Id = evt } });

        var owner = await RenderLfgAs("lfg.owner@example.com", evt);
        Act(() => Button(owner, "Become an Open Team").Click());
        await Until(() => Assert.Contains("Your team is now open for recruiting.", Alerts));
        owner.WaitForAssertion(() => Assert.Contains(owner.FindAll("tr"), r => r.TextContent.Contains("Seekers") && r.TextContent.Contains("BossOwner")), Long);

        ClickInRow(owner, "FreeAgentA", "Invite");
        await Until(() => Assert.Contains("FreeAgentA was sent an invite to join your team.", Alerts));
        Assert.False(Api.WithDb(db => db.TeamMembers.Single(m => m.TeamId == teamId && m.AccountId == agent).AcceptedInvite));
        ClickInRow(owner, "FreeAgentA", "Invite");
        await Until(() => Assert.Contains(Alerts, a => a.StartsWith("There was a problem adding team member: 'FreeAgentA'.") && a.EndsWith("already on or invited to this team.")));
        ClickInRow(owner, "TakenAgent", "Invite");
        await Until(() => Assert.Contains("Unable to recruit TakenAgent to team. The person you are trying to add is already a member of a team for this event.", Alerts));
        Assert.False(Api.WithDb(db => db.TeamMembers.Any(m => m.TeamId == teamId && m.AccountId == taken)));

        var applicant = await RenderLfgAs("lfg.applicant@example.com", evt);
        ClickInRow(applicant, "Seekers", "Request to Join");
        await Until(() => Assert.Contains("Your application to join the team: 'Seekers' has been sent to the team owner.", Alerts));

        owner = await RenderLfgAs("lfg.owner@example.com", evt);
        ClickInRow(owner, "Seekers", "Close Team");
        await Until(() => Assert.Contains("Your team is no longer open for recruiting.", Alerts));
        await Until(() => Assert.False(Api.WithDb(db => db.OpenTeams.Any(o => o.Event.Id == evt))));
    }

    [Fact]
    public async Task TeamSearch_on_the_overlay_page_finds_teams_by_the_start_of_their_name()
    {
        await CreateAccountAsync("ts.owner@example.com");
        var evt = SeedEvent("Search Cup");
        foreach (var name in new[] { "Night Owls", "Owl Town", "Eagles" })
            await CreateTeamAsync("ts.owner@example.com", name, evt);
        await SignInAs(ApiFactory.AdminEmail, ApiFactory.AdminPassword);

        var page = Render<AdminOverlay>();
        Act(() => page.Find("div[b-q6f5c6o9b4] input").Input("night"));
        page.WaitForAssertion(() => Assert.Equal(new[] { "Night Owls" }, page.FindAll("li.option").Select(li => li.TextContent)), Long);
        Act(() => page.Find("li.option").Click());
        page.WaitForAssertion(() => Assert.Empty(page.FindAll("li.option")), Long);
        Assert.Equal("Night Owls", page.Find("div[b-q6f5c6o9b4] input").GetAttribute("value"));
    }

    [Fact]
    public async Task Membership_rules_owner_only_changes_captain_stays_and_invited_differs_from_joined()
    {
        var captainId = await CreateAccountAsync("mr.captain@example.com");
        var invitedId = await CreateAccountAsync("mr.invited@example.com");
        var outsiderId = await CreateAccountAsync("mr.outsider@example.com");
        var evt = SeedEvent("Rules Cup");
        var teamId = await CreateTeamAsync("mr.captain@example.com", "Rulers", evt);
        var otherId = await CreateTeamAsync("mr.outsider@example.com", "Outsiders", evt);
        var pastId = await CreateTeamAsync("mr.captain@example.com", "Past Rulers", SeedEvent("Past Rules Cup", daysAhead: -1));
        var captain = await ClientFor("mr.captain@example.com");
        var invited = await ClientFor("mr.invited@example.com");
        var outsider = await ClientFor("mr.outsider@example.com");
        var admin = await ClientFor(ApiFactory.AdminEmail, ApiFactory.AdminPassword);

        // Only the owner (or a manager) changes the team and its members.
        Assert.Equal(HttpStatusCode.Forbidden, (await outsider.PatchAsJsonAsync("Team", new Team { Id = teamId, Name = "Mine" })).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await outsider.PostAsJsonAsync($"Team/{teamId}/members", new TeamMember { AccountId = outsiderId })).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await outsider.DeleteAsync($"Team/{teamId}/members")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await outsider.DeleteAsync($"Team/{teamId}")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await outsider.PostAsJsonAsync("Team", new Team { Name = "Theirs", Event = new Event { Id = evt }, TeamOwner = new Account { Id = captainId } })).StatusCode);
        Assert.True((await admin.PatchAsJsonAsync("Team", new Team { Id = teamId, Name = "Rulers", Description = "Checked by an admin" })).IsSuccessStatusCode);

        // An invite is pending until the invited account accepts it; only that account may.
        Assert.True((await captain.PostAsJsonAsync($"Team/{teamId}/members", new TeamMember { AccountId = invitedId, TeamId = teamId })).IsSuccessStatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await captain.PostAsJsonAsync($"Team/{teamId}/members", new TeamMember { AccountId = invitedId })).StatusCode);
        Assert.Contains((await invited.GetFromJsonAsync<List<Team>>("Team/invited")), t => t.Id == teamId);
        Assert.Empty(await invited.GetFromJsonAsync<List<Team>>("Team/joined"));
        Assert.DoesNotContain(await invited.GetFromJsonAsync<List<TeamMember>>($"Team/{teamId}/members/active"), m => m.AccountId == invitedId);
        Assert.Contains(await invited.GetFromJsonAsync<List<TeamMember>>($"Team/{teamId}/members/all"), m => m.AccountId == invitedId);
        Assert.Equal(HttpStatusCode.Forbidden, (await captain.PostAsync($"Team/{teamId}/members/{invitedId}/acceptinvite", null)).StatusCode);
        Assert.True((await invited.PostAsync($"Team/{teamId}/members/{invitedId}/acceptinvite", null)).IsSuccessStatusCode);
        Assert.Equal(teamId, Assert.Single(await invited.GetFromJsonAsync<List<Team>>($"Team/joined/{invitedId}")).Id);
        Assert.Equal(teamId, (await captain.GetFromJsonAsync<Team>($"Team/joined/{invitedId}/event/{evt}")).Id);
        Assert.Equal(HttpStatusCode.NotFound, (await invited.DeleteAsync($"Team/{teamId}/members/{invitedId}/declineinvite")).StatusCode);

        // Someone who joined a team of the event can't accept a second team's invite; a pending one can be declined.
        Assert.Equal(HttpStatusCode.BadRequest, (await outsider.PostAsJsonAsync($"Team/{otherId}/members", new TeamMember { AccountId = invitedId })).StatusCode);
        Assert.True((await invited.DeleteAsync($"Team/{teamId}/members/{invitedId}")).IsSuccessStatusCode);
        Assert.True((await outsider.PostAsJsonAsync($"Team/{otherId}/members", new TeamMember { AccountId = invitedId })).IsSuccessStatusCode);
        Assert.True((await invited.DeleteAsync($"Team/{otherId}/members/{invitedId}/declineinvite")).IsSuccessStatusCode);
        Assert.Empty(await invited.GetFromJsonAsync<List<Team>>("Team/invited"));

        // The captain can't be removed or demoted; making another member captain moves the role.
        Assert.Equal(HttpStatusCode.BadRequest, (await captain.DeleteAsync($"Team/{teamId}/members/{captainId}")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await captain.PatchAsJsonAsync($"Team/{teamId}/members", new TeamMember { AccountId = captainId, TeamMemberType = TeamMemberTypeEnum.Substitute })).StatusCode);
        Assert.Null(await captain.GetFromJsonAsync<Team>($"Team/{Guid.NewGuid()}"));

        // Owned and upcoming: the team of a past event is owned but not upcoming.
        Assert.Equal(new[] { pastId, teamId }.OrderBy(x => x), (await captain.GetFromJsonAsync<List<Team>>("Team/owned")).Select(t => t.Id).OrderBy(x => x));
        Assert.Equal(teamId, Assert.Single(await captain.GetFromJsonAsync<List<Team>>("Team/owned/upcomingevent")).Id);
        Assert.Equal(HttpStatusCode.Forbidden, (await captain.GetAsync("Team/upcomingevents")).StatusCode);
        var upcoming = await admin.GetFromJsonAsync<List<Team>>("Team/upcomingevents");
        Assert.Contains(upcoming, t => t.Id == teamId);
        Assert.DoesNotContain(upcoming, t => t.Id == pastId);
    }
}
