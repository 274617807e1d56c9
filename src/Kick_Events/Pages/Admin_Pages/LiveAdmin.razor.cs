/*
 * Drives a live-event admin page for the Admin, Caster and Gamemaster roles: staff pick an
 * upcoming event, step it through its rounds or matches, and review score submissions.
 * OnInitializedAsync loads the user's account and the upcoming events, using the cache first and
 * then HTTP. It also subscribes to the hub's "SubmittedScoresUpdated" push, which reloads
 * submissions. OnEventChanged then fills the state the other methods use: selectedEvent, the staff
 * accounts, liveEventConfig, the round limit and the ranked fields. Bracket events review
 * LeaderboardSubmission items and turn approved ones into a LeaderboardResult. Ranked events
 * review RankedSubmission items and PATCH them in place.
 */
#pragma warning disable CS8618, CS8602, CS8604

using System.Diagnostics.Metrics;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using Kick_Events.Services;
using KickEventsDataTier.DTO;
using KickEventsDataTier.Enum;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;

namespace Kick_Events.Pages.Admin_Pages;

[Authorize(Roles = "Admin,Caster,Gamemaster")]
[Route("/Admin/Live")]
public partial class LiveAdmin
{
    /// <summary>
    /// Holds the "/Account/me" and "Event/upcoming" lookups for ten minutes each; a null HTTP
    /// result is never stored.
    /// </summary>
    [Inject]
    private CacheService cacheService { get; set; }

	[Inject]
	private IJSRuntime JSR { get; set; }

	[Inject]
    private HttpClient Http { get; set; }

	/// <summary>
	/// Shared hub connection: this page adds its own handler and starts the connection only when it
	/// is disconnected.
	/// </summary>
	[Inject] 
    private HubConnection hubConnection { get; set; }

	[Inject] 
	private NavigationManager NavigationManager { get; set; }

	[Inject]
	private CustomAuthenticationStateProvider authStateProvider { get; set; }

    /// <summary>
    /// Replaced with a fresh Event whenever the selection is cleared, so the other methods read an
    /// object rather than null.
    /// </summary>
    private Event selectedEvent = new Event();
	private List<Event> events;
	private Guid selectedEventId { get; set; }

	private Account GameAnalyst { get; set; }
	private Account PlayByPlay { get; set; }

    /// <summary>
    /// Seeded with one 0 entry per ranked field each time a ranked event is selected;
    /// SubmitRankedScore checks field names against its keys.
    /// </summary>
    private Dictionary<string, decimal> userProvidedResults = new Dictionary<string, decimal>();
    private LiveEventConfig? liveEventConfig { get; set; }
    private List<LeaderboardResultsSubmission>? bracketResultSubmissions { get; set; }
    private LeaderboardResultsSubmission? theBracketSubmission { get; set; }
	private List<RankedEventResult>? rankedEventResults { get; set; }
    private RankedEventResult? theRankedEventResult { get; set; }
    private string eventControlButtonText = "Start Event";
    private bool disableEventControlButton = true;
    /// <summary>
    /// Number of the last round or match: for bracket events it comes from the team count,
    /// otherwise from EventType.RankedMatches. When CurrentRound equals it, the control button
    /// reads "End Event".
    /// </summary>
    private int eventMaxRankedMatchOrBracketRounds;
    /// <summary>
    /// Set by the two Edit methods and cleared by submit or cancel; each Edit method nulls the
    /// other edit target, so only one of theBracketSubmission and theRankedEventResult is being
    /// edited.
    /// </summary>
    private bool isEditingSubmission;
    private List<RankedEventTypeResultFields>? rankedFieldsForEvent { get; set; }
    private List<Team>? QualifiedTeams { get; set; }

    private Account userAccount = new Account();

