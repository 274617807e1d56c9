/*
 * Drives the team, team profile, admin and looking-for-group pages with bUnit against the
 * in-process API. Events are seeded straight into its database, while accounts, teams and invites
 * are set up through HTTP calls made as the right user. Each test checks both what the rendered
 * page shows and what the database holds afterwards. It polls with EventuallyAsync or
 * WaitForAssertion because saves and reloads finish after the click that starts them. Emails and
 * team names differ from test to test, so lookups by name or email find exactly one row.
 */
using System.Net.Http.Json;
using AngleSharp.Dom;
using Bunit;
using Kick_Events.Pages.Admin_Pages;
using Kick_Events.Pages.Main_Pages;
using Kick_Events.Pages.Social_Pages;
using Kick_Events.Services;
using Kick_Events.Tests.Support;
using KickEventsDataTier.Enum;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Kick_Events.Tests;

/// <summary>
/// Teams and looking-for-group through the real pages and the in-process stand-in. Events are
/// inserted into the stand-in's database, and the pages that read the upcoming team events find
/// them in their cache.
/// </summary>
public class TeamJobTests : ClientTestBase
{
    public TeamJobTests(ApiFactory api) : base(api) { }

    /// <summary>
    /// Inserts an event whose type allows teams, bypassing the API. A negative daysAhead puts the
    /// start in the past and marks the event completed: -30 gives an event that finished thirty
    /// days ago.
    /// </summary>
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

    /// <summary>
    /// Drops the cached /Account/me reply before signing in, so pages read the account just signed
    /// in rather than the one cached for the previous user.
    /// </summary>
    private async Task SignInAs(string email, string password = "Passw0rd!")
    {
        await Services.GetRequiredService<CacheService>().RemoveCacheItemAsync("/Account/me");
        await SignInAsync(email, password);
    }

    /// <summary>
    /// Single throws when the name is missing or repeated, which is why every test uses team names
    /// of its own.
    /// </summary>
    private Guid TeamNamed(string name) => Api.WithDb(db => db.Teams.Single(t => t.Name == name).Id);

    private List<TeamMember> MembersOf(Guid teamId) => Api.WithDb(db => db.TeamMembers.Where(m => m.TeamId == teamId).ToList());

    /// <summary>
    /// Only the event id is sent. The new team's id is then looked up by name rather than read from
    /// the reply, and a failed post puts the reply body in the assertion message.
    /// </summary>
    private async Task<Guid> CreateTeamAsync(string ownerEmail, string name, Guid eventId)
    {
        var reply = await (await ClientAsAsync(ownerEmail)).PostAsJsonAsync("Team", new Team { Name = name, Event = new Event { Id = eventId } });
        Assert.True(reply.IsSuccessStatusCode, await reply.Content.ReadAsStringAsync());
        return TeamNamed(name);
    }

    /// <summary>
    /// The invitee accepts with a client signed in as themselves.
    /// </summary>
    private async Task AcceptAsync(string email, Guid teamId, Guid accountId) =>
        Assert.True((await (await ClientAsAsync(email)).PostAsync($"Team/{teamId}/members/{accountId}/acceptinvite", null)).IsSuccessStatusCode);

