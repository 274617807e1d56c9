/*
 * Shows a league bracket scoreboard for the event whose id comes from the eventId query string.
 * OnInitializedAsync reads the authentication state, registers a handler for the
 * "SubmittedScoresUpdated" hub message, and starts the shared hub connection when the user is
 * signed in and it is disconnected. It then starts LoadData, which fills the event, team,
 * assignment and result fields over HTTP and asks for a re-render. BuildRenderTree draws from
 * those fields: a placeholder until the event is loaded, then one column per round holding a
 * LeagueMatchup for each match. Every hub update reruns LoadData, and Dispose removes the handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;
using Kick_Events.Shared;
using KickEventsDataTier.DTO;
using KickEventsDataTier.Enum;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;

namespace Kick_Events.Pages.Scoreboards
{
    [Route("/LeagueScoreboard")]
    public class LeagueScoreboard : ComponentBase, IDisposable
    {



		[Inject] IJSRuntime jsr { get; set; }
		/// <summary>
		/// The connection is injected and shared, so this page never stops it; it only adds and
		/// removes its own handler.
		/// </summary>
		[Inject] HubConnection hubConnection { get; set; }
		[Inject] HttpClient Http { get; set; }
		[Inject]
		CustomAuthenticationStateProvider authStateProvider { get; set; }
		[Inject] NavigationManager NavigationManager { get; set; }
		[Parameter, SupplyParameterFromQuery(Name = "eventId")]
		public Guid eventId { get; set; }

		/// <summary>
		/// The 8 is never rendered from, because rounds stays 0 until LoadData replaces this with
		/// the event type's team count.
		/// </summary>
		private int totalTeams = 8; // Replace as necessary for your event
		private List<Team> teams = new List<Team>();
		private List<TeamAssignment> teamAssignments = new List<TeamAssignment>();
		private List<LeaderboardResult> matchResults = new List<LeaderboardResult>();
		/// <summary>
		/// Stays an empty DTO for anonymous users or when the registration lookup returns an empty
		/// body, and is passed to EventPanel as is.
		/// </summary>
		EventRegistrationDTO eventRegistration = new EventRegistrationDTO();
		private int rounds;
		private Event theEvent;
		/// <summary>
		/// Remains null for users who are not signed in, and EventPanel receives that null.
		/// </summary>
		private List<Team> ownedTeams;
		private ClaimsPrincipal user;
		/// <summary>
		/// Subscription returned by hubConnection.On, kept so that Dispose can unregister the
		/// handler.
		/// </summary>
		private IDisposable scoresUpdatedHandler;



		/// <summary>
		/// Sequence numbers are fixed per source position, and loop bodies reuse the same numbers
		/// on each pass, which Blazor's diffing expects.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<PageTitle>(0);
			builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "CALVIFEN | League Scoreboard")));
			builder.CloseComponent();
			builder.AddMarkupContent(3, "\r\n\r\n<br>\r\n<br>\r\n<br>\r\n<br>");

			// theEvent stays null if the event is missing or the load fails, so the placeholder
			// keeps showing in those cases.
			if (theEvent != null)
			{
				builder.OpenComponent<EventPanel>(4);
				builder.AddComponentParameter(5, "Event", theEvent);
				builder.AddComponentParameter(6, "OwnedTeams", ownedTeams);
				builder.AddComponentParameter(7, "EventRegistration", eventRegistration);
				builder.AddComponentParameter(8, "ShowWatchButton", true);
				builder.AddComponentParameter(9, "ShowFollowButton", true);
				builder.AddComponentParameter(10, "ShowSubmitResultsButton", true);
				builder.CloseComponent();
				builder.AddMarkupContent(11, "\r\n\t<br>");
			}
			else
			{
				// Loading placeholder shown until the event has been retrieved
				builder.AddMarkupContent(12, "<div class=\"container d-flex align-items-center justify-content-center my-5\"><div class=\"row col-12\"><div class=\"container\"><div class=\"row medium-margin justify-content-start\"><div class=\"col-12 rounded-5\" style=\"background-image: linear-gradient(rgba(0, 0, 0, 0.5), rgba(0, 0, 0, 0.5));\"><div class=\"row my-4\"><div class=\"col-lg-3 my-3\"><img class=\"rounded-5 mx-auto\" src=\"/images/CALVIFEN-Logos/CALVIFEN.png\" height=\"auto\" width=\"100%\"></div>\r\n\r\n\t\t\t\t\t\t\t<div class=\"col-lg-9\"><div class=\"mx-3\"><div class=\"col-12 text-start\"><h1 class=\"short-hr-center placeholder-glow\"><span class=\"text-white card-title placeholder col-12\"></span></h1></div>\r\n\r\n\t\t\t\t\t\t\t\t\t<br>\r\n\r\n\t\t\t\t\t\t\t\t\t\r\n\t\t\t\t\t\t\t\t\t<div class><p class=\"placeholder-glow\"><span class=\"text-white card-title placeholder col-2\"></span>\r\n\t\t\t\t\t\t\t\t\t\t\t<span class=\"text-white card-title placeholder col-4\"></span>\r\n\t\t\t\t\t\t\t\t\t\t\t<span class=\"text-white card-title placeholder col-3\"></span>\r\n\t\t\t\t\t\t\t\t\t\t\t<span class=\"text-white card-title placeholder col-2\"></span>\r\n\t\t\t\t\t\t\t\t\t\t\t<span class=\"text-white card-title placeholder col-6\"></span>\r\n\t\t\t\t\t\t\t\t\t\t\t<span class=\"text-white card-title placeholder col-1\"></span>\r\n\t\t\t\t\t\t\t\t\t\t\t<span class=\"text-white card-title placeholder col-2\"></span>\r\n\t\t\t\t\t\t\t\t\t\t\t<span class=\"text-white card-title placeholder col-2\"></span>\r\n\t\t\t\t\t\t\t\t\t\t\t<span class=\"text-white card-title placeholder col-1\"></span>\r\n\t\t\t\t\t\t\t\t\t\t\t<span class=\"text-white card-title placeholder col-4\"></span>\r\n\t\t\t\t\t\t\t\t\t\t\t<span class=\"text-white card-title placeholder col-5\"></span></p></div>\r\n\r\n\t\t\t\t\t\t\t\t\t<br><br>\r\n\r\n\t\t\t\t\t\t\t\t\t\r\n\t\t\t\t\t\t\t\t\t<button class=\"btn btn-secondary px-4 rounded-5 mx-1 my-2 col-lg-auto col-12 placeholder text-secondary\" disabled>------------</button>\r\n\t\t\t\t\t\t\t\t\t<button class=\"btn btn-secondary px-4 rounded-5 mx-1 my-2 col-lg-auto col-12 placeholder text-secondary\" disabled>------------</button>\r\n\t\t\t\t\t\t\t\t\t<button class=\"btn btn-secondary px-4 rounded-5 mx-1 my-2 col-lg-auto col-12 placeholder text-secondary\" disabled>------------</button>\r\n\t\t\t\t\t\t\t\t\t<button class=\"btn btn-secondary px-4 rounded-5 mx-1 my-2 col-lg-auto col-12 placeholder text-secondary\" disabled>------------</button>\r\n\t\t\t\t\t\t\t\t\t<button class=\"btn btn-secondary px-4 rounded-5 mx-1 my-2 col-lg-auto col-12 placeholder text-secondary\" disabled>------------</button></div></div></div></div></div></div></div></div>");
			}

			builder.AddMarkupContent(13, "<div class=\"container-fluid\"><div class=\"row medium-margin justify-content-center\"><div id=\"games\" class=\"col-md-12\"><a href=\"games\"></a>\r\n\t\t\t<div class=\"row heading tiny-margin justify-content-center text-center\"><div class=\"col-md-auto\"><h1 class=\" slide-down mb-5\">League Scoreboard</h1></div></div></div></div></div>\r\n\r\n\r\n\r\n");

			builder.OpenElement(14, "div");
			builder.AddAttribute(15, "class", "container-fluid col-12 bg-black");

			// Round headings for large screens
			builder.OpenElement(16, "div");
			builder.AddAttribute(17, "class", "row");
			// One heading per round, visible only on large screens; with 8 teams, rounds is 3 and
			// three col-lg-3 headings are drawn.
			for (int headingRound = 1; headingRound <= rounds; headingRound++)
			{
				builder.OpenElement(18, "div");
				builder.AddAttribute(19, "class", "col-lg-3 d-none d-lg-block bg-secondary border-end border-dark border-2 text-center");
				builder.OpenElement(20, "p");
				builder.AddAttribute(21, "class", "my-1");
				builder.AddContent(22, "Round ");
				builder.AddContent(23, headingRound);
				builder.CloseElement();
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.AddMarkupContent(24, "\r\n\r\n\r\n\t");

			// One column of matchups per round
			builder.OpenElement(25, "div");
			builder.AddAttribute(26, "class", "row align-items-center");
			for (int round = 1; round <= rounds; round++)
			{
				builder.OpenElement(27, "div");
				builder.AddAttribute(28, "class", "col-lg-3 bg-black d-flex flex-column justify-content-center");
				builder.OpenElement(29, "div");
				builder.AddAttribute(30, "class", "col-lg-12");

				builder.OpenElement(31, "div");
				// Small-screen copy of the round heading, placed inside each round column and
				// hidden from lg upward.
				builder.AddAttribute(32, "class", "col-lg-3 d-lg-none bg-success border-end border-dark border-2 text-center");
				builder.OpenElement(33, "p");
				builder.AddAttribute(34, "class", "my-1");
				builder.AddContent(35, "Round ");
				builder.AddContent(36, round);
				builder.CloseElement();
				builder.CloseElement();

				// Match count per round comes from GetTeamsForRound: with 8 teams, round 1 draws 4
				// matchups, round 2 draws 2 and round 3 draws 1.
				for (int match = 1; match <= GetTeamsForRound(round); match++)
				{
					builder.OpenComponent<LeagueMatchup>(37);
					// Every matchup gets the same full lists together with its round and match
					// numbers, with EditMode off.
					builder.AddComponentParameter(38, "TheEvent", theEvent);
					builder.AddComponentParameter(39, "Round", round);
					builder.AddComponentParameter(40, "Match", match);
					builder.AddComponentParameter(41, "EditMode", false);
					builder.AddComponentParameter(42, "TeamAssignments", teamAssignments);
					builder.AddComponentParameter(43, "EventTeams", teams);
					builder.AddComponentParameter(44, "Results", matchResults);
					builder.CloseComponent();
				}

				builder.AddMarkupContent(45, "<div class=\"col d-block d-sm-none my-5\"><hr class=\" extend hr-base\"></div>");
				builder.CloseElement();
				builder.CloseElement();
			}
			builder.CloseElement();

			builder.CloseElement();
			builder.AddMarkupContent(46, "\r\n\r\n<br>\r\n<br>\r\n<br>\r\n<br>\r\n\r\n\r\n<div class=\"container\"></div>\r\n\r\n\r\n\r\n<br>\r\n<br>\r\n<br>\r\n<br>\r\n<br>\r\n<br>");
		}

		protected override async Task OnInitializedAsync()
		{


			try
			{
				var authState = await authStateProvider.GetAuthenticationStateAsync();
				user = authState.User;


				// The handler is registered before StartAsync so that no update arriving right
				// after the connection opens is missed. The connection is shared, so Dispose
				// removes the handler when the page goes away.
				scoresUpdatedHandler = hubConnection.On("SubmittedScoresUpdated", () =>
				{
					// Handle the update event
					Console.WriteLine("SubmittedScoresUpdated event received.");
					LoadData();
				});

				// Anonymous viewers still get the handler registered, but this page does not start
				// the connection for them.
				if (user.Identity is not null && user.Identity.IsAuthenticated
			&& hubConnection.State == HubConnectionState.Disconnected)
				{
					await hubConnection.StartAsync();
				}
			}
			catch (Exception e)
			{
				// Authentication or hub failures are only logged, so loading continues below.
				Console.WriteLine(e.Message);
			}

			// Not awaited, so OnInitializedAsync returns before the data arrives. The first
			// render therefore shows the loading placeholder and zero rounds until
			// StateHasChanged runs. A hub that cannot start does not stop the load.
			LoadData();


		}

		/// <summary>
		/// As an async void method, its callers cannot await it. Every exception is caught here and
		/// shown as a browser alert. It runs once from initialization and again for each hub
		/// update, each run overwriting the fields.
		/// </summary>
		async void LoadData()
		{
			try
			{
				// Call the API to retrieve bracket data
				theEvent = await Http.GetFromJsonAsync<Event>($"event/{eventId}");
				// A null event shows an alert and leaves every field as it was.
				if (theEvent == null)
				{
					await jsr.InvokeVoidAsync("alert", "Event not found.");
					// Handle the case when the event is not found
					return;
				}
				// Ranked events use the ranked scoreboard, so the page leaves before
				// loading any team or result data.
				if (theEvent.EventType.EventStyle == EventStyleEnum.Ranked)
				{
					NavigationManager.NavigateTo($"/scoreboard?eventId={eventId}");
					return;
				}


				if (user.Identity.IsAuthenticated)
				{
					// The "jti" claim value is parsed as the account Guid; a missing claim or a
					// value that is not a Guid throws, and the outer catch turns that into the
					// alert.
					var userIdClaim = user.Claims.FirstOrDefault(c => c.Type == "jti");
					var userId = new Guid(userIdClaim.Value);

					ownedTeams = await Http.GetFromJsonAsync<List<Team>>("team/owned");

					// Read as a string so that an empty response can be told apart and skipped;
					// non-empty JSON is matched to properties case-insensitively.
					var registrationResponse = await Http.GetStringAsync($"EventRegistration/Account/{userId}/Event/{eventId}");

					if (!string.IsNullOrEmpty(registrationResponse))
					{
						eventRegistration = JsonSerializer.Deserialize<EventRegistrationDTO>(registrationResponse, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

					}

				}

				totalTeams = theEvent.EventType.NumberOfTeams;
				// The round count is log base 2 of the team count, truncated by the cast: 8 gives
				// 3, 16 gives 4, and 12 (about 3.58) gives 3.
				rounds = (int)Math.Log(totalTeams, 2);
				// parse data into bracket initializing components
				teamAssignments = await Http.GetFromJsonAsync<List<TeamAssignment>>($"TeamAssignment/event/{eventId}");


				teams = await Http.GetFromJsonAsync<List<Team>>($"Team/event/{eventId}");

				matchResults = await Http.GetFromJsonAsync<List<LeaderboardResult>>($"LeaderboardResult/event/{eventId}");

				// Needed because the lifecycle does not await LoadData, so Blazor will not
				// re-render by itself once the data arrives.
				StateHasChanged();
			}
			catch (Exception)
			{
				// Fields assigned before the failure keep their new values, so the event may show
				// while the team and result lists are older.
				await jsr.InvokeVoidAsync("alert", "Unable to get event score details at this time. Please try again later.");
				// Handle API call errors
			}

		}




		private int GetTeamsForRound(int round)
		{

			// Integer division of the team count by 2^round: 8 teams in round 2 gives 8 / 4 = 2,
			// and 12 teams in round 3 gives 12 / 8 = 1.
			return totalTeams / (int)Math.Pow(2, round);
		}

		private void SubmitResults(Guid Id)
		{
			// Sends the user to the result submission page for the given event id.
			NavigationManager.NavigateTo($"/SubmitResults?eventId={Id}");
		}

		private void WatchParty(Event e)
		{


			// Opens the watch page for the given event.
			NavigationManager.NavigateTo($"/Watch?eventId={e.Id}");

		}

		public void Dispose()
		{
			// Null-conditional, because the handler is never assigned if an exception is thrown
			// before hubConnection.On runs.
			scoresUpdatedHandler?.Dispose();
		}


    }
}
