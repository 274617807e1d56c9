/*
 * Shows the approved-results scoreboard for a ranked event and lets the user run Discord
 * maintenance requests for it. OnParametersSetAsync reads the auth state, subscribes two hub
 * handlers once and starts the shared connection for signed-in users, then calls LoadData. The
 * "SubmittedScoresUpdated" handler also calls LoadData to refresh the page. LoadData fetches the
 * event, sends bracket events to the league scoreboard, totals the approved results and, for
 * signed-in users, loads their teams and registration. The four Discord methods share
 * disableDiscordSetup and discordSetupNotes, locking the controls while a request runs and then
 * showing the server's reply text.
 */
using KickEventsDataTier.Models;
using KickEventsDataTier.DTO;
using KickEventsDataTier.Shared;
using static System.Net.WebRequestMethods;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using KickEventsDataTier.Enum;
using Microsoft.JSInterop;
using System.Text.Json;
using System.Net.Http.Json;
using System.Security.Claims;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.SignalR.Client;
using Kick_Events.Models;

namespace Kick_Events.Pages.Scoreboards
{
	[Route("/Scoreboard")]
	public partial class Scoreboard : IDisposable
    {
		[Inject]
		private IJSRuntime jsr { get; set; }

		[Inject]
		private HubConnection hubConnection { get; set; }

		[Inject]
		private HttpClient Http { get; set; }

		[Inject]
		private CustomAuthenticationStateProvider authStateProvider { get; set; }

		[Inject]
		private NavigationManager NavigationManager { get; set; }

		List<RankedEventResult> results = new();

		int placement = 4;

		string discordSetupNotes = string.Empty;

		ClaimsPrincipal user;

		List<RankedScoreboardItem> totaledScores = new();

		/// <summary>
		/// Chosen from the first approved result only: true when that result has a Team, so all
		/// results are treated as team results or all as solo results.
		/// </summary>
		bool isTeams;

		private EventRegistrationDTO eventRegistration;

		private Event theEvent;
		private List<Team> ownedTeams;
		private List<Team> joinedTeams;
		private bool disableDiscordSetup;
		/// <summary>
		/// Tokens returned by hubConnection.On. Disposing a token removes that handler from the
		/// shared connection, so Dispose must release both.
		/// </summary>
		private IDisposable scoresUpdatedHandler;
		private IDisposable discordStatusHandler;

		[Parameter]
		[SupplyParameterFromQuery(Name = "eventId")]
		public Guid eventId { get; set; }

		/// <summary>
		/// Runs again whenever the eventId query value changes. The ??= checks keep the handlers
		/// from being added a second time on those reruns.
		/// </summary>
		protected override async Task OnParametersSetAsync()
		{
			try
			{
				user = (await authStateProvider.GetAuthenticationStateAsync()).User;

				// The connection is shared: each handler is added once per page and removed in Dispose.
				scoresUpdatedHandler ??= hubConnection.On("SubmittedScoresUpdated", () =>
				{
					Console.WriteLine("SubmittedScoresUpdated event received.");
					// LoadData is async void, so the handler returns at once and the refresh
					// finishes later.
					LoadData();
				});

				discordStatusHandler ??= hubConnection.On<string>("DiscordStatus", (x) =>
				{
					// Each status push replaces the whole notes text rather than appending to it.
					discordSetupNotes = x.ToString();
					StateHasChanged();
				});


				// Anonymous visitors never start the connection here, so they receive no live
				// updates unless it is already running.
				if (user.Identity != null && user.Identity.IsAuthenticated
					&& hubConnection.State == HubConnectionState.Disconnected)
				{
					await hubConnection.StartAsync();
				}
			}
			catch (Exception ex)
			{
				// A failure here is only logged. The scoreboard still loads because LoadData runs
				// after the catch.
				Console.WriteLine(ex.Message);
			}

			LoadData();
		}


