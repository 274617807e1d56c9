/*
 * Exercises the results and live-event pages end to end by rendering the real Blazor components
 * under bUnit against an in-process API whose database the helpers seed directly. Each test first
 * seeds events, teams, assignments, live configs or ranked results through Api.WithDb. It then
 * renders a page, often after navigating so the page reads its query string, and drives it with
 * the base class's click, change and input helpers. Outcomes are checked both in the markup and by
 * reading rows back from the database. Hub pushes are not exercised here: QuietHubAsync stops the
 * shared hub once a page has connected it.
 */
using AngleSharp.Dom;
using Bunit;
using Bunit.TestDoubles;
using Kick_Events.Pages.Admin_Pages;
using Kick_Events.Pages.Forms;
using Kick_Events.Pages.Scoreboards;
using Kick_Events.Tests.Support;
using KickEventsApi.Data;
using KickEventsDataTier.Enum;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Kick_Events.Tests;

/// <summary>
/// Results and live events: bracket assignments, live admin, score submission and approval,
/// scoreboards, overlays and the Discord stand-in, through the real pages and the in-process stand-in.
/// </summary>
public class ResultsJobTests : ClientTestBase
{
    /// <summary>
    /// Scoring script stored on every test event type; it is the source of every expected
    /// CalculatedScore below. For example, Kills 3 and Wins 1 give 3*2 + 1*10 = 16, and Kills 2
    /// with Wins 0 give 4.
    /// </summary>
    private const string Script = "return results[\"Kills\"] * 2 + results[\"Wins\"] * 10;";

    /// <summary>
    /// The ApiFactory is handed to ClientTestBase, which exposes it as Api and supplies the
    /// sign-in, rendering, alert and eventual-assertion helpers used throughout.
    /// </summary>
    public ResultsJobTests(ApiFactory api) : base(api) { }

    // ---- events, teams and registrations, inserted straight into the stand-in ----

    private Guid NewEvent(EventStyleEnum style, int teams = 4, int rankedMatches = 2, bool allowTeams = true, DateTime? start = null) => Api.WithDb(db =>
    {
        // The event type holds the team count, ranked match count and scoring script that the
        // pages read. Its Game is created alongside so the event graph saves in one SaveChanges.
        var type = new EventType
        {
            Id = Guid.NewGuid(), Name = style + " type", EventStyle = style, AllowTeams = allowTeams, NumberOfTeams = teams,
            MinNumberOfPlayersPerTeam = 1, RankedMatches = rankedMatches, ScoringScript = Script,
            Game = new Game { Id = Guid.NewGuid(), Name = "Game" }
        };
        // A four-character Guid slice keeps names distinct when one test creates two events of the
        // same style. An event left without a start time opens one hour from now.
        var ev = new Event { Id = Guid.NewGuid(), Name = style + " cup " + Guid.NewGuid().ToString()[..4], StartDateTime = start ?? DateTime.Now.AddHours(1), EventType = type };
        db.Events.Add(ev);
        // Only ranked types get result fields. The names Kills and Wins must match the keys the
        // script reads, and DisplayOrder 1 and 2 make Kills the first number input and Wins the
        // second on the submission and edit forms.
        if (style == EventStyleEnum.Ranked)
            foreach (var (name, order) in new[] { ("Kills", 1), ("Wins", 2) })
                db.RankedFields.Add(new RankedEventTypeResultFields { Id = Guid.NewGuid(), EventType = type, FieldName = name, DisplayOrder = order });
        // The added type, game and ranked fields are saved together with the event.
        db.SaveChanges();
        return ev.Id;
    });

    /// <summary>A team as POST /Team makes it: the owner is its accepted captain.</summary>
    private async Task<Guid> NewTeamAsync(Guid eventId, string name, Guid? ownerId = null)
    {
        // When no owner is given, a fresh account with a unique email is registered through the
        // API first, so every team has a real owner account.
        var owner = ownerId ?? await CreateAccountAsync($"{name.ToLower()}.{Guid.NewGuid():N}@example.com");
        return Api.WithDb(db =>
        {
            // The owner is added both as TeamOwner and as an accepted Captain member, so
            // membership checks on the submission and overlay pages find them.
            var team = new Team
            {
                Id = Guid.NewGuid(), Name = name, CreatedDateTime = DateTime.Now, Event = db.Events.Find(eventId), TeamOwner = db.Accounts.Find(owner),
                Members = { new TeamMember { Id = Guid.NewGuid(), AccountId = owner, TeamMemberType = TeamMemberTypeEnum.Captain, AcceptedInvite = true } }
            };
            db.Teams.Add(team);
            db.SaveChanges();
            return team.Id;
        });
    }

