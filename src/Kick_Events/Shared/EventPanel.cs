/*
 * Renders one event as a Blazor panel, built by hand in BuildRenderTree rather than from markup.
 * While Event is null it shows a fixed skeleton; otherwise OpenPanel and RenderDetails open the
 * shared layout, a row of buttons follows based on the Show* flags, the event's timing and the
 * caller's teams or registration, and an attendance notice may follow beneath. Button clicks
 * mostly navigate to other pages with the event id in the query string, while UserConfirmed posts
 * a confirmation, updates the cached registration list and re-renders. OnInitializedAsync fills
 * the time zone label, API base address and signed-in user id that rendering later reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Kick_Events.Services;
using KickEventsDataTier.DTO;
using KickEventsDataTier.Enum;
using KickEventsDataTier.Models;
using KickEventsDataTier.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;

namespace Kick_Events.Shared
{
	/// <summary>
	/// Panel component whose parent supplies the event, the user's team and registration data, and
	/// which buttons are allowed to appear.
	/// </summary>
	public class EventPanel : ComponentBase
	{
		private const string PrimaryButtonClass = "btn btn-primary px-4 rounded-5 mx-1 my-2 col-lg-auto col-12";

		/// <summary>
		/// Disabled grey button used five times in the loading skeleton to reserve space for the
		/// real button row.
		/// </summary>
		private const string PlaceholderButton = "<button class=\"btn btn-secondary px-4 rounded-5 mx-1 my-2 col-lg-auto col-12 placeholder text-secondary\" disabled>------------</button>\n";

		/// <summary>
		/// Skeleton shown while Event is null, mirroring the nested container, logo column and
		/// details column that OpenPanel and RenderDetails build, with placeholder bars standing in
		/// for the text.
		/// </summary>
		private const string LoadingMarkup =
			"<div class=\"container d-flex align-items-center justify-content-center my-5\"><div class=\"row col-12\"><div class=\"container\"><div class=\"row medium-margin justify-content-start\">" +
			"<div class=\"col-12 rounded-5\" style=\"background-image: linear-gradient(rgba(0, 0, 0, 0.5), rgba(0, 0, 0, 0.5));\"><div class=\"row my-4\">" +
			"<div class=\"col-lg-3 my-3\"><img class=\"rounded-5 mx-auto\" src=\"/images/CALVIFEN-Logos/CALVIFEN.png\" height=\"auto\" width=\"100%\"></div>\n" +
			"<div class=\"col-lg-9\"><div class=\"mx-3\">" +
			"<div class=\"col-12 text-start\"><h1 class=\"short-hr-center placeholder-glow\"><span class=\"text-white card-title placeholder col-12\"></span></h1></div>\n" +
			"<br>\n" +
			"<div class><p class=\"placeholder-glow\">" +
			"<span class=\"text-white card-title placeholder col-2\"></span>\n" +
			"<span class=\"text-white card-title placeholder col-4\"></span>\n" +
			"<span class=\"text-white card-title placeholder col-3\"></span>\n" +
			"<span class=\"text-white card-title placeholder col-2\"></span>\n" +
			"<span class=\"text-white card-title placeholder col-6\"></span>\n" +
			"<span class=\"text-white card-title placeholder col-1\"></span>\n" +
			"<span class=\"text-white card-title placeholder col-2\"></span>\n" +
			"<span class=\"text-white card-title placeholder col-2\"></span>\n" +
			"<span class=\"text-white card-title placeholder col-1\"></span>\n" +
			"<span class=\"text-white card-title placeholder col-4\"></span>\n" +
			"<span class=\"text-white card-title placeholder col-5\"></span></p></div>\n" +
			"<br><br>\n" +
			PlaceholderButton +
			PlaceholderButton +
			PlaceholderButton +
			PlaceholderButton +
			PlaceholderButton +
			"</div></div></div></div></div></div></div></div>";

		[Inject]
		private CacheService cacheService { get; set; }
		[Inject]
		private IConfiguration Configuration { get; set; }
		[Inject]
		private HttpClient Http { get; set; }
		[Inject]
		private CustomAuthenticationStateProvider AuthenticationStateProvider { get; set; }
		[Inject]
		private NavigationManager NavigationManager { get; set; }

		[Inject]
		private IJSRuntime JSRuntime { get; set; }

		[Parameter]
		public Event Event { get; set; }
		[Parameter]
		public List<Team> OwnedTeams { get; set; }
		[Parameter]
		public List<Team> TeamsJoined { get; set; }
		[Parameter]
		public EventRegistrationDTO EventRegistration { get; set; }
		[Parameter]
		public bool ShowRegisterButton { get; set; }
		[Parameter]
		public bool ShowWatchButton { get; set; }
		[Parameter]
		public bool ShowSubmitResultsButton { get; set; }
		[Parameter]
		public bool ShowFollowButton { get; set; }
		[Parameter]
		public bool ShowRulesButton { get; set; }
		[Parameter]
		public bool ShowScoreboardButton { get; set; }
		[Parameter]
		public bool ShowRegisteredButton { get; set; }
		[Parameter]
		public bool ShowLFGButton { get; set; }

		/// <summary>
		/// Stays Guid.Empty unless OnInitializedAsync finds an authenticated user, and is then used
		/// in the overlay link and the registration cache key.
		/// </summary>
		private Guid userId = Guid.Empty;

		/// <summary>
		/// Read by the LFG button check, so it is false until OnInitializedAsync has finished.
		/// </summary>
		private bool isAuthenticated;

		private string APIUrl = string.Empty;

		/// <summary>
		/// Shown after the start time and replaced by the browser's zone name once the JS call in
		/// OnInitializedAsync returns.
		/// </summary>
		private string timeZoneName = "(Local Time)";

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			if (Event == null)
			{
				// Sequence 0 is used only by this early-return branch, so it never clashes with
				// the numbers used for the full panel.
				builder.AddMarkupContent(0, LoadingMarkup);
				return;
			}

			// If Tags is null the result is null and the label becomes empty; with tags "FPS" and
			// "Duo" it becomes "FPS | Duo". Each entry's Tag must be non-null.
			var tagNames = Event?.Tags?.Select(x => x.Tag.Name);
			var aggregatedTagNames = tagNames != null ? string.Join(" | ", tagNames) : string.Empty;

			// An event without an EventType gets a reduced panel: the logo has no size attributes,
			// and Watch is the only button possible. The EventType checks further down need this
			// early return.
			if (Event.EventType == null)
			{
				OpenPanel(builder, false);
				RenderDetails(builder, aggregatedTagNames);

				if (ShowWatchButton)
				{
					AddButton(builder, 60, PrimaryButtonClass, "Watch", () => WatchParty(Event));
				}

				// OpenPanel leaves six elements open and RenderDetails three, so nine closes bring
				// this branch back to the root.
				CloseElements(builder, 9);
				return;
			}

			OpenPanel(builder, true);
			RenderDetails(builder, aggregatedTagNames);

			//Competitors View Watch Party
			if (ShowWatchButton)
			{
				AddButton(builder, 61, PrimaryButtonClass, "Watch Party", () => WatchParty(Event));
			}

			//signup
			if (ShowRegisterButton)
			{
				// Signups close 24 hours before the start. An event 30 hours away shows Signup,
				// while one 10 hours away shows the disabled Signups Expired button instead.
				if (Event.StartDateTime > DateTime.Now.AddHours(24))
				{
					AddButton(builder, 62, PrimaryButtonClass, "Signup", () => Register(Event.Id));
				}
				else
				{
					builder.AddMarkupContent(63, "<button type=\"button\" class=\"btn btn-outline-secondary px-4 rounded-5 mx-1 my-2 col-lg-auto col-12\" disabled>Signups Expired</button>");
				}
			}

			//Rules
			if (ShowRulesButton)
			{
				AddButton(builder, 64, "btn btn-primary px-4  rounded-5 mx-1 my-2 col-lg-auto col-12", "Rules", () => ShowRules(Event.Id));
			}

			if (ShowScoreboardButton)
			{
				AddButton(builder, 65, PrimaryButtonClass, "Scoreboard", () => LoadScoreboard(Event));
			}

			if (ShowRegisteredButton)
			{
				AddButton(builder, 66, PrimaryButtonClass, "Registered", () => ShowRegistered(Event.Id));
			}

			if (ShowLFGButton)
			{
				// Both conditions are needed, so an anonymous user, or any user within 24 hours of
				// the start, gets the disabled LFG button.
				if (Event.StartDateTime > DateTime.Now.AddHours(24) && isAuthenticated)
				{
					AddButton(builder, 67, PrimaryButtonClass, "LFG", () => ShowLFG(Event.Id));
				}
				else
				{
					builder.AddMarkupContent(68, "<button type=\"button\" class=\"btn btn-outline-secondary px-4 rounded-5 mx-1 my-2 col-lg-auto col-12\" disabled>LFG</button>");
				}
			}

			//Submit Matchup Result which is Brackets and its owned team, not joined
			if (ShowSubmitResultsButton
				&& Event != null && Event.EventType != null && Event.EventType.EventStyle == EventStyleEnum.Brackets
				&& Event.EventType.AllowTeams && OwnedTeams != null && OwnedTeams.Any(x => x.Event != null && x.Event.Id == Event.Id)
				&& Event.StartDateTime <= DateTime.Now && !Event.EventCompleted)
			{
				// Passing false leaves out the type attribute, so these buttons take the browser's
				// default button type.
				AddButton(builder, 69, PrimaryButtonClass, "Submit Matchup Results", () => SubmitResults(Event), false);
			}

			//Submit Ranked result which is not brackets and is an individual confirmed registration
			if (ShowSubmitResultsButton
				&& Event != null && Event.EventType != null && Event.EventType.EventStyle == EventStyleEnum.Ranked
				&& !Event.EventType.AllowTeams && Event.StartDateTime <= DateTime.Now && !Event.EventCompleted
				&& EventRegistration != null && EventRegistration.IsConfirmed)
			{
				AddButton(builder, 70, PrimaryButtonClass, "Submit Results", () => SubmitResults(Event), false);
			}

			//Submit Ranked result which is not brackets and is a joined team
			if (ShowSubmitResultsButton
				&& Event != null && Event.EventType != null && Event.EventType.EventStyle == EventStyleEnum.Ranked
				&& Event.EventType.AllowTeams && TeamsJoined != null && TeamsJoined.Any(x => x.Event != null && x.Event.Id == Event.Id)
				&& Event.StartDateTime <= DateTime.Now && !Event.EventCompleted)
			{
				AddButton(builder, 71, PrimaryButtonClass, "Submit Results", () => SubmitResults(Event), false);
			}

			if (ShowFollowButton)
			{
				// Uses an inline JavaScript onclick instead of an EventCallback, so clicking it
				// does not go through the component.
				builder.AddMarkupContent(72, "<button class=\"btn btn-primary px-4 rounded-5 mx-1 my-2 col-lg-auto col-12\" onclick=\"window.open('https://kick.com/belrovo', '_blank');\">Follow</button>");
			}

			// Closes the three elements still open from RenderDetails plus the row div from
			// OpenPanel. The notices below then land inside the rounded panel column.
			CloseElements(builder, 4);

			// The three notice blocks depend on the registration: unconfirmed outside the confirm
			// window, unconfirmed inside it, and confirmed. So when EventRegistration is set
			// exactly one of them renders, and none does when it is null.
			if (Event != null && EventRegistration != null && !SharedUtils.IsConfirmWindow(Event.StartDateTime) && !EventRegistration.IsConfirmed)
			{
				builder.OpenElement(80, "div");
				builder.AddAttribute(81, "class", "row");
				builder.OpenElement(82, "div");
				builder.AddAttribute(83, "class", "col-12 bg-warning text-center row mx-0 rounded-bottom");
				builder.OpenElement(84, "p");
				builder.AddAttribute(85, "class", "fs-6 mt-3 mb-1 text-black");
				builder.AddContent(86, "Note: Registered competitors must confirm their attendance here between ");
				builder.AddContent(87, SharedUtils.GetConfirmationWindow(Event.StartDateTime));
				builder.AddContent(88, " in order to participate in the event.");
				builder.CloseElement();
				builder.OpenElement(89, "div");
				builder.AddAttribute(90, "class", "col-12");
				builder.OpenElement(91, "button");
				builder.AddAttribute(92, "type", "button");
				builder.AddAttribute(93, "class", "btn btn-outline-dark px-4 rounded-5 mx-1 mt-1 mb-2");
				builder.AddAttribute(94, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UserConfirmed(EventRegistration.Id)));
				// The button is rendered disabled here, so confirming is only possible from the
				// notice shown when IsConfirmWindow returns true.
				builder.AddAttribute(95, "disabled");
				builder.AddContent(96, "Confirm Attendance ");
				builder.CloseElement();
				// Closes the inner div, the coloured div and the row div opened by this block. The
				// paragraph and button were already closed above.
				CloseElements(builder, 3);
			}

			if (Event != null && EventRegistration != null && SharedUtils.IsConfirmWindow(Event.StartDateTime) && !EventRegistration.IsConfirmed)
			{
				builder.OpenElement(100, "div");
				builder.AddAttribute(101, "class", "row");
				builder.OpenElement(102, "div");
				builder.AddAttribute(103, "class", "col-12 bg-danger text-center row mx-0 rounded-bottom");
				builder.AddMarkupContent(104, "<p class=\"fs-6 mt-3 mb-1\">You need to confirm your attendance to be eligible to compete in this event!</p>\n");
				builder.OpenElement(105, "div");
				builder.AddAttribute(106, "class", "col-12");
				AddButton(builder, 107, "btn btn-primary px-4 rounded-5 mx-1 mt-1 mb-2", "Confirm Attendance", () => UserConfirmed(EventRegistration.Id));
				CloseElements(builder, 3);
			}

			if (Event != null && EventRegistration != null && EventRegistration.IsConfirmed)
			{
				builder.OpenElement(110, "div");
				builder.AddAttribute(111, "class", "row");
				builder.OpenElement(112, "div");
				builder.AddAttribute(113, "class", "col-12 bg-success text-center row mx-0 rounded-bottom");
				builder.AddMarkupContent(114, "<p class=\"fs-6 mt-3 mb-1\">Your attendance has been confirmed for this event! All team members must confirm their status to participate.\n<br>Click below to get your competitor overlay (Create a 1920x1080 broswer source, use the link below, and align the corners to your OBS preview.)</p>\n");
				builder.OpenElement(115, "div");
				builder.AddAttribute(116, "class", "col-12");
				builder.OpenElement(117, "a");
				builder.AddAttribute(118, "class", PrimaryButtonClass);
				builder.AddAttribute(119, "target", "_blank");
				// If no user was authenticated, accountId here is the empty Guid.
				builder.AddAttribute(120, "href", $"{APIUrl}/overlays/CompetitorOverlay.html?accountId={userId}&eventId={Event.Id}");
				builder.AddAttribute(121, "style", "text-decoration: none;");
				builder.AddContent(122, "Overlay");
				builder.CloseElement();
				CloseElements(builder, 3);
			}

			// Closes the five outer wrappers OpenPanel opened first, balancing the tree for this
			// branch.
			CloseElements(builder, 5);
		}

		/// <summary>
		/// Leaves six divs open for the caller to close, including the row that RenderDetails and
		/// the buttons go into. The logo image is skipped when EventLogoURL is null or empty.
		/// </summary>
		private void OpenPanel(RenderTreeBuilder builder, bool fullWidthLogo)
		{
			builder.OpenElement(1, "div");
			builder.AddAttribute(2, "class", "container d-flex align-items-center justify-content-center my-5");
			builder.OpenElement(3, "div");
			builder.AddAttribute(4, "class", "row col-12");
			builder.OpenElement(5, "div");
			builder.AddAttribute(6, "class", "container");
			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "class", "row medium-margin justify-content-start");
			builder.OpenElement(9, "div");
			builder.AddAttribute(10, "class", "col-12 rounded-5");
			builder.AddAttribute(11, "style", "background-image: linear-gradient(rgba(0, 0, 0, 0.5), rgba(0, 0, 0, 0.5));");
			builder.OpenElement(12, "div");
			builder.AddAttribute(13, "class", "row my-4");
			builder.OpenElement(14, "div");
			builder.AddAttribute(15, "class", "col-lg-3 my-3");
			if (!string.IsNullOrEmpty(Event.EventLogoURL))
			{
				builder.OpenElement(16, "img");
				builder.AddAttribute(17, "class", "rounded-5 mx-auto");
				builder.AddAttribute(18, "src", Event.EventLogoURL);
				if (fullWidthLogo)
				{
					builder.AddAttribute(19, "height", "auto");
					builder.AddAttribute(20, "width", "100%");
				}
				builder.AddAttribute(21, "data-src");
				builder.AddAttribute(22, "alt", "event thumbnail");
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.AddMarkupContent(23, "\n");
		}

		/// <summary>
		/// Leaves the col-lg-9 div, the paragraph and the mx-3 div open so that the caller's
		/// buttons are placed after the description. It uses sequence numbers 30–53, between the
		/// panel's 1–23 and the buttons' 60 and up.
		/// </summary>
		private void RenderDetails(RenderTreeBuilder builder, string aggregatedTagNames)
		{
			builder.OpenElement(30, "div");
			builder.AddAttribute(31, "class", "col-lg-9");
			builder.OpenElement(32, "p");
			builder.AddAttribute(33, "class");
			builder.OpenElement(34, "div");
			builder.AddAttribute(35, "class", "mx-3");
			builder.OpenElement(36, "div");
			builder.AddAttribute(37, "class", "col-12 text-start");
			builder.OpenElement(38, "h1");
			builder.AddAttribute(39, "class", "short-hr-center");
			builder.AddContent(40, Event.Name);
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(41, "\n");
			builder.OpenElement(42, "div");
			builder.AddAttribute(43, "class");
			// Formats the start time with the current culture's short date and time patterns, then
			// appends the zone label.
			builder.AddContent(44, $"{Event.StartDateTime.ToShortDateString()} {Event.StartDateTime.ToShortTimeString()} {timeZoneName}");
			builder.CloseElement();
			builder.AddMarkupContent(45, "\n");
			builder.OpenElement(46, "div");
			builder.AddAttribute(47, "class", "text-secondary");
			builder.AddContent(48, aggregatedTagNames);
			builder.CloseElement();
			builder.AddMarkupContent(49, "\n<br>\n");
			builder.OpenElement(50, "div");
			builder.AddAttribute(51, "class");
			builder.AddContent(52, Event.Description);
			builder.CloseElement();
			builder.AddMarkupContent(53, "\n<br>");
		}

		/// <summary>
		/// The region gives the button its own sequence numbers 0–4, so each caller only needs a
		/// distinct outer sequence, such as 60–71 or 107.
		/// </summary>
		private void AddButton(RenderTreeBuilder builder, int sequence, string cssClass, string text, Action onClick, bool isPlainButton = true)
		{
			builder.OpenRegion(sequence);
			builder.OpenElement(0, "button");
			if (isPlainButton)
			{
				builder.AddAttribute(1, "type", "button");
			}
			builder.AddAttribute(2, "class", cssClass);
			builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
			builder.AddContent(4, text);
			builder.CloseElement();
			builder.CloseRegion();
		}

		/// <summary>
		/// The count must match the number of elements still open, or the render tree ends up
		/// unbalanced.
		/// </summary>
		private static void CloseElements(RenderTreeBuilder builder, int count)
		{
			for (var i = 0; i < count; i++)
			{
				builder.CloseElement();
			}
		}

		protected override async Task OnInitializedAsync()
		{
			// Requires a page-level JavaScript function named getBrowserTimeZone. Until this call
			// completes, the first render shows the default label.
			timeZoneName = await JSRuntime.InvokeAsync<string>("getBrowserTimeZone");

			APIUrl = Configuration["APIBaseAddress"];

			var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
			var user = authState.User;


			if (user.Identity.IsAuthenticated)
			{
				isAuthenticated = true;

				// Requires a "jti" claim holding a Guid text. A missing claim makes .Value throw
				// on null, and a non-Guid value makes Guid.Parse throw FormatException.
				userId = Guid.Parse(user.Claims.FirstOrDefault(c => c.Type == "jti").Value);

				// Re-renders so the LFG button and the overlay link pick up the authentication
				// result.
				StateHasChanged();
			}
		}

		protected override Task OnParametersSetAsync()
		{
			StateHasChanged();
			return base.OnParametersSetAsync();
		}

		public void Register(Guid eventId)
		{
			NavigationManager.NavigateTo($"Register?eventid={eventId}");
		}

		/// <summary>
		/// Requires a non-null EventType. Brackets events go to the matchup page and every other
		/// style goes to the ranked page.
		/// </summary>
		private void SubmitResults(Event evt)
		{
			if (evt.EventType.EventStyle == EventStyleEnum.Brackets)
				NavigationManager.NavigateTo($"/SubmitResults?eventId={evt.Id}");
			else
				NavigationManager.NavigateTo($"/SubmitRankedResults?eventId={evt.Id}");
		}
		private void WatchParty(Event e)
		{
			NavigationManager.NavigateTo($"/Watch?eventId={e.Id}");
		}

		private void ShowRules(Guid Id)
		{
			NavigationManager.NavigateTo($"/Rules?eventId={Id}");
		}

		/// <summary>
		/// Uses the same split as SubmitResults: Brackets events go to the league scoreboard and
		/// all others to the plain scoreboard.
		/// </summary>
		private void LoadScoreboard(Event evt)
		{
			if (evt.EventType.EventStyle == EventStyleEnum.Brackets)
				NavigationManager.NavigateTo($"/LeagueScoreboard?eventId={evt.Id}");
			else
				NavigationManager.NavigateTo($"/Scoreboard?eventId={evt.Id}");
		}

		private void ShowRegistered(Guid Id)
		{
			NavigationManager.NavigateTo($"/Registered?eventId={Id}");
		}

		//Looking for team
		private void ShowLFG(Guid Id)
		{
			NavigationManager.NavigateTo($"/LFG?eventId={Id}");
		}

		public async void NavigateToBelroVoChannel()
		{
			// With the "_blank" target, the "open" identifier resolves to window.open and opens a
			// new tab.
			await JSRuntime.InvokeVoidAsync("open", "https://kick.com/belrovo", "_blank");
		}

		/// <summary>
		/// Posts with no body. On success it marks the registration confirmed in the per-account
		/// cached list, rewritten with a ten-minute lifetime, and on the bound EventRegistration.
		/// The re-render then swaps the unconfirmed notice for the confirmed one with the overlay
		/// link. On failure the response body is shown in an alert.
		/// </summary>
		private async void UserConfirmed(Guid er)
		{
			var response = await Http.PostAsync($"/EventRegistration/{er}/confirm", null);

			if (response.IsSuccessStatusCode)
			{
				var erDTOs = await cacheService.GetCacheItemAsync<List<EventRegistrationDTO>>($"eventregistration/account/{userId}");
				// The cache is only updated if the list is already cached and contains this
				// registration, so a cache miss leaves it empty.
				if (erDTOs != null)
				{
					if (erDTOs.Any(x => x.Id == er))
					{
						erDTOs.FirstOrDefault(x => x.Id == er).IsConfirmed = true;

						await cacheService.SetCacheItemAsync<List<EventRegistrationDTO>>($"eventregistration/account/{userId}", erDTOs, TimeSpan.FromMinutes(10));
					}
				}


				await JSRuntime.InvokeVoidAsync("alert", "You have confirmed your availability for the event. Thank you!");

				if (EventRegistration != null)
				{
					// This changes the object passed in by the parent, so the parent sees the
					// confirmation too without a new parameter value.
					EventRegistration.IsConfirmed = true;
				}

				StateHasChanged();
			}
			else
			{
				var errorMessage = await response.Content.ReadAsStringAsync();
				await JSRuntime.InvokeVoidAsync("alert", $"Unable to confirm event registration. {errorMessage}");
			}
		}
	}
}