    [Fact]
    public async Task TeamManagement_creates_a_team_for_an_upcoming_event_and_edits_it()
    {
        var owner = await CreateAccountAsync("tm.create@example.com");
        var evt = SeedEvent("Spring Cup");
        await SignInAs("tm.create@example.com");

        var page = Render<TeamManagement>();
        // The event picker fills in only after upcoming team events have loaded, so the test waits
        // for the seeded event before typing.
        page.WaitForAssertion(() => Assert.Contains("Spring Cup", page.Find("select").TextContent));
        await ChangeAsync(page, () => page.Find("input[placeholder='Team Name']"), "Raiders");
        // Options carry the event id as their value, so the Guid string selects the seeded event.
        await ChangeAsync(page, () => page.Find("select"), evt.ToString());
        await ChangeAsync(page, () => page.Find("textarea"), "We raid.");
        await ClickAsync(page, "Add Team");

        page.WaitForAssertion(() => Assert.Contains("Raiders", page.Find("tbody").TextContent));
        var teamId = TeamNamed("Raiders");
        // Creating a team makes its owner the only member, already accepted and captain.
        var captain = Assert.Single(MembersOf(teamId));
        Assert.True(captain.AccountId == owner && captain.AcceptedInvite && captain.TeamMemberType == TeamMemberTypeEnum.Captain);

        await ClickAsync(page, "Edit");
        await ChangeAsync(page, () => page.Find("input[placeholder='Team Name']"), "Raiders II");
        await ClickAsync(page, "Edit Team");
        // The rename is saved after the click returns, so the database is polled until the new
        // name appears.
        await EventuallyAsync(() => Assert.Equal("Raiders II", Api.WithDb(db => db.Teams.Single(t => t.Id == teamId).Name)));
        page.WaitForAssertion(() => Assert.Contains("Raiders II", page.Find("tbody").TextContent));
        // The Add Team button coming back shows the form has left edit mode.
        page.WaitForAssertion(() => Button(page, "Add Team"));
    }

    [Fact]
    public async Task TeamManagement_invites_a_member_who_stays_pending_and_refuses_someone_already_on_a_team_for_the_event()
    {
        await CreateAccountAsync("tm.invite@example.com");
        var invitee = await CreateAccountAsync("tm.invitee@example.com", platformUsername: "Invitee");
        var taken = await CreateAccountAsync("tm.taken@example.com", platformUsername: "Taken");
        var evt = SeedEvent("Invite Cup");
        var teamId = await CreateTeamAsync("tm.invite@example.com", "Inviters", evt);
        // A team owned by the third account for the same event is what makes that account
        // impossible to add later.
        await CreateTeamAsync("tm.taken@example.com", "Others", evt);
        await SignInAs("tm.invite@example.com");

        var page = Render<TeamManagement>();
        await ClickAsync(page, "Edit");
        await PickAccountAsync(page, invitee, "Invitee");
        await ClickAsync(page, "Add");
        // A fresh invite shows in the members table marked No, meaning not yet accepted.
        page.WaitForAssertion(() => Assert.Contains(page.FindAll("tr"), r => r.TextContent.Contains("Invitee") && r.TextContent.Contains("No")));
        Assert.False(Assert.Single(MembersOf(teamId), m => m.AccountId == invitee).AcceptedInvite);
        // The fourth column counts accepted members only, so the pending invite leaves it at the
        // captain's 1.
        Assert.Equal("1", page.Find("tbody td:nth-child(4)").TextContent);

        await PickAccountAsync(page, taken, "Taken");
        await ClickAsync(page, "Add");
        await EventuallyAsync(() => Assert.Contains("Unable to add member to team. The person you are trying to add is already a member of a team for this event.", Alerts));
        Assert.DoesNotContain(MembersOf(teamId), m => m.AccountId == taken);

        // The invitee accepts (through /Register?teamid=): the team now counts two members.
        await AcceptAsync("tm.invitee@example.com", teamId, invitee);
        // After the acceptance, a fresh render reads the team again and the count rises to 2.
        var again = Render<TeamManagement>();
        again.WaitForAssertion(() => Assert.Equal("2", again.Find("tbody td:nth-child(4)").TextContent));
    }