    /// <summary>
    /// Team A always takes position 0 and team B position 1 in the given round and match. The
    /// saved-row count returned to WithDb is discarded by callers.
    /// </summary>
    private void Assign(Guid eventId, int round, int match, Guid teamA, Guid teamB) => Api.WithDb(db =>
    {
        foreach (var (team, position) in new[] { (teamA, 0), (teamB, 1) })
            db.TeamAssignments.Add(new TeamAssignment { Id = Guid.NewGuid(), Event = db.Events.Find(eventId), Team = db.Teams.Find(team), Round = round, Match = match, Position = position });
        return db.SaveChanges();
    });

    /// <summary>
    /// CurrentRound and ScoringRound are set to the same round. Submission pages refuse scores
    /// until a config like this exists, and a ranked page shows this round as its match number.
    /// </summary>
    private void OpenScoring(Guid eventId, int round, LiveEventState state = LiveEventState.InProgress) => Api.WithDb(db =>
    {
        db.LiveEventConfigs.Add(new LiveEventConfig { Id = Guid.NewGuid(), EventId = eventId, CurrentEventState = state, CurrentRound = round, ScoringRound = round });
        return db.SaveChanges();
    });

    /// <summary>
    /// The score is written as given and is not run through the script. The JSON and
    /// CalculatedScore therefore need not agree; the scoreboard tests use "{}" with arbitrary
    /// scores.
    /// </summary>
    private Guid RankedResult(Guid eventId, Guid competitor, int match, string json, decimal score, bool approved) => Api.WithDb(db =>
    {
        var result = new RankedEventResult
        {
            Id = Guid.NewGuid(), Event = db.Events.Find(eventId), Competitor = db.Accounts.Find(competitor), Match = match,
            SubmittedResultsJson = json, CalculatedScore = score, IsApproved = approved, ProofUrl = "https://clips.example/1", DateSubmitted = DateTime.Now
        };
        db.RankedEventResults.Add(result);
        db.SaveChanges();
        return result.Id;
    });

    private Task SignInAdminAsync() => SignInAsync(ApiFactory.AdminEmail, ApiFactory.AdminPassword);

    /// <summary>
    /// Navigating first lets the page read its eventId or accountId query parameters from the
    /// NavigationManager during its first render.
    /// </summary>
    private IRenderedComponent<T> RenderAt<T>(string uri) where T : IComponent
    {
        Services.GetRequiredService<NavigationManager>().NavigateTo(uri);
        return Render<T>();
    }

    /// <summary>
    /// Picks the last table row whose text contains the given string. Last throws when no row
    /// matches, so a missing competitor fails the test at this call.
    /// </summary>
    private static IElement Row<T>(IRenderedComponent<T> page, string text) where T : IComponent =>
        page.FindAll("tr").Last(r => r.TextContent.Contains(text));

    /// <summary>
    /// Counts buttons whose trimmed text equals the label exactly, so buttons whose labels only
    /// contain the word are not counted.
    /// </summary>
    private static int Count<T>(IRenderedComponent<T> page, string button) where T : IComponent =>
        page.FindAll("button").Count(b => b.TextContent.Trim() == button);

    /// <summary>
    /// Stops the hub once the page has connected it. The pages' hub handlers re-render from the hub's
    /// thread, which the browser allows but bUnit's renderer refuses (and an async void handler then
    /// ends the test host), so pushes are checked in the browser instead.
    /// </summary>
    private async Task QuietHubAsync() => await (await ConnectedHubAsync()).StopAsync();

