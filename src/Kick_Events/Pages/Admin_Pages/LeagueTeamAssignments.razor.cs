/*
 * Holds the state and actions behind the league team assignment page. OnInitializedAsync reads the
 * user and subscribes to two hub messages. It starts the hub when the user is signed in and the
 * hub is disconnected, then calls LoadData. LoadData fetches the event, assignments, teams and
 * results, and derives totalTeams and rounds, which drive the bracket. Save posts the assignment
 * list and then patches the results. SelectRound1Teams fills round 1 and then calls Save. The four
 * Discord actions share one pattern: ask the server whether a setup is running, disable the
 * Discord buttons, call an endpoint, show its reply in the notes, then enable the buttons again.
 */
using KickEventsDataTier.DTO;
using KickEventsDataTier.Enum;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;

namespace Kick_Events.Pages.Admin_Pages
{
    [Authorize(Roles = "Admin,Caster,Gamemaster")]
    [Route("/LeagueTeamAssignment")]
    public partial class LeagueTeamAssignment : ComponentBase
    {
        /// <summary>
        /// Starts at 8 and is overwritten by LoadData from the event type. It becomes 0 if the
        /// event has no event type.
        /// </summary>
        private int totalTeams = 8;
        private List<Team> teams = new List<Team>();
        private List<TeamAssignment> teamAssignments = new List<TeamAssignment>();
        private List<LeaderboardResult> matchResults = new List<LeaderboardResult>();
        [Inject] private HubConnection hubConnection { get; set; } = null!;
        [Inject] CustomAuthenticationStateProvider authStateProvider { get; set; } = null!;
        [Inject] private IConfiguration Configuration { get; set; } = null!;
        [Inject] HttpClient Http { get; set; } = null!;
        [Inject] private IJSRuntime jsr { get; set; } = null!;
        [Inject] NavigationManager NavigationManager { get; set; } = null!;
        /// <summary>
        /// Set in LoadData to the whole part of log2(totalTeams).
        /// </summary>
        private int rounds;
        private Event? theEvent;
        /// <summary>
        /// Filled from the query string, for example /LeagueTeamAssignment?eventId=..., and used in
        /// every event-scoped request URL.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery(Name = "eventId")]
        public Guid eventId { get; set; }
        private ClaimsPrincipal user = null!;

        /// <summary>
        /// Rendered as raw markup beneath the Discord table. Filled by the hub, by progress
        /// messages and by server replies.
        /// </summary>
        string discordSetupNotes = string.Empty;
        private bool disableDiscordSetup = false;

        protected override async Task OnInitializedAsync()
        {
            try
            {
                user = (await authStateProvider.GetAuthenticationStateAsync()).User;
                // When the server announces updated results, the whole page is reloaded. LoadData
                // is async void, so the handler returns without waiting for it.
                hubConnection.On("LeaderboardResultsUpdated", () =>
                {
                    LoadData();
                });

                // Each status pushed by the hub replaces the notes outright rather than appending
                // to them.
                hubConnection.On<string>("DiscordStatus", (x) =>
                {
                    discordSetupNotes = x.ToString();
                    StateHasChanged();
                });


                // The hub is started only for a signed-in user, and only from the Disconnected
                // state. A hub that is already connected or connecting is left as it is.
                if (user.Identity != null && user.Identity.IsAuthenticated
                && hubConnection.State == HubConnectionState.Disconnected)
                {
                    await hubConnection.StartAsync();
                }

                // LoadData is not awaited, so initialization finishes before any data arrives.
                // LoadData calls StateHasChanged itself once it has loaded.
                LoadData();

            }
            catch (Exception ex)
            {

                // Only the message is logged; the page stays up with whatever state it had.
                Console.WriteLine(ex.Message);
            }

        }

        /// <summary>
        /// Uses integer division. With 8 teams, rounds 1, 2 and 3 give 8/2=4, 8/4=2 and 8/8=1. With
        /// 6 teams, round 1 gives 3 and round 2 gives 6/4=1.
        /// </summary>
        private int GetMatchesForRound(int round)
        {
            return totalTeams / (int)Math.Pow(2, round); // Calculates how many matches per round
        }