    /// <summary>
    /// Events load whether or not the user is signed in; the account lookup and the hub
    /// subscription happen only for authenticated users.
    /// </summary>
    protected override async Task OnInitializedAsync()
	{

        if ((await authStateProvider.GetAuthenticationStateAsync()).User.Identity?.IsAuthenticated ?? false)
        {

            try
            {
                // Cache-then-HTTP pattern: a cache miss falls through to the API, and a non-null
                // answer is cached for ten minutes.
                userAccount = await cacheService.GetCacheItemAsync<Account>($"/Account/me");
                if (userAccount == null)
                {

                    userAccount = await Http.GetFromJsonAsync<Account>($"/Account/me");
                    if (userAccount != null)
                    {
                        await cacheService.SetCacheItemAsync($"/Account/me", userAccount, TimeSpan.FromMinutes(10));
                    }


				}
            }
            catch (Exception e)
            {
                // A failed lookup only alerts; the page keeps loading, and userAccount is whatever
                // the lookups returned. It is later stamped as the approver of results.
                await JSR.InvokeVoidAsync("alert", $"Error getting user account: {e.Message}");
            }



			// Each push reloads the submissions for whichever event is selected at that moment.
			hubConnection.On("SubmittedScoresUpdated", () =>
			{
					RefreshSubmissions();
			});

            // Only the Disconnected state triggers StartAsync, so a connection that is already
            // connecting or connected is left alone.
            if (hubConnection.State == HubConnectionState.Disconnected)
            {
                await hubConnection.StartAsync();
            }


		}

		// Same cache-then-HTTP pattern as the account, under the "Event/upcoming" key.
		events = await cacheService.GetCacheItemAsync<List<Event>>($"Event/upcoming");
		if ( events == null)
		{
			events = await Http.GetFromJsonAsync<List<Event>>("Event/upcoming");

            if (events != null)
            {

                await cacheService.SetCacheItemAsync($"Event/upcoming", events, TimeSpan.FromMinutes(10));
			}

        }
        // A null or empty list sends the user back to /Admin, and the return skips any further
        // setup.
        if (events == null || events.Count == 0)
        {
            // Inform the user that the page cannot be displayed
            await JSR.InvokeVoidAsync("alert", "The live admin page cannot be displayed because there are no upcoming events.");
            NavigationManager.NavigateTo("/Admin", false, false);
            return;
        }
    }