    /// <summary>How many handlers the shared hub holds for a message; the hub has no public count of them.</summary>
    private static int HubHandlers(HubConnection hub, string message)
    {
        // Reads HubConnection's non-public _handlers dictionary by reflection. The non-generic
        // IDictionary indexer yields null for a message that was never registered.
        var list = ((System.Collections.IDictionary)typeof(HubConnection).GetField("_handlers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(hub))[message];
        // A missing entry means zero handlers. Otherwise the entry's non-public GetHandlers method
        // returns an array whose length is the handler count.
        return list == null ? 0 : ((Array)list.GetType().GetMethod("GetHandlers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(list, null)).Length;
    }

    /// <summary>
    /// The count is over every alert raised so far in the test, so a message shown a second time
    /// must be awaited with times: 2.
    /// </summary>
    private Task AlertAsync(string text, int times = 1) => EventuallyAsync(() => Assert.Equal(times, Alerts.Count(a => a.Contains(text))));

    [Fact]
    public async Task Bracket_editor_seeds_round_one_saves_scores_and_teams_deletes_all_and_reaches_the_Discord_stand_in()
    {
        await SignInAdminAsync();
        var eventId = NewEvent(EventStyleEnum.Brackets);
        var teams = new List<Guid>();
        foreach (var name in new[] { "Alpha", "Bravo", "Charlie", "Delta" })
            teams.Add(await NewTeamAsync(eventId, name));
        var page = RenderAt<LeagueTeamAssignment>($"/LeagueTeamAssignment?eventId={eventId}");
        await QuietHubAsync();
        // The four-team bracket renders a second round. Seeing "Round 2" shows the page has loaded
        // the event before any button is pressed.
        page.WaitForAssertion(() => Assert.Contains("Round 2", page.Markup));

        // Assign seeds round one from the event's teams. The check below shows the seeding follows
        // creation order: Alpha v Bravo in match 1, Charlie v Delta in match 2.
        await ClickAsync(page, "Assign");
        await AlertAsync("Team assignments updated.");
        page.Render(); // in the browser the LeaderboardResultsUpdated push reloads the page's lists
        var stored = Api.WithDb(db => db.TeamAssignments.Where(a => a.Event.Id == eventId).Select(a => new { a.Round, a.Match, a.Position, a.Team.Name }).ToList());
        Assert.Equal(new[] { "Alpha", "Bravo", "Charlie", "Delta" }, stored.OrderBy(a => a.Match).ThenBy(a => a.Position).Select(a => a.Name));

        // Round 1 match 1 is won by Alpha 3-1, and Alpha is placed in the final.
        page.WaitForAssertion(() => Assert.Equal(teams[0].ToString(), page.FindAll("select")[0].GetAttribute("value")));
        // The first two number inputs are match 1's scores, Alpha 3 and Bravo 1. Selects 0 to 3
        // hold the round-one slots, so select 4 is the first round-two slot, set here to Alpha.
        await ChangeAsync(page, () => page.FindAll("input[type=number]")[0], "3");
        await ChangeAsync(page, () => page.FindAll("input[type=number]")[1], "1");
        await ChangeAsync(page, () => page.FindAll("select")[4], teams[0].ToString());
        await ClickAsync(page, "Save All");
        // The "Assign" alert is still counted, so this save is the second matching alert.
        await AlertAsync("Team assignments updated.", 2);
        var result = Api.WithDb(db => db.LeaderboardResults.Include(r => r.TeamA).Include(r => r.TeamB).Single(r => r.Event.Id == eventId));
        Assert.Equal((1, 1, "Alpha", 3, "Bravo", 1), (result.Round, result.Match, result.TeamA.Name, result.TeamAScore, result.TeamB.Name, result.TeamBScore));
        // Saving writes both the score as a LeaderboardResult and Alpha's round-two slot as a
        // TeamAssignment.
        Assert.True(Api.WithDb(db => db.TeamAssignments.Any(a => a.Event.Id == eventId && a.Round == 2 && a.Team.Id == teams[0])));

        // Clearing competitors goes through the Discord path. The page shows the bot's reply and
        // raises a completion alert.
        await ClickAsync(page, "Clear Competitors");
        page.WaitForAssertion(() => Assert.Contains("Stand-in Discord bot", page.Markup));
        await AlertAsync("Discord clear complete");

        // The page reloads once the server has deleted the assignments, so the reload shows none.
        await ClickAsync(page, "Delete");
        // Delete ends in a forced-load navigation, which BunitNavigationManager records in its
        // history instead of reloading. The database is checked once that entry appears.
        await EventuallyAsync(() => Assert.Contains(Services.GetRequiredService<BunitNavigationManager>().History, h => h.Options.ForceLoad));
        Assert.False(Api.WithDb(db => db.TeamAssignments.Any(a => a.Event.Id == eventId)));
    }

    [Fact]
    public async Task Live_admin_starts_rounds_opens_scoring_and_approves_a_bracket_submission_into_a_result()
    {
        // Six teams need three rounds, since 2^3 = 8 is the first power of two covering six.
        await SignInAdminAsync();
        // Started earlier today: still upcoming, so still run from /Admin/Live. Six teams take three rounds.
        var eventId = NewEvent(EventStyleEnum.Brackets, teams: 6, start: DateTime.Today);
        // A second bracket event with zero teams, used at the end to show the round count falling
        // to 0.
        var noTeams = NewEvent(EventStyleEnum.Brackets, teams: 0, start: DateTime.Today);
        var alpha = await NewTeamAsync(eventId, "Alpha");
        var bravo = await NewTeamAsync(eventId, "Bravo");
        Assign(eventId, 1, 1, alpha, bravo);
        Api.WithDb(db =>
        {
            // Two conflicting submissions for the same match, 2-0 and 0-2, give the page two
            // Approve buttons.
            foreach (var (a, b) in new[] { (2, 0), (0, 2) })
                db.LeaderboardSubmissions.Add(new LeaderboardResultsSubmission
                {
                    Id = Guid.NewGuid(), Event = db.Events.Find(eventId), Round = 1, Match = 1, TeamA = db.Teams.Find(alpha), TeamAScore = a,
                    TeamB = db.Teams.Find(bravo), TeamBScore = b, ProofURL = "https://clips.example/" + a, SubmittedDateTime = DateTime.Now
                });
            return db.SaveChanges();
        });
        var page = Render<LiveAdmin>();
        await QuietHubAsync();
        page.WaitForAssertion(() => Assert.Contains(eventId.ToString(), page.Markup));
        await ChangeAsync(page, () => page.Find("select"), eventId.ToString());
        page.WaitForAssertion(() => Assert.Contains("Total Rounds: 3", page.Markup));
        page.WaitForAssertion(() => Assert.Equal(2, Count(page, "Approve")));
        // The test inserted no config, yet one exists once the event is selected, in state
        // NotStarted.
        Assert.Equal(LiveEventState.NotStarted, Api.WithDb(db => db.LiveEventConfigs.Single(c => c.EventId == eventId)).CurrentEventState);

        // Starting the event moves the stored config to round 1 and InProgress.
        await ClickAsync(page, "Start Event");
        await EventuallyAsync(() => Assert.True(Api.WithDb(db => db.LiveEventConfigs.Any(c => c.EventId == eventId && c.CurrentRound == 1 && c.CurrentEventState == LiveEventState.InProgress))));
        // The number input sets the scoring round, which Update saves to ScoringRound.
        await ChangeAsync(page, () => page.Find("input[type=number]"), "1");
        await ClickAsync(page, "Update");
        await AlertAsync("Scoring round updated.");
        Assert.Equal(1, Api.WithDb(db => db.LiveEventConfigs.Single(c => c.EventId == eventId)).ScoringRound);

        // Approving the first submission stores its 2-0 score as the result and removes both
        // submissions for that match, so no Approve button remains.
        await ClickAsync(page, "Approve");
        page.WaitForAssertion(() => Assert.Equal(0, Count(page, "Approve")));
        var result = Api.WithDb(db => db.LeaderboardResults.Single(r => r.Event.Id == eventId));
        Assert.Equal((2, 0), (result.TeamAScore, result.TeamBScore));
        Assert.False(Api.WithDb(db => db.LeaderboardSubmissions.Any(s => s.Event.Id == eventId)));

        // A bracket type with no teams has no rounds.
        await ChangeAsync(page, () => page.Find("select"), noTeams.ToString());
        page.WaitForAssertion(() => Assert.Contains("Total Rounds: 0", page.Markup));
    }

    [Fact]
    public async Task Live_admin_approves_edits_and_deletes_ranked_submissions()
    {
        await SignInAdminAsync();
        // Each seeded submission has Kills 1 and Wins 0, so its stored score of 2 matches the
        // script.
        var eventId = NewEvent(EventStyleEnum.Ranked, allowTeams: false);
        OpenScoring(eventId, 1);
        var ids = new List<Guid>();
        foreach (var name in new[] { "ann", "ben", "cid" })
            ids.Add(RankedResult(eventId, await CreateAccountAsync($"{name}.{Guid.NewGuid():N}@example.com", platformUsername: name), 1, "{\"Kills\":1,\"Wins\":0}", 2, false));
        var page = Render<LiveAdmin>();
        await QuietHubAsync();
        page.WaitForAssertion(() => Assert.Contains(eventId.ToString(), page.Markup));
        await ChangeAsync(page, () => page.Find("select"), eventId.ToString());
        page.WaitForAssertion(() => Assert.Equal(3, Count(page, "Approve")));

        // The extra argument picks the Approve button in the row that names the competitor ann.
        await ClickAsync(page, "Approve", "ann");
        await EventuallyAsync(() => Assert.True(Api.WithDb(db => db.RankedEventResults.Find(ids[0]).IsApproved)));
        page.WaitForAssertion(() => Assert.Equal(2, Count(page, "Approve")));

        await ClickAsync(page, "Edit", "ben");
        page.WaitForAssertion(() => Assert.Contains("Competitor: ben", page.Markup));
        // An emptied field counts as 0.
        await InputAsync(page, () => page.FindAll("input[type=number][placeholder='0']")[0], "");
        await InputAsync(page, () => page.FindAll("input[type=number][placeholder='0']")[1], "1");
        await ClickAsync(page, "Submit");
        await EventuallyAsync(() => Assert.Equal(10m, Api.WithDb(db => db.RankedEventResults.Find(ids[1]).CalculatedScore)));

        await ClickAsync(page, "Delete", "cid");
        await EventuallyAsync(() => Assert.Null(Api.WithDb(db => db.RankedEventResults.Find(ids[2]))));
    }

    [Fact]
    public async Task A_team_owner_submits_the_match_score_with_proof_and_is_refused_without_proof_or_an_open_round()
    {
        var owner = await CreateAccountAsync($"owner.{Guid.NewGuid():N}@example.com");
        var eventId = NewEvent(EventStyleEnum.Brackets);
        var alpha = await NewTeamAsync(eventId, "Alpha", owner);
        var bravo = await NewTeamAsync(eventId, "Bravo");
        // Bravo sits at position 0 and the owner's Alpha at position 1 in match 2, so the form
        // shows Bravo as team A.
        Assign(eventId, 1, 2, bravo, alpha);
        await SignInAsync(Api.WithDb(db => db.Accounts.Find(owner).Email));

        // No live config exists yet, so the page refuses with an alert. OpenScoring then opens
        // round 1 for the second render.
        RenderAt<SubmitBracketResults>($"/SubmitResults?eventId={eventId}");
        await AlertAsync("This event is not currently accepting score submissions.");
        OpenScoring(eventId, 1);

        var page = RenderAt<SubmitBracketResults>($"/SubmitResults?eventId={eventId}");
        page.WaitForAssertion(() => Assert.Contains("Match: 2", page.Markup));
        Assert.Contains("Bravo", page.Markup);
        await ChangeAsync(page, () => page.Find("input[name=TeamAScore]"), "1");
        await ChangeAsync(page, () => page.Find("input[name=TeamBScore]"), "4");
        // The first submit has scores but no clip URL and is refused. The same form succeeds once
        // the URL is filled.
        await ClickAsync(page, "Submit Form");
        await AlertAsync("You must provide a URL to a clip");
        await ChangeAsync(page, () => page.Find("input[name$=ProofURL]"), "https://clips.example/final");
        await ClickAsync(page, "Submit Form");
        await AlertAsync("Results submitted successfully.");
        var sent = Api.WithDb(db => db.LeaderboardSubmissions.Include(s => s.TeamA).Include(s => s.SubmittedBy).Single(s => s.Event.Id == eventId));
        // The stored submission keeps the form's orientation: team A is Bravo with 1, team B
        // scores 4, and the signed-in owner is SubmittedBy.
        Assert.Equal((1, 2, "Bravo", 1, 4, owner, "https://clips.example/final"),
            (sent.Round, sent.Match, sent.TeamA.Name, sent.TeamAScore, sent.TeamBScore, sent.SubmittedBy.Id, sent.ProofURL));
    }

    [Fact]
    public async Task Submit_results_sends_an_unknown_event_home_a_ranked_one_to_its_page_and_shows_a_match_without_an_opponent()
    {
        var owner = await CreateAccountAsync($"bye.{Guid.NewGuid():N}@example.com");
        await SignInAsync(Api.WithDb(db => db.Accounts.Find(owner).Email));
        var nav = Services.GetRequiredService<NavigationManager>();

        var unknown = RenderAt<SubmitBracketResults>($"/SubmitResults?eventId={Guid.NewGuid()}");
        // Waiting for a second render lets the page's async event lookup finish and redirect
        // before the URI is read.
        unknown.WaitForState(() => unknown.RenderCount > 1);
        // An eventId that matches no event sends the user to the site root.
        Assert.Equal("http://localhost/", nav.Uri);

        var ranked = NewEvent(EventStyleEnum.Ranked, allowTeams: false);
        OpenScoring(ranked, 1);
        var toRanked = RenderAt<SubmitBracketResults>($"/SubmitResults?eventId={ranked}");
        toRanked.WaitForState(() => toRanked.RenderCount > 1);
        // A ranked event opened on the bracket submission page is redirected to the ranked
        // submission page with the same eventId.
        Assert.EndsWith($"/SubmitRankedResults?eventId={ranked}", nav.Uri);

        var eventId = NewEvent(EventStyleEnum.Brackets);
        var alpha = await NewTeamAsync(eventId, "Alpha", owner);
        Api.WithDb(db =>
        {
            // Only position 0 is assigned, so match 3 has no opponent. The page still shows the
            // match and raises no alert.
            db.TeamAssignments.Add(new TeamAssignment { Id = Guid.NewGuid(), Event = db.Events.Find(eventId), Team = db.Teams.Find(alpha), Round = 1, Match = 3, Position = 0 });
            return db.SaveChanges();
        });
        OpenScoring(eventId, 1);
        var page = RenderAt<SubmitBracketResults>($"/SubmitResults?eventId={eventId}");
        page.WaitForAssertion(() => Assert.Contains("Match: 3", page.Markup));
        Assert.Empty(Alerts);
    }

    [Fact]
    public async Task A_competitor_submits_ranked_fields_which_are_scored_and_an_admin_may_submit_for_an_account()
    {
        var player = await CreateAccountAsync($"ranked.{Guid.NewGuid():N}@example.com");
        var eventId = NewEvent(EventStyleEnum.Ranked, allowTeams: false);
        // Opening round 2 makes the ranked form submit for match 2.
        OpenScoring(eventId, 2);
        await SignInAsync(Api.WithDb(db => db.Accounts.Find(player).Email));
        var page = RenderAt<SubmitRankedResults>($"/SubmitRankedResults?eventId={eventId}");
        page.WaitForAssertion(() => Assert.Contains("Match 2 Submission", page.Markup));
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("input[type=number]").Count));
        await InputAsync(page, () => page.FindAll("input[type=number]")[0], "3");
        await InputAsync(page, () => page.FindAll("input[type=number]")[1], "1");
        // The proof URL is the only enabled input that is not a number field.
        await ChangeAsync(page, () => page.Find("input:not([disabled]):not([type=number])"), "https://clips.example/r");
        await ClickAsync(page, "Submit Form");
        await AlertAsync("Results submitted successfully.");
        var mine = Api.WithDb(db => db.RankedEventResults.Single(r => r.Event.Id == eventId && r.Competitor.Id == player));
        // Kills 3 and Wins 1 score 16. A competitor's own submission waits for approval.
        Assert.Equal((2, 16m, false), (mine.Match, mine.CalculatedScore, mine.IsApproved));

        var other = await CreateAccountAsync($"ranked.other.{Guid.NewGuid():N}@example.com");
        await SignInAdminAsync();
        // Signed in as admin, the accountId parameter makes the form submit for another account.
        var forOther = RenderAt<SubmitRankedResults>($"/SubmitRankedResults?eventId={eventId}&accountId={other}");
        forOther.WaitForAssertion(() => Assert.Equal(2, forOther.FindAll("input[type=number]").Count));
        await InputAsync(forOther, () => forOther.FindAll("input[type=number]")[0], "5");
        await ChangeAsync(forOther, () => forOther.Find("input:not([disabled]):not([type=number])"), "https://clips.example/o");
        await ClickAsync(forOther, "Submit Form");
        // Only Kills is filled (5), and the empty Wins counts 0, so the stored score is 5*2 = 10.
        await EventuallyAsync(() => Assert.Equal(10m, Api.WithDb(db => db.RankedEventResults.Single(r => r.Event.Id == eventId && r.Competitor.Id == other).CalculatedScore)));
    }

    [Fact]
    public async Task Missing_score_page_creates_a_score_for_a_competitor_who_did_not_submit_edits_one_and_deletes_one()
    {
        await SignInAdminAsync();
        var eventId = NewEvent(EventStyleEnum.Ranked, rankedMatches: 1, allowTeams: false);
        OpenScoring(eventId, 1);
        var absent = await CreateAccountAsync($"absent.{Guid.NewGuid():N}@example.com", platformUsername: "absent");
        var present = await CreateAccountAsync($"present.{Guid.NewGuid():N}@example.com", platformUsername: "present");
        Api.WithDb(db =>
        {
            // Both accounts are approved registrants, so both are listed even though only one has
            // submitted.
            foreach (var account in new[] { absent, present })
                db.EventRegistrations.Add(new EventRegistration { Id = Guid.NewGuid(), Event = db.Events.Find(eventId), Account = db.Accounts.Find(account), IsApproved = true });
            return db.SaveChanges();
        });
        // present's existing approved result: Kills 1 and Wins 1 give 12.
        var submitted = RankedResult(eventId, present, 1, "{\"Kills\":1,\"Wins\":1}", 12, true);
        // The delete below asks for a JavaScript confirm. This answers true so the deletion goes
        // ahead.
        JSInterop.Setup<bool>("confirm", _ => true).SetResult(true);

        var page = RenderAt<RankedCompetitorsMissingScore>($"/RankedCompetitorScores?eventId={eventId}");
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count));
        // Typing JSON for the competitor without a submission creates a new result: Kills 2 and
        // Wins 0 give 4.
        await ChangeAsync(page, () => Row(page, "absent").QuerySelector("input"), "{\"Kills\":2,\"Wins\":0}");
        await ClickAsync(page, "Update", "absent");
        Assert.Contains(Alerts, a => a.StartsWith("Successfully updated for absent"));
        Assert.Equal(4m, Api.WithDb(db => db.RankedEventResults.Single(r => r.Event.Id == eventId && r.Competitor.Id == absent).CalculatedScore));

        // The table reloads in the background after each change; the next row is edited once it shows the last one.
        page.WaitForAssertion(() => Assert.Contains("4", Row(page, "absent").TextContent));
        // Updating present's JSON rescores the existing row, not a new one: 3*2 + 2*10 = 26.
        await ChangeAsync(page, () => Row(page, "present").QuerySelector("input"), "{\"Kills\":3,\"Wins\":2}");
        await ClickAsync(page, "Update", "present");
        Assert.Equal(26m, Api.WithDb(db => db.RankedEventResults.Find(submitted).CalculatedScore));

        page.WaitForAssertion(() => Assert.Contains("26", Row(page, "present").TextContent));
        await ClickAsync(page, "Delete", "present");
        Assert.Contains(Alerts, a => a.StartsWith("Deleted submission for present"));
        Assert.Null(Api.WithDb(db => db.RankedEventResults.Find(submitted)));

        // An unknown event is sent back to the live admin page.
        RenderAt<RankedCompetitorsMissingScore>($"/RankedCompetitorScores?eventId={Guid.NewGuid()}");
        // An unknown event on this page leads back to /Admin/Live.
        await EventuallyAsync(() => Assert.Equal("http://localhost/Admin/Live", Services.GetRequiredService<NavigationManager>().Uri));
    }