        /// <summary>
        /// Posts the full assignment list in bulk. Only when that succeeds does it patch the
        /// results, so a failed first call never reaches the second. Each failure alerts with the
        /// server's reply text and stops.
        /// </summary>
        private async void Save()
        {
            try
            {

                var assignmentResponse = await Http.PostAsJsonAsync("TeamAssignment/bulk", teamAssignments);
                if (assignmentResponse.IsSuccessStatusCode)
                {
                    // The PATCH body carries both full lists together, the assignments and the
                    // results.
                    var teamAssignmentsAndResults = new TeamAssignmentsAndResults();
                    teamAssignmentsAndResults.TeamAssignments = teamAssignments;
                    teamAssignmentsAndResults.LeaderboardResults = matchResults;
                    assignmentResponse = await Http.PatchAsJsonAsync("LeaderboardResult/assign", teamAssignmentsAndResults);
                    if (!assignmentResponse.IsSuccessStatusCode)
                    {
                        await jsr.InvokeVoidAsync("alert", "Error updating match results. " + await assignmentResponse.Content.ReadAsStringAsync());
                        return;
                    }
                }
                else
                {
                    await jsr.InvokeVoidAsync("alert", "Error saving team assignments. " + await assignmentResponse.Content.ReadAsStringAsync());
                    return;
                }

                // This alert shows only once both the assignments and the results are saved.
                await jsr.InvokeVoidAsync("alert", "Team assignments updated.");
            }

            catch (Exception ex)
            {
                await jsr.InvokeVoidAsync("alert", "Unable to save team assignments at this time. Please try again later.");
                Console.WriteLine(ex.ToString());

            }
        }

        /// <summary>
        /// Steps run in order: event, then totalTeams and rounds, then assignments, teams,
        /// filtering and results, then one re-render. If the event lookup returns null, it alerts
        /// and returns before any list is replaced.
        /// </summary>
        private async void LoadData()
        {
            theEvent = await Http.GetFromJsonAsync<Event>($"event/{eventId}");

            if (theEvent == null)
            {
                await jsr.InvokeVoidAsync("alert", "Event not found.");
                return;
            }

            totalTeams = theEvent?.EventType?.NumberOfTeams ?? 0;
            // For example, 16 teams give 4 rounds, while 12 teams give log2(12)≈3.58, which is
            // truncated to 3.
            rounds = (int)Math.Log(totalTeams, 2); // Calculates how many rounds are required for minimum teams

            // A null reply becomes an empty list, so the page never holds a null assignment list.
            teamAssignments = await Http.GetFromJsonAsync<List<TeamAssignment>>($"TeamAssignment/event/{eventId}") ?? new List<TeamAssignment>();

            var teamsResult = await Http.GetFromJsonAsync<List<Team>>($"Team/event/{eventId}");

            // On a null reply the previously held team list is kept and still goes through the
            // filter below.
            if (teamsResult != null)
            {
                teams = teamsResult;
            }

            // Keeps only teams whose captain and normal members reach the event minimum, sorted
            // by name. This list is what the matchup editors offer as choices.
            if (theEvent?.EventType != null)
            {
                // Teams whose Members is null are dropped. Members of any other type don't count
                // toward the minimum.
                teams = teams.Where(x => x.Members != null && x.Members.Count(y => y.TeamMemberType == TeamMemberTypeEnum.Normal ||
                    y.TeamMemberType == TeamMemberTypeEnum.Captain) >= theEvent.EventType.MinNumberOfPlayersPerTeam).OrderBy(x => x.Name).ToList();

            }

            matchResults = await Http.GetFromJsonAsync<List<LeaderboardResult>>($"LeaderboardResult/event/{eventId}") ?? new List<LeaderboardResult>();


            // The framework doesn't wait on async void handlers, so this explicit call is what
            // shows the loaded data.
            StateHasChanged();
        }

        /// <summary>
        /// Refuses to run if any round-1 assignment already exists. Otherwise it takes the
        /// qualified teams oldest first by CreatedDateTime and pairs them in order. For 8 teams:
        /// teams 0 and 1 go to match 1 at positions 0 and 1, on to teams 6 and 7 in match 4. Teams
        /// past the first 8 are not used.
        /// </summary>
        private async void SelectRound1Teams()
        {
            if (teamAssignments.Any(x => x.Round == 1))
            {
                await jsr.InvokeVoidAsync("alert", "Teams have already been assigned for round 1.");
                return;
            }

            var qualifiedTeams = await Http.GetFromJsonAsync<List<Team>>($"Team/event/{eventId}/qualified");

            // Round 1 needs two teams per match, so 8 teams need 4×2=8 qualified teams.
            if (qualifiedTeams.Count < GetMatchesForRound(1) * 2)
            {
                await jsr.InvokeVoidAsync("alert", $"There are not enough qualified teams for round 1. {qualifiedTeams.Count} qualified teams. {GetMatchesForRound(1) * 2} teams needed.");
                return;
            }


            qualifiedTeams = qualifiedTeams.OrderBy(x => x.CreatedDateTime).ToList();

            // Despite the name, this holds the number of round-1 matches. Each loop pass uses two
            // teams.
            var teamsNeeded = GetMatchesForRound(1);
            var teamCount = 0;
            for (int i = 1; i <= teamsNeeded; i++)
            {
                var team1 = qualifiedTeams[teamCount];
                teamCount++;
                var team2 = qualifiedTeams[teamCount];
                teamCount++;
                // The new entries are appended to the list in memory; the Save call at the end
                // sends them to the server.
                teamAssignments.Add(new TeamAssignment { Event = theEvent, Team = team1, Round = 1, Match = i, Position = 0 });
                teamAssignments.Add(new TeamAssignment { Event = theEvent, Team = team2, Round = 1, Match = i, Position = 1 });
            }


            // Save updated assignments to the database
            Save();
        }