    [Fact]
    public async Task TeamManagement_demotes_promotes_makes_captain_removes_and_disbands()
    {
        var owner = await CreateAccountAsync("tm.roles@example.com");
        var player = await CreateAccountAsync("tm.player@example.com", platformUsername: "Player");
        var sub = await CreateAccountAsync("tm.sub@example.com", platformUsername: "Sub");
        var evt = SeedEvent("Roles Cup");
        var teamId = await CreateTeamAsync("tm.roles@example.com", "Rolers", evt);
        var ownerClient = await ClientAsAsync("tm.roles@example.com");
        // Both members are invited and accept through the API, so the page opens with a captain
        // and two accepted members.
        foreach (var (id, email) in new[] { (player, "tm.player@example.com"), (sub, "tm.sub@example.com") })
        {
            await ownerClient.PostAsJsonAsync($"Team/{teamId}/members", new TeamMember { AccountId = id, TeamId = teamId });
            await AcceptAsync(email, teamId, id);
        }
        await SignInAs("tm.roles@example.com");
        // Every confirm prompt the page raises is answered yes.
        JSInterop.Setup<bool>("confirm", _ => true).SetResult(true);

        var page = Render<TeamManagement>();
        await ClickAsync(page, "Edit");
        await ClickAsync(page, "Demote", "Sub");
        await EventuallyAsync(() => Assert.Equal(TeamMemberTypeEnum.Substitute, MembersOf(teamId).Single(m => m.AccountId == sub).TeamMemberType));
        // Promote is clicked without naming a row; the check below shows it acted on Sub.
        await ClickAsync(page, "Promote");
        await EventuallyAsync(() => Assert.Equal(TeamMemberTypeEnum.Normal, MembersOf(teamId).Single(m => m.AccountId == sub).TeamMemberType));

        await ClickAsync(page, "Remove", "Sub");
        await EventuallyAsync(() => Assert.DoesNotContain(MembersOf(teamId), m => m.AccountId == sub));
        page.WaitForAssertion(() => Assert.DoesNotContain("Sub", page.FindAll("tr").Select(r => r.TextContent.Trim())));

        // With Sub gone, Make Captain is clicked without naming a row, and the owner check shows
        // it went to Player, the only other member.
        await ClickAsync(page, "Make Captain");
        await EventuallyAsync(() => Assert.Equal(player, Api.WithDb(db => db.Teams.Include(t => t.TeamOwner).Single(t => t.Id == teamId).TeamOwner.Id)));
        var members = MembersOf(teamId);
        Assert.Equal(TeamMemberTypeEnum.Captain, members.Single(m => m.AccountId == player).TeamMemberType);
        Assert.Equal(TeamMemberTypeEnum.Normal, members.Single(m => m.AccountId == owner).TeamMemberType);
        // The former owner, now a normal member, sees no buttons in the table.
        page.WaitForAssertion(() => Assert.Empty(page.FindAll("tbody button")));

        // The new captain disbands the team from the page.
        await SignInAs("tm.player@example.com");
        var captainPage = Render<TeamManagement>();
        await ClickAsync(captainPage, "Delete");
        // Deleting the team removes its member rows too, as the next check shows.
        await EventuallyAsync(() => Assert.False(Api.WithDb(db => db.Teams.Any(t => t.Id == teamId))));
        Assert.Empty(MembersOf(teamId));
        captainPage.WaitForAssertion(() => Assert.DoesNotContain("Rolers", captainPage.Markup));
    }