    [Fact]
    public async Task League_scoreboard_shows_the_bracket_with_the_approved_results()
    {
        var eventId = NewEvent(EventStyleEnum.Brackets);
        var alpha = await NewTeamAsync(eventId, "Alpha");
        var bravo = await NewTeamAsync(eventId, "Bravo");
        Assign(eventId, 1, 1, alpha, bravo);
        Api.WithDb(db =>
        {
            // Alpha 1, Bravo 5, so Bravo is the winner the scoreboard must mark.
            db.LeaderboardResults.Add(new LeaderboardResult { Id = Guid.NewGuid(), Event = db.Events.Find(eventId), Round = 1, Match = 1, TeamA = db.Teams.Find(alpha), TeamAScore = 1, TeamB = db.Teams.Find(bravo), TeamBScore = 5 });
            return db.SaveChanges();
        });

        var page = RenderAt<LeagueScoreboard>($"/LeagueScoreboard?eventId={eventId}");
        page.WaitForAssertion(() => Assert.Contains("Bravo", page.Markup));
        // Team profile links with empty text are skipped, leaving the two named teams in bracket
        // order.
        Assert.Equal(new[] { "Alpha", "Bravo" }, page.FindAll("a[href^='/TeamProfile']").Select(a => a.TextContent).Where(n => n != "").Take(2));
        Assert.Equal(new[] { "1", "5" }, page.FindAll("span[style='font-size: 16px;']").Select(s => s.TextContent));
        // Icons with empty class are skipped. The first two are Alpha's cross for the loss and
        // Bravo's tick for the win.
        Assert.Equal(new[] { "bi bi-x-lg", "bi bi-check-lg" }, page.FindAll("i").Select(i => i.GetAttribute("class")).Where(c => c != "").Take(2));
    }