        /// <summary>
        /// Sends the delete, then force-reloads the current URL. The reload happens whether the
        /// delete succeeded, returned an error status or threw.
        /// </summary>
        private async void DeleteAllTeamAssignments()
        {
            // The reload below waits for the server to answer the delete.
            try
            {
                await Http.DeleteAsync($"TeamAssignment/event/{eventId}");
            }
            catch (Exception ex)
            {
                await jsr.InvokeVoidAsync("alert", "Unable to delete team assignments at this time. Please try again later.");
                Console.WriteLine(ex.ToString());
            }

            // forceLoad true reloads the page in the browser, so all in-memory state is discarded
            // and initialization runs again.
            NavigationManager.NavigateTo(NavigationManager.Uri, true);
        }

        /// <summary>
        /// Runs the long Discord setup on a separate HttpClient with a one-hour timeout. That
        /// client carries the current bearer token and the configured API base address. The finally
        /// block enables the buttons again on every exit, including the early return.
        /// </summary>
        private async void SetupDiscord()
        {
            try
            {
                // The check asks the server, so it also catches a setup started from another
                // session.
                var isSetupInProgress = await Http.GetFromJsonAsync<bool>("Discord/IsDoingSetup");

                if (isSetupInProgress)
                {
                    await jsr.InvokeVoidAsync("alert", "Discord setup is already in progress. Please wait for the current setup to complete.");
                    return;
                }

                disableDiscordSetup = true;
                discordSetupNotes = "<b>Discord Setup in Progress:</b> This process will take several minutes. Please be patient and do not leave this page.";
                StateHasChanged();
                


                // A dedicated client lets this one call wait up to an hour without touching the
                // timeout of the injected Http.
                using (var httpClient = new HttpClient())
                {
                    var token = await authStateProvider.GetTokenAsync();

                    // Removing first ensures the request carries exactly one Authorization header.
                    httpClient.DefaultRequestHeaders.Remove("Authorization");
                    httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                    httpClient.BaseAddress = new Uri(Configuration["APIBaseAddress"]!);
                    httpClient.Timeout = TimeSpan.FromHours(1);

                    var results = await httpClient.PostAsync($"Discord/Tournament/Setup?eventId={eventId}", null);
                    discordSetupNotes = await results.Content.ReadAsStringAsync();
                    // Line breaks in the server reply become <br/> so they show in the raw-markup
                    // notes.
                    discordSetupNotes = discordSetupNotes.Replace(Environment.NewLine, "<br/>");
                    StateHasChanged();

                    if (results.IsSuccessStatusCode)
                    {
                        await jsr.InvokeVoidAsync("alert", "Discord setup complete. See notes below");

                    }
                    else
                    {
                        await jsr.InvokeVoidAsync("alert", "Error setting up Discord.");
                    }
                }
            }
            catch(Exception ex)
            {
                await jsr.InvokeVoidAsync("alert", "An error occurred during Discord setup: " + ex.Message);
                Console.WriteLine(ex.ToString());
            }

            finally
            {
                disableDiscordSetup = false;
                StateHasChanged();
            }

        }