    [Fact]
    public async Task TeamManagement_keeps_the_captain_and_a_members_role_when_the_change_is_refused()
    {
        var owner = await CreateAccountAsync("tm.refused@example.com");
        var gone = await CreateAccountAsync("tm.gone@example.com", platformUsername: "Gone");
        var teamId = await CreateTeamAsync("tm.refused@example.com", "Refusers", SeedEvent("Refused Cup"));
        // WithDb needs a result, so the add and the save are joined into one boolean. Add returns
        // an entry and never null, so SaveChanges always runs, and the member is stored as
        // accepted with the default role.
        Api.WithDb(db => db.TeamMembers.Add(new TeamMember { Id = Guid.NewGuid(), TeamId = teamId, AccountId = gone, AcceptedInvite = true }) != null && db.SaveChanges() > 0);
        await SignInAs("tm.refused@example.com");

        // Make Captain while the name field is empty is refused; the next save keeps the captain.
        var page = Render<TeamManagement>();
        await ClickAsync(page, "Edit");
        await ChangeAsync(page, () => page.Find("input[placeholder='Team Name']"), "");
        await ClickAsync(page, "Make Captain", "Gone");
        await EventuallyAsync(() => Assert.Contains(Alerts, a => a.StartsWith("There was a problem making team member: 'Gone' the captain.")));
        await ChangeAsync(page, () => page.Find("input[placeholder='Team Name']"), "Refusers II");
        await ClickAsync(page, "Edit Team");
        page.WaitForAssertion(() => Button(page, "Add Team"));
        // After the refused change and a later save, the database still names the original owner.
        Assert.Equal(owner, Api.WithDb(db => db.Teams.Include(t => t.TeamOwner).Single(t => t.Id == teamId).TeamOwner.Id));

        // The member has left when the demotion is sent: the row keeps its role.
        await ClickAsync(page, "Edit");
        page.WaitForAssertion(() => Button(page, "Demote", "Gone"));
        // Deleting the member row behind the page's back makes the next demotion fail at the API.
        Api.WithDb(db => db.TeamMembers.Where(m => m.AccountId == gone).ExecuteDelete());
        await ClickAsync(page, "Demote", "Gone");
        await EventuallyAsync(() => Assert.Contains(Alerts, a => a.StartsWith("There was a problem demoting team member: 'Gone'.")));
        // Cell 1 is the role column. It still reads Normal, so the page kept the row's role after
        // the refusal.
        page.WaitForAssertion(() => Assert.Equal("Normal", page.FindAll("tr").Single(r => r.TextContent.Contains("Gone")).QuerySelectorAll("td")[1].TextContent));
    }

    [Fact]
    public async Task TeamProfile_shows_the_captain_members_and_ringers_but_not_pending_invites()
    {
        await CreateAccountAsync("tp.captain@example.com", platformUsername: "CaptainCool");
        var mate = await CreateAccountAsync("tp.mate@example.com", platformUsername: "MateOne");
        var ringer = await CreateAccountAsync("tp.ringer@example.com", platformUsername: "RingerOne");
        var pending = await CreateAccountAsync("tp.pending@example.com", platformUsername: "PendingOne");
        var teamId = await CreateTeamAsync("tp.captain@example.com", "Profilers", SeedEvent("Profile Cup"));
        var captain = await ClientAsAsync("tp.captain@example.com");
        // Three invites go out, and the third stays pending because only the first two accept
        // below.
        foreach (var (id, type) in new[] { (mate, TeamMemberTypeEnum.Normal), (ringer, TeamMemberTypeEnum.Substitute), (pending, TeamMemberTypeEnum.Normal) })
            await captain.PostAsJsonAsync($"Team/{teamId}/members", new TeamMember { AccountId = id, TeamId = teamId, TeamMemberType = type });
        await AcceptAsync("tp.mate@example.com", teamId, mate);
        await AcceptAsync("tp.ringer@example.com", teamId, ringer);

        // Navigating before rendering lets the page read teamid from the query string when it
        // first loads.
        Services.GetRequiredService<NavigationManager>().NavigateTo($"/TeamProfile?teamid={teamId}");
        var page = Render<TeamProfile>();
        page.WaitForAssertion(() => Assert.Contains("Profilers", page.Find("h2").TextContent));
        // The first input shows the captain's username.
        Assert.Equal("CaptainCool", page.Find("input").GetAttribute("value"));
        page.WaitForAssertion(() => Assert.Contains("MateOne", page.Find("#collapseOne").TextContent));
        Assert.Contains("CaptainCool", page.Find("#collapseOne").TextContent);
        // Accepted substitutes appear only in the second panel, while normal members appear in the
        // first alongside the captain.
        Assert.Contains("RingerOne", page.Find("#collapseTwo").TextContent);
        Assert.DoesNotContain("RingerOne", page.Find("#collapseOne").TextContent);
        Assert.DoesNotContain("PendingOne", page.Markup);

        // Another team's link on the same page shows that team.
        var other = await CreateTeamAsync("tp.pending@example.com", "Seconds", SeedEvent("Second Cup"));
        // Navigating while the page is rendered makes it load the new team without a fresh render.
        Services.GetRequiredService<NavigationManager>().NavigateTo($"/TeamProfile?teamid={other}");
        page.WaitForAssertion(() => Assert.Contains("Seconds", page.Find("h2").TextContent));
        Assert.Equal("PendingOne", page.Find("input").GetAttribute("value"));
    }