    /// <summary>
    /// The select sends the chosen event's Id as text, and an empty value clears the selection. The
    /// steps run in order: staff, submissions, config, round limit and ranked fields, then the
    /// button state. Guid.Parse throws on text that is not a Guid.
    /// </summary>
    private async void OnEventChanged(ChangeEventArgs e)
    {
        if (!String.IsNullOrEmpty(e.Value?.ToString()))
        {
            // The ?? fallback cannot apply here, because the surrounding check already excludes
            // null and empty values.
            Guid eventId = Guid.Parse(e.Value?.ToString() ?? Guid.Empty.ToString());
            // Only events in the loaded upcoming list can be selected; an unknown Id leaves every
            // field unchanged.
            var foundEvent = events?.FirstOrDefault(g => g.Id == eventId);

            if (foundEvent == null)
            {
                return;
            }

            selectedEvent = foundEvent;

			var eventStaff = await Http.GetFromJsonAsync<List<EventStaffDTO>>($"event/{selectedEvent.Id}/staff");

			if (eventStaff == null || eventStaff.Count == 0)
			{
				GameAnalyst = null;
                PlayByPlay = null;
			}
			else
			{
				// FirstOrDefault on a Guid yields Guid.Empty when no staff of that type exists,
				// and the checks below use that to skip the account fetch.
				Guid gameAnalystId = eventStaff.Where(x => x.StaffType == StaffTypeEnum.GameAnalyst).Select(x => x.AccountId).FirstOrDefault();
                Guid playByPlayId = eventStaff.Where(x => x.StaffType == StaffTypeEnum.PlayByPlay).Select(x => x.AccountId).FirstOrDefault();

                if (gameAnalystId != Guid.Empty)
				{
					GameAnalyst = await Http.GetFromJsonAsync<Account>($"account/{gameAnalystId}");
				}

				if (playByPlayId != Guid.Empty)
				{
					PlayByPlay = await Http.GetFromJsonAsync<Account>($"account/{playByPlayId}");
				}
			}

            // Called without awaiting, so the submission reload runs alongside the config lookup
            // below.
            RefreshSubmissions();

            // Cleared first so that a failed lookup cannot leave the previous event's config in
            // place.
            liveEventConfig = null;
            try
            {
                // A 404 means no config exists yet for this event; one is created below in the
                // NotStarted state with round 0. Other HTTP errors leave liveEventConfig null, and
                // the check after this catch reports it.
                liveEventConfig = await Http.GetFromJsonAsync<LiveEventConfig>($"liveeventconfig/event/{selectedEvent.Id}");
            }
            catch(HttpRequestException ex)
            {
                // Only NotFound leads to creating a config; any other status falls through with
                // liveEventConfig still null.
                if (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    LiveEventConfig config = new LiveEventConfig
                    {
						EventId = selectedEvent.Id,
						CurrentRound = 0,
						CurrentEventState = LiveEventState.NotStarted
                    };

                    // The server's copy carries the new config's Id, which later PATCH calls
                    // address; a failed POST leaves liveEventConfig null.
                    var response = await Http.PostAsJsonAsync("LiveEventConfig", config);
                    if (response.IsSuccessStatusCode)
                    {
                        liveEventConfig = await response.Content.ReadFromJsonAsync<LiveEventConfig>();
                    }
                }
            }


            if (liveEventConfig == null)
            {
                await JSR.InvokeVoidAsync("alert", "Error getting live event configuration. Please try again later.");
                return;
            }

            if (selectedEvent.EventType != null && selectedEvent.EventType.EventStyle == EventStyleEnum.Brackets)
            {
				// Rounds in a single-elimination bracket are log2 of the team count, rounded up: 8
				// teams gives 3 rounds, 6 teams gives 3 (log2 6 is about 2.58). A team count of 0
				// has no rounds, like a single team.
				eventMaxRankedMatchOrBracketRounds = selectedEvent.EventType.NumberOfTeams > 0 ? (int)Math.Ceiling(Math.Log(selectedEvent.EventType.NumberOfTeams, 2)) : 0;
			}
			else if (selectedEvent != null && selectedEvent.EventType != null)
            {
                // Ranked events use the configured match count as the round limit and also load
                // the result fields for their event type.
                eventMaxRankedMatchOrBracketRounds = selectedEvent.EventType.RankedMatches;

				// get fields for the event type
				var fieldsForEventType = await Http.GetFromJsonAsync<List<RankedEventTypeResultFields>>($"EventType/{selectedEvent.EventType.Id}/RankedFields");

				// A null field list becomes an empty list, so the seeding loop below always has a
				// list to iterate.
				if (fieldsForEventType != null)
				{
					rankedFieldsForEvent = fieldsForEventType;
				}
				else
				{
					rankedFieldsForEvent = new List<RankedEventTypeResultFields>();
				}

				// Dictionary.Add throws ArgumentException if two fields share a FieldName.
				userProvidedResults.Clear();
				foreach (var field in rankedFieldsForEvent)
				{
					userProvidedResults.Add(field.FieldName, 0);
				}
			}

            // The control button is disabled only while the selected event has an empty Id.
            if (selectedEvent != null && selectedEvent.Id == Guid.Empty)
            {
                disableEventControlButton = true;
            }
            else
            {
				disableEventControlButton = false;
			}

            // The label follows from CurrentRound and the limit. For example, with a limit of 3:
            // round 0 shows "Start Event", round 3 shows "End Event", and round 2 shows "Next
            // Round".
            if (liveEventConfig.CurrentRound == 0)
            {
                eventControlButtonText = "Start Event";
            }
            else if (liveEventConfig.CurrentRound == eventMaxRankedMatchOrBracketRounds)
            {
                eventControlButtonText = "End Event";
            }
            else
            {
                eventControlButtonText = "Next Round";
            }
        }
        else
        {
            // An empty selection clears the event, its config and both submission lists.
            selectedEvent = new Event();
            liveEventConfig = null;
            bracketResultSubmissions = null;
            rankedEventResults = null;
		}

		// Needed because this handler is async void and finishes after its awaited HTTP calls.
		StateHasChanged();
	}

	