        /// <summary>
        /// Same pattern as setup, but through the injected Http against Discord/Tournament, and the
        /// request carries no event id.
        /// </summary>
        private async void RemoveTournamentSetup()
        {
            try
            {
                var isSetupInProgress = await Http.GetFromJsonAsync<bool>("Discord/IsDoingSetup");

                if (isSetupInProgress)
                {
                    await jsr.InvokeVoidAsync("alert", "Discord setup is already in progress. Please wait for the current setup to complete.");
                    return;
                }

                // Disables all four Discord buttons while the reset runs. As in setup, an exception
                // is reported and the buttons are enabled again below.
                disableDiscordSetup = true;
                discordSetupNotes = "<b>Discord Reset in Progress:</b> This process may take a few minutes. Please be patient and do not leave this page.";

                StateHasChanged();
                var results = await Http.DeleteAsync($"Discord/Tournament");

                discordSetupNotes = await results.Content.ReadAsStringAsync();
                discordSetupNotes = discordSetupNotes.Replace(Environment.NewLine, "<br/>");
                StateHasChanged();
                if (results.IsSuccessStatusCode)
                {
                    var json = await results.Content.ReadAsStringAsync();
                    await jsr.InvokeVoidAsync("alert", "Discord reset complete. See any notes below");

                }
                else
                {
                    await jsr.InvokeVoidAsync("alert", "Error resetting Discord.");
                }
            }
            catch (Exception ex)
            {
                await jsr.InvokeVoidAsync("alert", "An error occurred during Discord reset: " + ex.Message);
                Console.WriteLine(ex.ToString());
            }

            // The early return above comes before the flag is set, so skipping these lines on that
            // path leaves the flag false.
            disableDiscordSetup = false;
            StateHasChanged();
        }

        /// <summary>
        /// Same pattern as the reset, calling Discord/Tournament/competitors.
        /// </summary>
        private async void ClearCompetitors()
        {
            try
            {
                var isSetupInProgress = await Http.GetFromJsonAsync<bool>("Discord/IsDoingSetup");

                if (isSetupInProgress)
                {
                    await jsr.InvokeVoidAsync("alert", "Discord setup is already in progress. Please wait for the current setup to complete.");
                    return;
                }

                disableDiscordSetup = true;
                discordSetupNotes = "<b>Discord Clear Competitors and Ringers in Progress:</b> This process may take a few minutes. Please be patient and do not leave this page.";
                StateHasChanged();
                var results = await Http.DeleteAsync($"Discord/Tournament/competitors");

                discordSetupNotes = await results.Content.ReadAsStringAsync();
                discordSetupNotes = discordSetupNotes.Replace(Environment.NewLine, "<br/>");
                StateHasChanged();

                if (results.IsSuccessStatusCode)
                {
                    var json = await results.Content.ReadAsStringAsync();
                    await jsr.InvokeVoidAsync("alert", "Discord clear complete. See any notes below");

                }
                else
                {
                    await jsr.InvokeVoidAsync("alert", "Error clearing Discord.");
                }
            }
            catch (Exception ex)
            {
                await jsr.InvokeVoidAsync("alert", "An error occurred during Discord clear: " + ex.Message);
                Console.WriteLine(ex.ToString());
            }
            disableDiscordSetup = false;

            StateHasChanged();
        }

        /// <summary>
        /// Same pattern as the reset, calling Discord/Tournament/voicechat.
        /// </summary>
        private async void ClearTeamVCs()
        {
            try
            {
                var isSetupInProgress = await Http.GetFromJsonAsync<bool>("Discord/IsDoingSetup");

                if (isSetupInProgress)
                {
                    await jsr.InvokeVoidAsync("alert", "Discord setup is already in progress. Please wait for the current setup to complete.");
                    return;
                }

                disableDiscordSetup = true;
                discordSetupNotes = "<b>Discord Clear Tournament Voice Chat:</b> This process may take a few minutes. Please be patient and do not leave this page.";
                StateHasChanged();
                var results = await Http.DeleteAsync($"Discord/Tournament/voicechat");

                discordSetupNotes = await results.Content.ReadAsStringAsync();
                discordSetupNotes = discordSetupNotes.Replace(Environment.NewLine, "<br/>");
                StateHasChanged();

                if (results.IsSuccessStatusCode)
                {
                    var json = await results.Content.ReadAsStringAsync();
                
                    await jsr.InvokeVoidAsync("alert", "Discord voice chat clear complete. See any notes below");

                }
                else
                {
                    await jsr.InvokeVoidAsync("alert", "Error clearing voice chat in Discord.");
                }
            }
            catch (Exception ex)
            {
                await jsr.InvokeVoidAsync("alert", "An error occurred during Discord voice chat clear: " + ex.Message);
                Console.WriteLine(ex.ToString());
            }
            // Reached after success, an error status or a caught exception, so the buttons come
            // back in every case except the early return.
            disableDiscordSetup = false;
            StateHasChanged();
        }
    }
}