    [Fact]
    public async Task TeamManagement_shows_a_team_confirmed_only_once_every_member_confirmed_each_time_the_list_reloads()
    {
        await CreateAccountAsync("tc.owner@example.com");
        var mate = await CreateAccountAsync("tc.mate@example.com");
        // With two players per team, the owner and the mate make a full roster.
        var evt = SeedEvent("Confirm Cup", minPlayers: 2);
        var teamId = await CreateTeamAsync("tc.owner@example.com", "Confirmers", evt);
        Api.WithDb(db => db.TeamMembers.Add(new TeamMember { Id = Guid.NewGuid(), TeamId = teamId, AccountId = mate, AcceptedInvite = true }) != null && db.SaveChanges() > 0);
        // The mate registers with their own client. The owner's registration already exists, since
        // RegistrationOf below finds exactly one.
        Assert.True((await (await ClientAsAsync("tc.mate@example.com")).PostAsJsonAsync("EventRegistration", new EventRegistration { Event = new Event { Id = evt }, Account = new Account { Id = mate } })).IsSuccessStatusCode);
        await SignInAs(ApiFactory.AdminEmail, ApiFactory.AdminPassword);
        var admin = Services.GetRequiredService<HttpClient>();
        // Finds the single registration id for the given email at this event.
        Guid RegistrationOf(string email) => Api.WithDb(db => db.EventRegistrations.Single(r => r.Event.Id == evt && r.Account.Email == email).Id);
        Assert.True((await admin.PostAsync($"EventRegistration/{RegistrationOf("tc.owner@example.com")}/confirm", null)).IsSuccessStatusCode);

        // A team of the admin's own, so the list of only the admin's teams shows when it has loaded.
        Api.WithDb(db => db.Teams.Add(new Team { Id = Guid.NewGuid(), Name = "Admins", Event = db.Events.Find(evt), TeamOwner = db.Accounts.Single(a => a.Email == ApiFactory.AdminEmail) }) != null && db.SaveChanges() > 0);

        var page = Render<TeamManagement>();
        // The fifth cell marks the team as confirmed; it stays empty while any member's
        // registration is unconfirmed.
        string ConfirmedCell() => page.FindAll("tbody tr").Single(r => r.TextContent.Contains("Confirmers")).QuerySelectorAll("td")[4].TextContent;
        // The second checkbox switches the list between the admin's own teams and all teams.
        Task OnlyMine(bool mine) => ChangeAsync(page, () => page.FindAll("input[type=checkbox]")[1], mine);
        // The list is loaded again with only the admin's own teams, then with all of them.
        void OnlyMineShown() => page.WaitForAssertion(() => Assert.Equal(new[] { "Admins" }, page.FindAll("tbody > tr > td:first-child").Select(td => td.TextContent)));
        async Task ReloadAsync()
        {
            await OnlyMine(true);
            OnlyMineShown();
            await OnlyMine(false);
        }
        // The page opens with only the admin's own teams listed, so turning the filter off shows
        // every team.
        OnlyMineShown();
        await OnlyMine(false);
        // Only the owner is confirmed so far, and one confirmation out of two leaves the cell
        // empty.
        page.WaitForAssertion(() => Assert.Equal("", ConfirmedCell()));
        // Each reload counts the registrations afresh: the owner's confirmation is not counted twice.
        await ReloadAsync();
        page.WaitForAssertion(() => Assert.Equal("", ConfirmedCell()));

        Assert.True((await admin.PostAsync($"EventRegistration/{RegistrationOf("tc.mate@example.com")}/confirm", null)).IsSuccessStatusCode);
        await ReloadAsync();
        // Both registrations are now confirmed, so the cell is filled.
        page.WaitForAssertion(() => Assert.NotEqual("", ConfirmedCell()));
        Assert.True((await admin.PostAsync($"EventRegistration/{RegistrationOf("tc.mate@example.com")}/unconfirm", null)).IsSuccessStatusCode);
        await ReloadAsync();
        // Unconfirming the mate empties the cell again on the next reload.
        page.WaitForAssertion(() => Assert.Equal("", ConfirmedCell()));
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
        page.WaitForAssertion(() => Assert.Contains("Admin Cup", page.Find("select").TextContent));
        // Teams for completed events are hidden until the checkbox is ticked.
        Assert.DoesNotContain("Veterans", page.Find("tbody").TextContent);
        await ChangeAsync(page, () => page.Find("input[type=checkbox]"), true);
        page.WaitForAssertion(() => Assert.Contains("Veterans", page.Find("tbody").TextContent));

        await ChangeAsync(page, () => page.Find("input[placeholder='Team Name']"), "Picked");
        await ChangeAsync(page, () => page.Find("textarea"), "Chosen by the admin.");
        // Uploads three bytes as logo.png, and the saved URL below must end in .png under
        // /uploads/images.
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(new byte[] { 1, 2, 3 }, "logo.png"));
        await PickAccountAsync(page, owner, "OwnerOne");
        await ChangeAsync(page, () => page.Find("select"), upcoming.ToString());
        await SubmitAsync(page);
        page.WaitForAssertion(() => Assert.Contains(page.FindAll("tbody tr"), r => r.TextContent.Contains("Picked") && r.TextContent.Contains("OwnerOne") && r.TextContent.Contains("Admin Cup")));
        var saved = Api.WithDb(db => db.Teams.Include(t => t.TeamOwner).Single(t => t.Name == "Picked"));
        // The owner picked on the form, not the signed-in admin, becomes the team's owner.
        Assert.Equal(owner, saved.TeamOwner.Id);
        Assert.Matches("/uploads/images/.*\\.png$", saved.TeamLogoURL);