		/// <summary>
		/// async void, so callers cannot await it. Every failure inside ends in an alert rather
		/// than reaching the caller.
		/// </summary>
		private async void LoadData()
		{
			try
			{
				theEvent = await Http.GetFromJsonAsync<Event>($"event/{eventId}");
				if (theEvent == null || theEvent.EventType == null)
				{
					await jsr.InvokeVoidAsync("alert", "Event not found.");
					return;
				}

				// Bracket events leave for the league page before any results are fetched.
				if (theEvent.EventType.EventStyle == EventStyleEnum.Brackets)
				{
					NavigationManager.NavigateTo($"/LeagueScoreboard?eventId={eventId}");
					return;
				}


				results = await Http.GetFromJsonAsync<List<RankedEventResult>>($"RankedSubmission/event/{eventId}/approved");
				if (results == null)
				{
					results = new List<RankedEventResult>();
				}

				// With zero results, totaledScores and isTeams keep their previous values, which
				// start as an empty list and false.
				if (results.Count >= 1)
				{
					if (results[0].Team != null)
					{
						isTeams = true;
					}
					else
					{
						isTeams = false;
					}

					totaledScores = SharedUtils.GetTotalRankedScore(results, isTeams);
					if (totaledScores == null)
					{
						totaledScores = new List<RankedScoreboardItem>();
					}
				}

				// Retrieve current user
				if (user?.Identity?.IsAuthenticated == true)
				{

					// 1) Retrieve user's JTI and get Guid
					var jwtIdClaim = user.Claims.FirstOrDefault(c => c.Type == "jti");
					{
						// The jti value is parsed as the account Guid. A value that is not a Guid
						// makes new Guid throw, and the outer catch shows the generic alert.
						if (jwtIdClaim != null)
						{
							var userId = new Guid(jwtIdClaim.Value);
							ownedTeams = await Http.GetFromJsonAsync<List<Team>>("team/owned");
							joinedTeams = await Http.GetFromJsonAsync<List<Team>>("team/joined");

							// 2) Get user's registration
							var eventRegistrationJson = await Http.GetStringAsync($"EventRegistration/Account/{userId}/Event/{eventId}");

							// An empty body leaves eventRegistration as it was, which is null on
							// first load.
							if (!string.IsNullOrEmpty(eventRegistrationJson))
							{
								// Property names are matched case-insensitively, so "eventId" and
								// "EventId" both bind.
								eventRegistration = System.Text.Json.JsonSerializer.Deserialize<EventRegistrationDTO>(eventRegistrationJson, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
							}
						}
						else
						{
							await jsr.InvokeVoidAsync("alert", "Unable to get user details. Please try logging in again.");
							return;
						}
					}
				}

				StateHasChanged();

			}
			catch (Exception ex)
			{
				await jsr.InvokeVoidAsync("alert", $"Unable to get event score details at this time. Please try again later.");
			}

		}

		private async void SetupDiscord()
		{
			// The flag is set before the request and cleared only after it finishes, so the
			// Discord controls stay locked for the whole call.
			disableDiscordSetup = true;
			discordSetupNotes = "<b>Discord Setup in Progress:</b> This process may take over 10 minutes. Please be patient and do not leave this page.";
			StateHasChanged();

			var timeOut = TimeSpan.FromMinutes(60); // Set your desired timeout duration
			// Gives up after 60 minutes. HttpClient's own Timeout can also end the wait earlier
			// with the same TaskCanceledException.
			using var cts = new CancellationTokenSource(timeOut);
			try
			{
				// POST with no body; the event is identified only by the query string.
				var response = await Http.PostAsync($"Discord/Ranked/Setup?eventId={eventId}", null, cts.Token);

				discordSetupNotes = await response.Content.ReadAsStringAsync();
				// Turns each line break in the server reply into <br/>, so the notes keep their
				// line layout as markup.
				discordSetupNotes = discordSetupNotes.Replace(Environment.NewLine, "<br/>");
				StateHasChanged();

				if (response.IsSuccessStatusCode)
				{
					var result = await response.Content.ReadAsStringAsync();

					await jsr.InvokeVoidAsync("alert", $"Discord setup complete. See notes below");
				}
				else
				{
					await jsr.InvokeVoidAsync("alert", "Error setting up Discord.");
				}
			}
			catch (TaskCanceledException)
			{
				// On timeout the notes still hold the in-progress message, because no response
				// text was read.
				await jsr.InvokeVoidAsync("alert", $"Discord setup timed out. Please try again later.");
			}

			// Reached after success, an error status, or a timeout.
			disableDiscordSetup = false;
			StateHasChanged();
		}

		private async void RemoveTournamentSetup()
		{
			disableDiscordSetup = true;
			discordSetupNotes = "<b>Discord Reset in Progress:</b> This process may take a few minutes. Please be patient and do not leave this page.";
			StateHasChanged();
			// Unlike SetupDiscord, this request carries no eventId and no cancellation token.
			// Otherwise it follows the same lock, notes and alert sequence.
			var response = await Http.DeleteAsync($"Discord/Tournament");

			discordSetupNotes = await response.Content.ReadAsStringAsync();
			discordSetupNotes = discordSetupNotes.Replace(Environment.NewLine, "<br/>");

			StateHasChanged();

			if (response.IsSuccessStatusCode)
			{
				var result = await response.Content.ReadAsStringAsync();

				await jsr.InvokeVoidAsync("alert", $"Discord reset complete. See any notes below");

			}
			else
			{
				await jsr.InvokeVoidAsync("alert", "Error resetting Discord.");
			}

			disableDiscordSetup = false;
			StateHasChanged();
		}

		private async void ClearCompetitors()
		{
			disableDiscordSetup = true;
			discordSetupNotes = "<b>Discord Clear Competitors and Ringers in Progress:</b> This process may take a few minutes. Please be patient and do not leave this page.";
			StateHasChanged();
			// Same sequence as RemoveTournamentSetup, sent to the competitors endpoint.
			var response = await Http.DeleteAsync($"Discord/Tournament/competitors");

			discordSetupNotes = await response.Content.ReadAsStringAsync();
			discordSetupNotes = discordSetupNotes.Replace(Environment.NewLine, "<br/>");

			StateHasChanged();

			if (response.IsSuccessStatusCode)
			{
				var result = await response.Content.ReadAsStringAsync();

				await jsr.InvokeVoidAsync("alert", $"Discord clear complete. See any notes below");

			}
			else
			{
				await jsr.InvokeVoidAsync("alert", "Error clearing Discord.");
			}

			disableDiscordSetup = false;
			StateHasChanged();
		}

		private async void ClearTeamVCs()
		{
			disableDiscordSetup = true;
			discordSetupNotes = "<b>Discord Clear Tournament Voice Chat:</b> This process may take a few minutes. Please be patient and do not leave this page.";
			StateHasChanged();
			// Same sequence, sent to the voice chat endpoint.
			var response = await Http.DeleteAsync($"Discord/Tournament/voicechat");

			discordSetupNotes = await response.Content.ReadAsStringAsync();
			discordSetupNotes = discordSetupNotes.Replace(Environment.NewLine, "<br/>");

			StateHasChanged();

			if (response.IsSuccessStatusCode)
			{
				var result = await response.Content.ReadAsStringAsync();

				await jsr.InvokeVoidAsync("alert", $"Discord voice chat clear complete. See any notes below");

			}
			else
			{
				await jsr.InvokeVoidAsync("alert", "Error clearing voice chat in Discord.");
			}

			disableDiscordSetup = false;
			StateHasChanged();
		}

		private MarkupString CreateCompetitorLink(RankedScoreboardItem item)
		{
			// The name is HTML-encoded before it is placed in raw markup. For example, "A&B"
			// becomes "A&amp;B", so the text cannot add its own tags.
			var name = System.Net.WebUtility.HtmlEncode(item.Name);
			// Team items link to the team profile by CompetitorId; all other items link to the
			// user profile.
			if (item.isTeam)
			{
				return new MarkupString($"<a target='_blank' href='/TeamProfile?teamid={item.CompetitorId}'>{name}</a>");
			}
			return new MarkupString($"<a target='_blank' href='/Profile?userid={item.CompetitorId}'>{name}</a>");
		}

		/// <summary>
		/// Only the two handlers are removed. The shared connection itself is left running.
		/// </summary>
		public void Dispose()
		{
			scoresUpdatedHandler?.Dispose();
			discordStatusHandler?.Dispose();
		}

	}
}