	/// <summary>
	/// Steps the round counter as a small state machine: 0 becomes 1 and InProgress; a value below
	/// the limit is incremented; anything else resets to 0 and Concluded. Trace with a limit of 3:
	/// Start gives 1 ("Next Round"), then 2, then 3 ("End Event"), then 0 ("Start Event"). With a
	/// limit of 1, the first click goes straight to "End Event".
	/// </summary>
	private void StartRankedMatchOrBracketRound()
    {
		// The label word is "Match" for Ranked events and "Round" for every other style.
		var strRankedMatchOrRound = "Round";

		if (selectedEvent != null && selectedEvent.EventType != null)
		{
			if (selectedEvent.EventType.EventStyle == EventStyleEnum.Ranked)
			{
				strRankedMatchOrRound = "Match";
			}
		}

        if (liveEventConfig.CurrentRound == 0)
        {
            liveEventConfig.CurrentRound = 1;
            liveEventConfig.CurrentEventState = LiveEventState.InProgress;


            if (liveEventConfig.CurrentRound == eventMaxRankedMatchOrBracketRounds)
            {
                eventControlButtonText = "End Event";
            }
            else
            {
                eventControlButtonText = "Next " + strRankedMatchOrRound;
            }
        }

        else if (liveEventConfig.CurrentRound < eventMaxRankedMatchOrBracketRounds)
        {
            liveEventConfig.CurrentRound++;

            if (liveEventConfig.CurrentRound == eventMaxRankedMatchOrBracketRounds)
            {
                eventControlButtonText = "End Event";
            }
        }

        else
        {
            liveEventConfig.CurrentRound = 0;
            liveEventConfig.CurrentEventState = LiveEventState.Concluded;
            eventControlButtonText = "Start Event";
        }

        // The whole config is PATCHed without awaiting, so the page re-renders right away with the
        // local values.
        Http.PatchAsJsonAsync($"LiveEventConfig/{liveEventConfig.Id}", liveEventConfig);
        StateHasChanged();
    }

	/// <summary>
	/// Bracket events load every LeaderboardSubmission for the event. Ranked events load
	/// RankedSubmission items and keep only the unapproved ones. Each branch updates only its own
	/// list and leaves the other list as it was.
	/// </summary>
	private async void RefreshSubmissions()
	{
		// Without an event type there is no style to choose by, so both lists are cleared.
		if (selectedEvent == null || selectedEvent.EventType == null)
		{
			bracketResultSubmissions = null;
			rankedEventResults = null;
			return;
		}



        if (selectedEvent.EventType.EventStyle == EventStyleEnum.Brackets)
        {
            bracketResultSubmissions = await Http.GetFromJsonAsync<List<LeaderboardResultsSubmission>>(
                $"LeaderboardSubmission/event/{selectedEvent.Id}");
        }
        else
        {

			rankedEventResults = await Http.GetFromJsonAsync<List<RankedEventResult>>(
				$"RankedSubmission/event/{selectedEvent.Id}");
            if (rankedEventResults != null)
            {
                // Approved ranked results are filtered out here, on the client, rather than by the
                // request.
                rankedEventResults = rankedEventResults.Where(x => x.IsApproved == false).ToList();
            }

		}

		StateHasChanged();
	}

    /// <summary>
    /// The response status of DeleteAsync is not inspected, so only a thrown exception reaches the
    /// alert. The list is reloaded in either case.
    /// </summary>
    private async void DeleteRankedSubmission(RankedEventResult s)
    {
		try
		{
			await Http.DeleteAsync($"RankedSubmission/{s.Id}");
            

		}
		catch (Exception ex)
		{
			await JSR.InvokeVoidAsync("alert", $"Error deleting submission: {ex.Message}");	
		}

        RefreshSubmissions();
	}

    private async void DeleteBracketSubmission(LeaderboardResultsSubmission s)
    {
		try
		{
			await Http.DeleteAsync($"LeaderboardSubmission/{s.Id}");

		}
		catch (Exception ex)
		{
			await JSR.InvokeVoidAsync("alert", $"Error deleting submission: {ex.Message}");
		}

		RefreshSubmissions();
	}