        // A second team's logo is a file of its own.
        await ChangeAsync(page, () => page.Find("input[placeholder='Team Name']"), "Second");
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(new byte[] { 4, 5 }, "second.png"));
        await ChangeAsync(page, () => page.Find("select"), upcoming.ToString());
        await SubmitAsync(page);
        page.WaitForAssertion(() => Assert.Contains("Second", page.Find("tbody").TextContent));
        // Each upload is written to a file of its own, so the two teams' URLs differ.
        Assert.NotEqual(saved.TeamLogoURL, Api.WithDb(db => db.Teams.Single(t => t.Name == "Second").TeamLogoURL));

        // A logo too large to read is dropped, and the team still saves without an error.
        await ClickAsync(page, "Edit", "Picked");
        await ChangeAsync(page, () => page.Find("input[placeholder='Team Name']"), "Picked Twice");
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(new byte[600000], "big.png"));
        // The 600000-byte file raises the read alert, yet the submit below must still save the
        // rename.
        await EventuallyAsync(() => Assert.Contains(Alerts, a => a.StartsWith("There was a problem reading the file: 'big.png'")));
        await SubmitAsync(page);
        Assert.DoesNotContain(Alerts, a => a.StartsWith("There was a problem saving the team"));
        page.WaitForAssertion(() => Assert.Contains("Picked Twice", page.Find("tbody").TextContent));
        await EventuallyAsync(() => Assert.Equal("Picked Twice", Api.WithDb(db => db.Teams.Single(t => t.Id == saved.Id).Name)));

        // The confirm stub set up above answers yes, so the delete goes ahead.
        await ClickAsync(page, "Delete", "Picked Twice");
        page.WaitForAssertion(() => Assert.DoesNotContain("Picked Twice", page.Find("tbody").TextContent));
        Assert.False(Api.WithDb(db => db.Teams.Any(t => t.Id == saved.Id)));
    }

    /// <summary>
    /// Signs in, points navigation at the event's LFG page, renders it and waits until the loading
    /// placeholders are gone, so callers can click at once.
    /// </summary>
    private async Task<IRenderedComponent<LFG>> RenderLfgAs(string email, Guid eventId)
    {
        await SignInAs(email);
        Services.GetRequiredService<NavigationManager>().NavigateTo($"/LFG?eventId={eventId}");
        var page = Render<LFG>();
        page.WaitForAssertion(() => Assert.DoesNotContain("placeholder-glow", page.Markup));
        return page;
    }

    [Fact]
    public async Task LFG_a_player_becomes_a_free_agent_is_listed_and_leaves()
    {
        await CreateAccountAsync("lfg.solo@example.com", platformUsername: "SoloAgent");
        var evt = SeedEvent("Solo Cup");

        var page = await RenderLfgAs("lfg.solo@example.com", evt);
        await ClickAsync(page, "Become a Free Agent");
        // The alert is polled because the request finishes after the click returns.
        await EventuallyAsync(() => Assert.Contains("You are now a free agent for this event.", Alerts));
        await ClickAsync(page, "Leave", "SoloAgent");
        await EventuallyAsync(() => Assert.Contains("You are no longer a free agent for this event.", Alerts));
        page.WaitForAssertion(() => Assert.DoesNotContain("SoloAgent", page.Find("tbody").TextContent));
        // Leaving removes the free-agent row for this event from the database.
        await EventuallyAsync(() => Assert.False(Api.WithDb(db => db.FreeAgents.Any(f => f.Event.Id == evt))));
    }

    [Fact]
    public async Task LFG_an_owner_opens_the_team_invites_a_free_agent_a_player_applies_and_the_owner_closes_it()
    {
        await CreateAccountAsync("lfg.owner@example.com", platformUsername: "BossOwner");
        var agent = await CreateAccountAsync("lfg.agent@example.com", platformUsername: "FreeAgentA");
        await CreateAccountAsync("lfg.applicant@example.com", platformUsername: "Applicant");
        var evt = SeedEvent("Group Cup");
        var teamId = await CreateTeamAsync("lfg.owner@example.com", "Seekers", evt);
        // The agent lists themselves as a free agent through the API before the owner's page
        // loads, so the page shows them.
        await (await ClientAsAsync("lfg.agent@example.com")).PostAsJsonAsync("LFG/FreeAgent", new LFGFreeAgent { Event = new Event { Id = evt } });

        var owner = await RenderLfgAs("lfg.owner@example.com", evt);
        await ClickAsync(owner, "Become an Open Team");
        await EventuallyAsync(() => Assert.Contains("Your team is now open for recruiting.", Alerts));
        owner.WaitForAssertion(() => Assert.Contains(owner.FindAll("tr"), r => r.TextContent.Contains("Seekers") && r.TextContent.Contains("BossOwner")));

        await ClickAsync(owner, "Invite", "FreeAgentA");
        await EventuallyAsync(() => Assert.Contains("FreeAgentA was sent an invite to join your team.", Alerts));
        // The LFG invite creates a team member who has not yet accepted.
        Assert.False(Api.WithDb(db => db.TeamMembers.Single(m => m.TeamId == teamId && m.AccountId == agent).AcceptedInvite));
        // A second invite to the same agent is refused, since they are already invited.
        await ClickAsync(owner, "Invite", "FreeAgentA");
        await EventuallyAsync(() => Assert.Contains(Alerts, a => a.StartsWith("There was a problem adding team member: 'FreeAgentA'.") && a.EndsWith("already on or invited to this team.")));

        var applicant = await RenderLfgAs("lfg.applicant@example.com", evt);
        await ClickAsync(applicant, "Request to Join", "Seekers");
        await EventuallyAsync(() => Assert.Contains("Your application to join the team: 'Seekers' has been sent to the team owner.", Alerts));

        // RenderLfgAs signed in the applicant, so the owner signs in again on a fresh page before
        // closing the team.
        owner = await RenderLfgAs("lfg.owner@example.com", evt);
        await ClickAsync(owner, "Close Team", "Seekers");
        await EventuallyAsync(() => Assert.Contains("Your team is no longer open for recruiting.", Alerts));
        // Closing removes the team's open-team entry for this event.
        await EventuallyAsync(() => Assert.False(Api.WithDb(db => db.OpenTeams.Any(o => o.Event.Id == evt))));
    }

    [Fact]
    public async Task LFG_an_owner_whose_session_ended_is_told_the_invite_could_not_be_sent()
    {
        await CreateAccountAsync("lfg.late.owner@example.com");
        await CreateAccountAsync("lfg.late.agent@example.com", platformUsername: "LateAgent");
        var evt = SeedEvent("Late Cup");
        await CreateTeamAsync("lfg.late.owner@example.com", "Latecomers", evt);
        await (await ClientAsAsync("lfg.late.agent@example.com")).PostAsJsonAsync("LFG/FreeAgent", new LFGFreeAgent { Event = new Event { Id = evt } });

        var owner = await RenderLfgAs("lfg.late.owner@example.com", evt);
        // Clearing the token ends the session while the page stays rendered, so the invite goes
        // out signed out and the page reports the failure.
        await Services.GetRequiredService<CustomAuthenticationStateProvider>().SetTokenAsync(null, default);
        await ClickAsync(owner, "Invite", "LateAgent");
        await EventuallyAsync(() => Assert.Contains(Alerts, a => a.StartsWith("Unable to recruit LateAgent to team.")));
    }

    [Fact]
    public async Task TeamSearch_on_the_overlay_page_finds_teams_by_the_start_of_their_name()
    {
        await CreateAccountAsync("ts.owner@example.com");
        var evt = SeedEvent("Search Cup");
        // Two names contain Owls, but only one starts with it.
        foreach (var name in new[] { "Night Owls", "Owls Nest", "Eagles" })
            await CreateTeamAsync("ts.owner@example.com", name, evt);
        await SignInAs(ApiFactory.AdminEmail, ApiFactory.AdminPassword);

        var page = Render<AdminOverlay>();
        await InputAsync(page, () => page.Find("div[b-q6f5c6o9b4] input"), "owls");
        // Lowercase owls matches only Owls Nest, so the search ignores case and matches the start
        // of the name, not later words.
        page.WaitForAssertion(() => Assert.Equal(new[] { "Owls Nest" }, page.FindAll("li.option").Select(li => li.TextContent)));
        // Picking a suggestion puts its name in the box and closes the list.
        await ClickAsync(page, () => page.Find("li.option"));
        page.WaitForAssertion(() => Assert.Empty(page.FindAll("li.option")));
        Assert.Equal("Owls Nest", page.Find("div[b-q6f5c6o9b4] input").GetAttribute("value"));
        // Edited to another start without clearing the box, it asks the stand-in again.
        await InputAsync(page, () => page.Find("div[b-q6f5c6o9b4] input"), "nigh");
        page.WaitForAssertion(() => Assert.Equal(new[] { "Night Owls" }, page.FindAll("li.option").Select(li => li.TextContent)));
        // A third start again returns only its own match.
        await InputAsync(page, () => page.Find("div[b-q6f5c6o9b4] input"), "eagl");
        page.WaitForAssertion(() => Assert.Equal(new[] { "Eagles" }, page.FindAll("li.option").Select(li => li.TextContent)));
    }
}