    [Fact]
    public async Task Scoreboards_hold_one_hub_handler_each_while_shown_and_none_once_left()
    {
        var hub = Services.GetRequiredService<HubConnection>();
        RenderAt<LeagueScoreboard>($"/LeagueScoreboard?eventId={NewEvent(EventStyleEnum.Brackets)}");
        var ranked = RenderAt<Scoreboard>($"/Scoreboard?eventId={NewEvent(EventStyleEnum.Ranked)}");
        // An extra render before the handlers are counted.
        ranked.Render();
        // Both scoreboards register a SubmittedScoresUpdated handler, giving 2, and between them
        // only one DiscordStatus handler is registered.
        Assert.Equal((2, 1), (HubHandlers(hub, "SubmittedScoresUpdated"), HubHandlers(hub, "DiscordStatus")));

        // Disposing the rendered components must unregister every handler they added on the shared
        // HubConnection.
        await DisposeComponentsAsync();
        Assert.Equal((0, 0), (HubHandlers(hub, "SubmittedScoresUpdated"), HubHandlers(hub, "DiscordStatus")));
    }

    [Fact]
    public async Task Scoreboards_load_their_data_when_the_hub_cannot_start()
    {
        // With the hub unable to connect, both scoreboards must still fetch and show their data.
        UseUnreachableHub();
        await SignInAdminAsync();
        var bracket = NewEvent(EventStyleEnum.Brackets);
        Assign(bracket, 1, 1, await NewTeamAsync(bracket, "Alpha"), await NewTeamAsync(bracket, "Bravo"));
        var ranked = NewEvent(EventStyleEnum.Ranked, allowTeams: false);
        RankedResult(ranked, await CreateAccountAsync($"nohub.{Guid.NewGuid():N}@example.com"), 1, "{}", 10, true);

        var league = RenderAt<LeagueScoreboard>($"/LeagueScoreboard?eventId={bracket}");
        league.WaitForAssertion(() => Assert.Contains("Bravo", league.Markup));
        var scoreboard = RenderAt<Scoreboard>($"/Scoreboard?eventId={ranked}");
        // One approved ranked result yields exactly one score heading.
        scoreboard.WaitForAssertion(() => Assert.Single(scoreboard.FindAll("h5.scoreboard-score")));
    }