	/// <summary>
	/// The item is marked approved in place and PATCHed. If the call throws, the method alerts and
	/// returns without reloading the list.
	/// </summary>
	private async void ApproveRankedSubmission(RankedEventResult s)
    {
        s.Approver = userAccount;
        s.IsApproved = true;
        s.DateReviewed = DateTime.Now;



		try
		{
			await Http.PatchAsJsonAsync($"RankedSubmission",s);
		}
		catch (Exception ex)
		{
			await JSR.InvokeVoidAsync("alert", $"Error approving submission: {ex.Message}.  Please try again.");
			return;

		}

        RefreshSubmissions();
	}

    /// <summary>
    /// Runs in three phases: check that no result exists for this event, round and match; POST the
    /// new LeaderboardResult; then delete every submission fetched for that round and match. A
    /// failure in either of the first two phases alerts and stops the method.
    /// </summary>
    private async void ApproveBracketSubmission(LeaderboardResultsSubmission s)
    {

        try
        {
			// check to see if a leaderboard result already exists
			var resultExistsResponse = await Http.GetAsync($"LeaderboardResult/event/{s.Event.Id}/round/{s.Round}/match/{s.Match}");

			// Approval continues only on a success status with an empty body. A non-empty body
			// means a result already exists, and any non-success status, 404 included, stops with
			// an alert.
			if (resultExistsResponse.IsSuccessStatusCode)
			{
				if (resultExistsResponse.Content != null && await resultExistsResponse.Content.ReadAsStringAsync() != "")
				{
					var result = await resultExistsResponse.Content.ReadFromJsonAsync<LeaderboardResult>();
					await JSR.InvokeVoidAsync("alert", $"A result already exists for the event {s.Event.Name}, round {s.Round}, match {s.Match}.  Please verify the submission and try again.");
					return;
                }
				else
                {
					// No leaderboard result found, continue with approval logic
					Console.WriteLine("No leaderboard result found for this submission. Proceeding with approval.");
				}
			}
            else
            {
                await JSR.InvokeVoidAsync("alert", $"Error verifying submission: {resultExistsResponse.ReasonPhrase}.  Please try again.");
                return;
			}
		}
		catch (Exception ex)
		{
			await JSR.InvokeVoidAsync("alert", $"Error verifying submission: {ex.Message}.  Please try again.");
			return;
		}


        // The result copies the teams, scores, round and match from the submission; the approver
        // is the current account and the time is local.
        var leaderboardResult = new LeaderboardResult
        {
            ApprovedBy = userAccount,
            ApprovedDateTime = DateTime.Now,
            AutoApproved = false,
            Event = s.Event,
            Match = s.Match,
            Round = s.Round,
			TeamA = s.TeamA,
			TeamAScore = s.TeamAScore,
            TeamB = s.TeamB,
            TeamBScore = s.TeamBScore
        };

        try
        {

            // A refused POST, like a thrown exception, stops the flow before the submissions are
            // deleted.
            var resultResponse = await Http.PostAsJsonAsync($"LeaderboardResult", leaderboardResult);

            if (!resultResponse.IsSuccessStatusCode)
            {
                await JSR.InvokeVoidAsync("alert", $"Error approving leaderboard result: {resultResponse.ReasonPhrase}.  Please try again.");
                return;
            }

        }
        catch (Exception ex)
        {
            await JSR.InvokeVoidAsync("alert", $"Error approving leaderboard result: {ex.Message}.  Please try again.");
            return;
        }

        // Reject all other submissions for the event and the same round and match

        var otherSubmissions = await Http.GetFromJsonAsync<List<LeaderboardResultsSubmission>>($"LeaderboardSubmission/event/{s.Event.Id}/round/{s.Round}/match/{s.Match}");



        // Each submission is deleted separately; a thrown exception alerts for that Id and the
        // loop continues with the rest.
        if (otherSubmissions != null && otherSubmissions.Count > 0)
        {
            foreach (var submission in otherSubmissions)
            {
                try
                {


                    await Http.DeleteAsync($"LeaderboardSubmission/{submission.Id}");

                    

                }
                catch (Exception ex)
                {
                    await JSR.InvokeVoidAsync("alert", $"Error deleting submission with id {submission.Id} for round {s.Round}, match {s.Match}: {ex.Message}");
                }
            }
        }

        // The reload shows the list after the deletions.
        RefreshSubmissions();
    }

    /// <summary>
    /// Holds the list item itself, so changes made while editing land directly on that object.
    /// </summary>
    private void EditRankedSubmission(RankedEventResult s)
    {
        isEditingSubmission = true;
        theRankedEventResult = s;
        theBracketSubmission = null;
		StateHasChanged();
    }

    /// <summary>
    /// Same as EditRankedSubmission, but for the bracket edit target.
    /// </summary>
    private void EditBracketSubmission(LeaderboardResultsSubmission s)
    {
        isEditingSubmission = true;
        theBracketSubmission = s;
        theRankedEventResult = null;
        StateHasChanged();
    }

    /// <summary>
    /// Records the edited scores as an approved result without the existence check
    /// ApproveBracketSubmission makes, then, once the result is stored, deletes every submission
    /// for that round and match.
    /// </summary>
    private async void SubmitBracketScore()
    {
        // Reads the edit target that EditBracketSubmission set; the scores entered in the edit
        // form are the ones recorded.
        var result = new LeaderboardResult
        {
            ApprovedBy = userAccount,
            ApprovedDateTime = DateTime.Now,
            AutoApproved = false,
            Event = theBracketSubmission.Event,
            Match = theBracketSubmission.Match,
            Round = theBracketSubmission.Round,
            TeamA = theBracketSubmission.TeamA,
            TeamAScore = theBracketSubmission.TeamAScore,
            TeamB = theBracketSubmission.TeamB,
            TeamBScore = theBracketSubmission.TeamBScore
        };

        try
        {
            var resultResponse = await Http.PostAsJsonAsync($"LeaderboardResult", result);

            if (!resultResponse.IsSuccessStatusCode)
            {
                await JSR.InvokeVoidAsync("alert", $"Error approving leaderboard result: {resultResponse.ReasonPhrase}.  Please try again.");
                return;
            }
        }
        catch (Exception ex)
        {
            await JSR.InvokeVoidAsync("alert", $"Error approving leaderboard result: {ex.Message}.  Please try again.");
            return;
        }

        // Reject all other submissions for the event and the same round and match

        var otherSubmissions = await Http.GetFromJsonAsync<List<LeaderboardResultsSubmission>>($"LeaderboardSubmission/event/{theBracketSubmission.Event.Id}/round/{theBracketSubmission.Round}/match/{theBracketSubmission.Match}");



        // Each submission for that round and match is deleted one by one; a failure alerts and the
        // loop continues.
        if (otherSubmissions != null && otherSubmissions.Count > 0)
        {
            foreach (var submission in otherSubmissions)
            {
                try
                {


                    await Http.DeleteAsync($"LeaderboardSubmission/{submission.Id}");



                }
                catch (Exception ex)
                {
                    await JSR.InvokeVoidAsync("alert", $"Error deleting submission with id {submission.Id} for round {theBracketSubmission.Round}, match {theBracketSubmission.Match}: {ex.Message}");
                }
            }
        }

        RefreshSubmissions();
        // The target is reset to an empty submission rather than null, and the edit view closes.
        isEditingSubmission = false;
        theBracketSubmission = new LeaderboardResultsSubmission();
        StateHasChanged();
    }

    /// <summary>
    /// The field values are already in SubmittedResultsJson, written there by
    /// UpdateRankedInputValue on each input. This method only checks the field names, stamps
    /// DateSubmitted and PATCHes the item.
    /// </summary>
    private async void SubmitRankedScore()
    {

        if (theRankedEventResult != null)
        {
            // check if user has filled out all fields for the event
            if (rankedFieldsForEvent != null)
            {
                // Every ranked field's name must be a key in userProvidedResults, or the method
                // alerts and stops.
                if (rankedFieldsForEvent.Count > 0)
                {
                    foreach (var field in rankedFieldsForEvent!)
                    {
                        if (userProvidedResults.ContainsKey(field.FieldName) == false)
                        {
                            await JSR.InvokeVoidAsync("alert", $"You must fill out all fields.");
                            return;
                        }
                    }
                }
            }

            // DateSubmitted is overwritten with the local time of this edit.
            theRankedEventResult.DateSubmitted = DateTime.Now;

            try
            {
                await Http.PatchAsJsonAsync($"RankedSubmission", theRankedEventResult);
            }
            catch (Exception ex)
            {
                await JSR.InvokeVoidAsync("alert", $"Error approving submission: {ex.Message}.  Please try again.");
                return;

            }

            RefreshSubmissions();
            isEditingSubmission = false;
            // Reset to an empty result instead of null once the PATCH has returned without
            // throwing.
            theRankedEventResult = new RankedEventResult();
            StateHasChanged();

        }
        else
        {
            // Reached only when no ranked submission is being edited.
            await JSR.InvokeVoidAsync("alert", $"Error approving submission. Results were null. Please try again.");
        }

    }