    [Fact]
    public async Task Ranked_scoreboard_totals_approved_scores_and_the_admin_Discord_setup_answers_with_a_note()
    {
        var eventId = NewEvent(EventStyleEnum.Ranked, allowTeams: false);
        var ann = await CreateAccountAsync($"sb.ann.{Guid.NewGuid():N}@example.com", platformUsername: "annie");
        var bob = await CreateAccountAsync($"sb.bob.{Guid.NewGuid():N}@example.com", platformUsername: "bobby");
        // ann has 10 approved and 50 unapproved; bob has 8 and 7 approved. Only approved scores
        // are totalled, giving bob 15 and ann 10.
        RankedResult(eventId, ann, 1, "{}", 10, true);
        RankedResult(eventId, bob, 1, "{}", 8, true);
        RankedResult(eventId, bob, 2, "{}", 7, true);
        RankedResult(eventId, ann, 2, "{}", 50, false);
        Api.WithDb(db =>
        {
            // Only ann is registered, so the Discord setup note names her account alone as getting
            // the competitor role.
            db.EventRegistrations.Add(new EventRegistration { Id = Guid.NewGuid(), Event = db.Events.Find(eventId), Account = db.Accounts.Find(ann) });
            return db.SaveChanges();
        });
        await SignInAdminAsync();

        var page = RenderAt<Scoreboard>($"/Scoreboard?eventId={eventId}");
        await QuietHubAsync();
        // Scores are listed highest first, so bob's 15 precedes ann's 10, and bob's platform
        // username heads the board.
        page.WaitForAssertion(() => Assert.Equal(new[] { 15m, 10m }, page.FindAll("h5.scoreboard-score").Select(h => decimal.Parse(h.TextContent.Replace("Score:", "")))));
        Assert.Contains("bobby", page.FindAll("h2.scoreboard-name")[0].TextContent);

        await ClickAsync(page, "Setup");
        await AlertAsync("Discord setup complete");
        // Quotes are turned into &quot; so the check matches whether the markup escapes them or
        // not.
        page.WaitForAssertion(() => Assert.Contains("Competitor&quot; role to: sb.ann", page.Markup.Replace("\"", "&quot;")));
    }