    /// <summary>
    /// Only the edit references are dropped. Values that UpdateRankedInputValue already wrote stay
    /// on the list item until the next reload replaces the list.
    /// </summary>
    private void SubmitCancel()
    {
        isEditingSubmission = false;
        theBracketSubmission = new LeaderboardResultsSubmission();
		theRankedEventResult = new RankedEventResult();
		StateHasChanged();
    }

    /// <summary>
    /// PATCHes liveEventConfig as it currently stands and reports the status in an alert; it does
    /// nothing when no config is loaded.
    /// </summary>
    private async void UpdateScoringRound()
    {
        if (liveEventConfig != null)
        {
            var response = await Http.PatchAsJsonAsync($"LiveEventConfig/{liveEventConfig.Id}", liveEventConfig);

            if (response.IsSuccessStatusCode)
            {
                await JSR.InvokeVoidAsync("alert", $"Scoring round updated.");

            }
            else
            {
                await JSR.InvokeVoidAsync("alert", $"Error updating scoring round: {response.StatusCode}");
            }
        }
    }

    /// <summary>
    /// Each keystroke rewrites SubmittedResultsJson; the decimal is truncated to int when stored,
    /// so 3.9 becomes 3. An emptied or non-numeric field counts as 0.
    /// </summary>
    private async void UpdateRankedInputValue(ChangeEventArgs e, RankedEventTypeResultFields f)
    {
        if (theRankedEventResult != null)
        {

            // decimal.TryParse uses the current culture's number format, and a failed parse leaves
            // theValue at 0.
            decimal.TryParse(Convert.ToString(e.Value), out var theValue);

            var theDictionary = new Dictionary<string, int>();

            // Check if SubmittedResultsJson is not null or empty before deserializing
            if (!string.IsNullOrEmpty(theRankedEventResult.SubmittedResultsJson))
            {
                // Deserialize throws JsonException on malformed JSON or on a non-integer value
                // such as 3.5. It returns null for the JSON text null, which the check below
                // handles.
                theDictionary = JsonSerializer.Deserialize<Dictionary<string, int>>(theRankedEventResult.SubmittedResultsJson);
            }

            if (theDictionary != null)
            {
                // The entry is updated or added, so each field appears once and the other fields
                // keep their values.
                if (theDictionary.ContainsKey(f.FieldName))
                {
                    theDictionary[f.FieldName] = (int)theValue;
                }
                else
                {
                    theDictionary.Add(f.FieldName, (int)theValue);
                }

                // The whole map is re-serialized: typing 3.9 into a field named X gives {"X":3}.
                theRankedEventResult.SubmittedResultsJson = JsonSerializer.Serialize(theDictionary);
            }



            StateHasChanged();
        }
        else
        {
            await JSR.InvokeVoidAsync("alert", $"Error updating values. RankedEventResults was null. Please try again.");
        }
    }

    /// <summary>
    /// Opens the competitor score page for the selected event's Id.
    /// </summary>
    private void NavigateScoreSubmission()
    {
        NavigationManager.NavigateTo($"/RankedCompetitorScores?eventId={selectedEvent.Id}", false, false);
    }

    private static string? ProofHref(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return null;
        }

        if (url.StartsWith('/'))
        {
            return url;
        }

        if (Uri.TryCreate(url, UriKind.Absolute, out var uri) &&
            (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
        {
            return url;
        }

        return null;
    }
}