    [Fact]
    public async Task Admin_overlay_sends_to_an_account_and_to_a_teams_members()
    {
        await SignInAdminAsync();
        var player = await CreateAccountAsync($"overlay.{Guid.NewGuid():N}@example.com", platformUsername: "overlayplayer");
        var page = Render<AdminOverlay>();
        // A partial platform username brings up a matching option, which is picked before choosing
        // the Victor overlay.
        await InputAsync(page, () => page.FindAll("input.rounded-end")[0], "overlayplay");
        await ClickAsync(page, () => page.Find("li.option"));
        await ClickAsync(page, "Victor");
        await ClickAsync(page, "Send");
        await AlertAsync("Overlay update sent to overlayplayer.");
        // Single shows the account keeps one overlay message row, which the second send
        // overwrites.
        string Overlay() => Api.WithDb(db => db.OverlayMessages.Single(m => m.AccountId == player).Html);
        Assert.Contains("VICTOR", Overlay());

        var eventId = NewEvent(EventStyleEnum.Brackets);
        await NewTeamAsync(eventId, "Overlayteam", player);
        // The second radio switches the target to a team. Sending to the team reaches its members,
        // including player as captain.
        await ChangeAsync(page, () => page.FindAll("input[type=radio]")[1], "2");
        await InputAsync(page, () => page.FindAll("input.rounded-end")[1], "overlayteam");
        await ClickAsync(page, () => page.Find("li.option"));
        await ClickAsync(page, "Eliminated");
        await ClickAsync(page, "Send");
        await AlertAsync("Overlay update sent to Overlayteam.");
        Assert.Contains("ELIMINATED", Overlay());
    }

    [Fact]
    public async Task Live_admin_refuses_to_approve_a_bracket_submission_for_a_match_that_already_has_a_result()
    {
        await SignInAdminAsync();
        var eventId = NewEvent(EventStyleEnum.Brackets);
        var alpha = await NewTeamAsync(eventId, "Alpha");
        var bravo = await NewTeamAsync(eventId, "Bravo");
        Assign(eventId, 1, 1, alpha, bravo);
        OpenScoring(eventId, 1);
        Api.WithDb(db =>
        {
            // An existing 1-0 result (TeamBScore left at 0) and a 0-3 submission for the same
            // round and match.
            db.LeaderboardResults.Add(new LeaderboardResult { Id = Guid.NewGuid(), Event = db.Events.Find(eventId), Round = 1, Match = 1, TeamA = db.Teams.Find(alpha), TeamB = db.Teams.Find(bravo), TeamAScore = 1 });
            db.LeaderboardSubmissions.Add(new LeaderboardResultsSubmission
            {
                Id = Guid.NewGuid(), Event = db.Events.Find(eventId), Round = 1, Match = 1, TeamA = db.Teams.Find(alpha), TeamB = db.Teams.Find(bravo), TeamBScore = 3, ProofURL = "https://clips.example/x"
            });
            return db.SaveChanges();
        });
        var page = Render<LiveAdmin>();
        await QuietHubAsync();
        page.WaitForAssertion(() => Assert.Contains(eventId.ToString(), page.Markup));
        await ChangeAsync(page, () => page.Find("select"), eventId.ToString());
        await ClickAsync(page, "Approve");
        await AlertAsync("A result already exists");
        // The refused approval leaves the 1-0 result unchanged and keeps the submission for a
        // later decision.
        Assert.Equal((1, 0), Api.WithDb(db => db.LeaderboardResults.Where(r => r.Event.Id == eventId).Select(r => new { r.TeamAScore, r.TeamBScore }).AsEnumerable().Select(r => (r.TeamAScore, r.TeamBScore)).Single()));
        Assert.True(Api.WithDb(db => db.LeaderboardSubmissions.Any(s => s.Event.Id == eventId)));
    }
}
