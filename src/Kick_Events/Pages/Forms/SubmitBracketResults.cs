/*
 * Blazor page, reachable only when signed in, that takes the post-match score for the signed-in
 * user's team in the current scoring round of an event whose id arrives in the query string.
 * OnInitializedAsync loads the account (cache first, then HTTP), the event, the user's game
 * account, the live event config and the team assignments for the config's scoring round, and
 * fills the fields that BuildRenderTree and SaveResults read. Blazor can render while those awaits
 * are pending, so the render code must cope with fields still at their defaults. SaveResults
 * copies that loaded state and the two bound scores into a LeaderboardResultsSubmission and posts
 * it.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Components.Authorization;
using System.Net.Http.Json;
using Microsoft.JSInterop;
using System.Text.Json;
using Kick_Events.Services;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using System.Security.Claims;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;

namespace Kick_Events.Pages.Forms
{

	[Authorize]
	[Route("/SubmitResults")]
	public class SubmitBracketResults : ComponentBase
	{

		/// <summary>
		/// Filled from the "eventId" query-string value; it stays Guid.Empty when the value is
		/// absent.
		/// </summary>
		[SupplyParameterFromQuery]
		[Parameter]
		public Guid eventId { get; set; }

		/// <summary>
		/// Starts as an empty Event because BuildRenderTree reads its logo, name and start time
		/// with no null check, and a render can happen before loading finishes.
		/// </summary>
		private Event theEvent {get;set;} = new Event();
		private LiveEventConfig eventConfig { get; set; } = new LiveEventConfig();
		private Account account { get; set; }
		/// <summary>
		/// Copied from the config's ScoringRound; 0 is treated as "not accepting submissions" and
		/// ends loading.
		/// </summary>
		private int submissionRound { get; set; }
		/// <summary>
		/// The highest match number the user's team has in submissionRound; 0 means no match was
		/// found.
		/// </summary>
		private int submissionMatch { get; set; }
		/// <summary>
		/// Only ProofURL is bound to the form; SaveResults sets every other field just before
		/// posting.
		/// </summary>
		private LeaderboardResultsSubmission leaderboardResultsSubmission = new LeaderboardResultsSubmission();

		/// <summary>
		/// Team at Position 0 of the user's match, or null when that slot has no assignment.
		/// </summary>
		private Team TeamA { get; set; }
		private int TeamAScore { get; set; }
		/// <summary>
		/// Team at Position 1 of the user's match, or null when that slot has no assignment.
		/// </summary>
		private Team TeamB { get; set; }
		private int TeamBScore { get; set; }
		
		/// <summary>
		/// Stays null when the event has no GameAccountType; the render reads it with ?. so the
		/// gamertag box is then empty.
		/// </summary>
		private UserGameAccount? userGameAccount { get; set; }
		
		protected override async Task OnInitializedAsync()
		{
			
			if (eventId == Guid.Empty)
			{
				NavigationManager.NavigateTo("/", forceLoad: false);
			}
			
			//get user
			var state = await authStateProvider.GetAuthenticationStateAsync();
			var user = state.User;
			
			if (user != null && user.Identity != null && user.Identity.IsAuthenticated)
			{
				
				// The account is cached under "/Account/me" for 10 minutes, so repeat visits skip
				// the HTTP call; a miss that the server also answers with null sends the user to
				// login.
				account = await cacheService.GetCacheItemAsync<Account>("/Account/me");
				if (account == null)
				{
					account = await Http.GetFromJsonAsync<Account>("/Account/me");
					if (account != null)
					{
						//cache
						await cacheService.SetCacheItemAsync("/Account/me", account, TimeSpan.FromMinutes(10));
					}
					else
					{
						NavigationManager.NavigateTo("/login", forceLoad: false);
						return;
					}
				}   
				
				//get details of event
				theEvent = await Http.GetFromJsonAsync<Event>("event/" + eventId);
				// A null or completed event goes home; an unknown one leaves the empty Event for
				// the render.
				if (theEvent == null || theEvent.EventCompleted == true)
				{
					theEvent ??= new Event();
					NavigationManager.NavigateTo("/",forceLoad:false);
					return;
				}
				// Ranked events are sent to the ranked submission page instead; bracket
				// results are only taken for other event styles.
				if (theEvent != null && theEvent.EventType != null && theEvent.EventType.EventStyle == KickEventsDataTier.Enum.EventStyleEnum.Ranked)
				{
					NavigationManager.NavigateTo($"/SubmitRankedResults?eventId={eventId}", forceLoad: false);
					return;
				}
				// Looked up by account id and the event's game account type; a null or partial
				// answer is replaced with a placeholder that has an empty name, so the page still
				// shows the account type with a blank gamertag.
				if (theEvent != null && theEvent.GameAccountType != null)
				{
					//get user game account
					userGameAccount = await Http.GetFromJsonAsync<UserGameAccount>($"/UserGameAccounts/user/{account.Id}/gameaccounttype/{theEvent.GameAccountType.Id}");
					if (userGameAccount == null || userGameAccount.Account == null || userGameAccount.GameAccountType == null)
					{
						userGameAccount = new UserGameAccount()
						{
							Account = account,
							GameAccountType = theEvent.GameAccountType,
							GameAccountName = string.Empty
						};
					}
				}
				
				//get event config
				LiveEventConfig? config = await Http.GetFromJsonAsync<LiveEventConfig>("LiveEventConfig/event/" + eventId);
				// No config for the event means submissions are closed: alert, go home and stop
				// before any team lookup.
				if (config != null)
				{
					eventConfig = config;
				}
				else
				{
					await JSR.InvokeVoidAsync("alert", "This event is not currently accepting score submissions.");
					NavigationManager.NavigateTo("/", forceLoad: false);
					return;
				}
				
				if (eventConfig != null)
				{
					submissionRound = eventConfig.ScoringRound;
				}
				
				// A scoring round of 0 gets the same alert and redirect as a missing config.
				if(eventConfig == null || submissionRound == 0)
				{
					await JSR.InvokeVoidAsync("alert", "This event is not currently accepting score submissions.");
					NavigationManager.NavigateTo("/", forceLoad: false);
					return;
				}
				
				//get user's current match
				List<TeamAssignment> teams = await Http.GetFromJsonAsync<List<TeamAssignment>>($"teamassignment/event/{eventId}/round/{submissionRound}");
				// Only assignments whose team is owned by the current account count, so a member
				// who is not the owner gets the "did not play" alert. If the owner's team appears
				// in matches 2 and 5 of the round, the descending order picks 5; with no rows
				// FirstOrDefault yields 0.
				int match = teams.Where(x => x.Event.Id == eventId && x.Round == submissionRound && x.Team.TeamOwner.Id == account.Id).OrderByDescending(p => p.Match).Select(p => p.Match).FirstOrDefault();
				if(match == 0)
				{
					await JSR.InvokeVoidAsync("alert", "Your team did not play this round.");
					NavigationManager.NavigateTo("/", forceLoad: false);
					return;
				}
				else
				{
					// TeamA and TeamB are then taken from this match by Position 0 and 1; either
					// can be null if its slot is empty.
					submissionMatch = match;
				}
				
				//Get team A
				TeamA = teams.Where(x => x.Event.Id == eventId && x.Round == submissionRound && x.Match == submissionMatch && x.Position == 0).Select(x => x.Team).FirstOrDefault();
				
				//Get team B
				TeamB = teams.Where(x => x.Event.Id == eventId && x.Round == submissionRound && x.Match == submissionMatch && x.Position == 1).Select(x => x.Team).FirstOrDefault();
				
				// Either slot of the match may be empty, or a team may have no owner loaded.
				Console.WriteLine("Team A: " + TeamA?.Name + ", Owner: " + TeamA?.TeamOwner?.PlatformUsername);
				Console.WriteLine("Team B: " + TeamB?.Name + ", Owner: " + TeamB?.TeamOwner?.PlatformUsername);
				
				
				
			}
			else
			{
				// Users who are not authenticated are sent to login and nothing is loaded.
				NavigationManager.NavigateTo("/login", forceLoad: false);
			}            
		}
		/// <summary>
		/// Injected services used by loading, posting and navigation; they are set before
		/// OnInitializedAsync runs.
		/// </summary>
		[Inject]
		private CacheService cacheService { get; set; }
		[Inject]
		private IConfiguration Configuration { set; get; }
		[Inject]
		private IJSRuntime JSR { get; set; }
		[Inject]
		HttpClient Http { get; set; }
		[Inject]
		private NavigationManager NavigationManager { get; set; }
		[Inject]
		private CustomAuthenticationStateProvider authStateProvider { get; set; }
		
		/// <summary>
		/// async void, run from the submit button's onclick callback. The only check is a non-empty
		/// ProofURL; scores left untouched are sent as 0, and TeamA or TeamB go out as null when
		/// their slot was empty. It relies on OnInitializedAsync having set theEvent, account,
		/// round and match.
		/// </summary>
		private async void SaveResults()
		{
			
			// make sure link is not empty
			if (string.IsNullOrEmpty(leaderboardResultsSubmission.ProofURL))
			{
				await JSR.InvokeVoidAsync("alert", "You must provide a URL to a clip showing proof of score. The clip should be approximately 15 seconds in length and include all required proof as defined in the event rules.");
				return;
			}


			
			// append data to submission
			leaderboardResultsSubmission.Event = theEvent;
			leaderboardResultsSubmission.SubmittedBy = account;
			// Uses the local clock of whatever process runs this component, not UTC.
			leaderboardResultsSubmission.SubmittedDateTime = DateTime.Now;
			leaderboardResultsSubmission.Round = submissionRound;
			leaderboardResultsSubmission.Match = submissionMatch;
			leaderboardResultsSubmission.TeamA = TeamA;
			leaderboardResultsSubmission.TeamAScore = TeamAScore;
			leaderboardResultsSubmission.TeamB = TeamB;
			leaderboardResultsSubmission.TeamBScore = TeamBScore;
			
			//submit results
			try
			{
				// A success status alerts and goes home. Any other status shows the reason phrase
				// and the response body. Exceptions thrown while sending or reading, such as
				// network failures, are caught below and shown as an alert, so they do not escape
				// the void method.
				var response = await Http.PostAsJsonAsync("LeaderboardSubmission",leaderboardResultsSubmission);
				if (response.IsSuccessStatusCode)
				{
					await JSR.InvokeVoidAsync("alert", "Results submitted successfully.");
					NavigationManager.NavigateTo("/", forceLoad: false);                
				}
				else
				{
					await JSR.InvokeVoidAsync("alert", "Error submitting results: " + response.ReasonPhrase + ", " + await response.Content.ReadAsStringAsync());
				}
			}
			catch (Exception e)
			{
				await JSR.InvokeVoidAsync("alert", "Error submitting results: " + e.Message);
			}
		}

		/// <summary>
		/// Hand-written render tree. Each sequence number is a fixed literal tied to its call site,
		/// which Blazor's diffing relies on; gaps in the numbering are harmless, but reusing a
		/// number for a different call would confuse the diff. Every OpenElement or OpenComponent
		/// needs a matching Close call in the same order.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			const string profileImageStyle = "border-radius: 50%; width: 140px; height: 140px; object-fit: cover;";

			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "container");
			builder.AddMarkupContent(2, "<br><br><br><br><br>");

			builder.OpenElement(3, "div");
			builder.AddAttribute(4, "class", "row medium-margin justify-content-center");
			builder.OpenElement(5, "div");
			builder.AddAttribute(6, "class", "col-md-10");

			//event card
			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "class", "games-portfolio mt-5");
			builder.OpenElement(9, "div");
			builder.AddAttribute(10, "class", "col-md-12 row game-card pc new");

			builder.OpenElement(11, "div");
			builder.AddAttribute(12, "class", "col-lg-12 col-xl-4 game-card-left px-0 py-0");
			builder.OpenElement(13, "div");
			builder.AddAttribute(14, "class", "aspect-ratio aspect-ratio-16x9");
			builder.OpenElement(15, "img");
			// Relies on theEvent never being null; both the field initializer and the ??= in
			// loading ensure that.
			builder.AddAttribute(16, "src", theEvent.EventLogoURL);
			builder.AddAttribute(17, "data-src");
			builder.AddAttribute(18, "class", "img-fluid aspect-ratio-content pt-3 ps-3");
			builder.AddAttribute(19, "alt", "event thumbnail");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(21, "div");
			builder.AddAttribute(22, "class", "col-lg-12 col-xl-8 game-card-right");
			builder.OpenElement(23, "h2");
			builder.AddAttribute(24, "class", "short-hr-left");
			builder.AddContent(25, theEvent.Name);
			builder.CloseElement();

			builder.OpenElement(27, "p");
			builder.AddAttribute(28, "class", "tags");
			builder.OpenElement(29, "span");
			builder.AddAttribute(30, "class", "subtle");
			// Date and time are formatted separately with the current culture's short patterns.
			builder.AddContent(31, theEvent.StartDateTime.ToShortDateString());
			builder.AddContent(32, " ");
			builder.AddContent(33, theEvent.StartDateTime.ToShortTimeString());
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(35, "p");
			builder.AddAttribute(36, "class", "tags");
			builder.OpenElement(37, "span");
			builder.AddAttribute(38, "class", "subtle");
			// A null Tags list gives an empty line, and a null Tag gives an empty entry. For tags
			// A, null and B the text is "A |  | B".
			builder.AddContent(39, string.Join(" | ", theEvent.Tags?.Select(x => x.Tag?.Name ?? string.Empty) ?? Enumerable.Empty<string>()));
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(41, "p");
			builder.AddAttribute(42, "class", "game-description");
			builder.AddContent(43, theEvent.Description);
			builder.CloseElement();

			builder.AddMarkupContent(44, "<div class=\"reviews\"></div><br><div class=\"d-flex justify-content-start\"></div>");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			//submission card
			builder.OpenElement(46, "div");
			builder.AddAttribute(47, "class", "job-card");
			builder.OpenElement(48, "div");
			builder.AddAttribute(49, "class", "justify-content-center text-center");
			builder.AddMarkupContent(50, "<h1>Post-Match Submission</h1><br>");

			builder.OpenElement(51, "p");
			builder.AddAttribute(52, "style", "font-size: 20px;");
			builder.AddContent(53, "Round: ");
			builder.AddContent(54, submissionRound);
			builder.CloseElement();
			builder.AddMarkupContent(55, "<br>");

			builder.OpenElement(56, "p");
			builder.AddAttribute(57, "style", "font-size: 20px;");
			builder.AddContent(58, "Match: ");
			builder.AddContent(59, submissionMatch);
			builder.CloseElement();
			builder.AddMarkupContent(60, "<br><br>");

			// With no profile picture URL, a fixed default image is written as raw markup;
			// otherwise an img element uses the account's URL with the same round style.
			if (string.IsNullOrEmpty(account?.ProfilePicURL))
			{
				builder.AddMarkupContent(61, "<img style=\"" + profileImageStyle + "\" src=\"images/DefaultProfile.png\">");
			}
			else
			{
				builder.OpenElement(62, "img");
				builder.AddAttribute(63, "style", profileImageStyle);
				builder.AddAttribute(64, "src", account.ProfilePicURL);
				builder.CloseElement();
			}

			builder.OpenElement(65, "h2");
			builder.AddAttribute(66, "class", "mt-3");
			builder.AddAttribute(67, "style", "font-size: 40px;");
			builder.AddContent(68, account?.PlatformUsername);
			builder.CloseElement();

			builder.OpenElement(70, "div");
			builder.AddAttribute(71, "class", "row");

			builder.OpenElement(72, "div");
			builder.AddAttribute(73, "class", "col-3 offset-3  mt-3");
			builder.AddMarkupContent(74, "<label for class=\"form-label\">Discord Username</label>");
			builder.OpenElement(75, "div");
			builder.AddAttribute(76, "class", "input-group");
			builder.OpenElement(77, "input");
			builder.AddAttribute(78, "class", "form-control bg-dark text-light border-0");
			builder.AddAttribute(79, "style", "text-align: center;");
			builder.AddAttribute(80, "type", "text");
			// Discord name and gamertag are shown disabled and read-only; nothing on the page
			// edits them.
			builder.AddAttribute(81, "value", account?.DiscordName);
			builder.AddAttribute(82, "disabled");
			builder.AddAttribute(83, "readonly");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(85, "div");
			builder.AddAttribute(86, "class", "col-3  mt-3");
			builder.OpenElement(87, "label");
			builder.AddAttribute(88, "for");
			builder.AddAttribute(89, "class", "form-label");
			// Produces "<account type name> Gamertag", or just " Gamertag" when the event has no
			// account type.
			if (theEvent != null && theEvent.GameAccountType != null)
			{
				builder.AddContent(90, theEvent.GameAccountType.Name);
			}
			builder.AddMarkupContent(91, " Gamertag");
			builder.CloseElement();
			builder.OpenElement(93, "div");
			builder.AddAttribute(94, "class", "input-group");
			builder.OpenElement(95, "input");
			builder.AddAttribute(96, "class", "form-control bg-dark text-light border-0");
			builder.AddAttribute(97, "style", "text-align: center;");
			builder.AddAttribute(98, "type", "text");
			builder.AddAttribute(99, "value", userGameAccount?.GameAccountName);
			builder.AddAttribute(100, "disabled");
			builder.AddAttribute(101, "readonly");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
			builder.CloseElement();

			//form
			builder.OpenElement(103, "div");
			builder.AddAttribute(104, "class", "row justify-content-center pt-5");
			builder.OpenElement(105, "div");
			builder.AddAttribute(106, "class", "col-10 justify-content-center text-center");
			builder.AddMarkupContent(107, "<h2 class>Form</h2>");

			builder.OpenElement(108, "div");
			builder.AddAttribute(109, "class", "accordion");
			builder.AddAttribute(110, "id", "accordionExample");

			//score input
			builder.OpenElement(111, "div");
			builder.AddAttribute(112, "class", "accordion-item");
			// The header button toggles #collapseOne through Bootstrap's data attributes;
			// data-bs-parent on each panel makes opening one panel close the others in
			// #accordionExample.
			builder.AddMarkupContent(113, "<h2 class=\"accordion-header\"><button class=\"accordion-button collapsed\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#collapseOne\" aria-expanded=\"false\" aria-controls=\"collapseOne\">Match Stat Input</button></h2>");
			builder.OpenElement(114, "div");
			builder.AddAttribute(115, "id", "collapseOne");
			builder.AddAttribute(116, "class", "accordion-collapse collapse");
			builder.AddAttribute(117, "data-bs-parent", "#accordionExample");
			builder.OpenElement(118, "div");
			builder.AddAttribute(119, "class", "accordion-body");
			builder.AddMarkupContent(120, "<label class=\"form-label mt-3\">Match Score Input</label>");

			builder.OpenElement(121, "div");
			builder.AddAttribute(122, "class", "input-group mb-3");
			builder.OpenElement(123, "div");
			builder.AddAttribute(124, "class", "input-group-text");
			builder.AddContent(125, TeamA?.Name);
			builder.CloseElement();
			// Value, ValueChanged and ValueExpression together give a two-way binding to
			// TeamAScore: typing calls the callback, which stores the number, and the next render
			// feeds it back as Value.
			builder.OpenComponent<InputNumber<int>>(127);
			builder.AddAttribute(128, "type", "text");
			builder.AddAttribute(129, "class", "form-control");
			builder.AddAttribute(130, "placeholder", "0");
			builder.AddAttribute(131, "Value", TeamAScore);
			// Creating the callback with this as receiver makes the component re-render after the
			// score changes.
			builder.AddAttribute(132, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => TeamAScore = value));
			builder.AddAttribute(133, "ValueExpression", (Expression<Func<int>>)(() => TeamAScore));
			builder.CloseComponent();
			builder.CloseElement();

			builder.OpenElement(135, "div");
			builder.AddAttribute(136, "class", "input-group mb-3");
			builder.OpenElement(137, "div");
			builder.AddAttribute(138, "class", "input-group-text");
			builder.AddContent(139, TeamB?.Name);
			builder.CloseElement();
			// Same binding pattern as Team A, writing TeamBScore, which SaveResults copies into
			// the submission.
			builder.OpenComponent<InputNumber<int>>(141);
			builder.AddAttribute(142, "type", "text");
			builder.AddAttribute(143, "class", "form-control");
			builder.AddAttribute(144, "placeholder", "0");
			builder.AddAttribute(145, "Value", TeamBScore);
			builder.AddAttribute(146, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => TeamBScore = value));
			builder.AddAttribute(147, "ValueExpression", (Expression<Func<int>>)(() => TeamBScore));
			builder.CloseComponent();
			builder.CloseElement();

			builder.AddMarkupContent(148, "<br>");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			//proof link
			builder.OpenElement(150, "div");
			builder.AddAttribute(151, "class", "accordion-item");
			builder.AddMarkupContent(152, "<h2 class=\"accordion-header\"><button class=\"accordion-button collapsed\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#collapseTwo\" aria-expanded=\"false\" aria-controls=\"collapseTwo\">Match Stat Verification Images</button></h2>");
			builder.OpenElement(153, "div");
			builder.AddAttribute(154, "id", "collapseTwo");
			builder.AddAttribute(155, "class", "accordion-collapse collapse");
			builder.AddAttribute(156, "data-bs-parent", "#accordionExample");
			builder.OpenElement(157, "div");
			builder.AddAttribute(158, "class", "accordion-body");
			builder.AddMarkupContent(159, "<label for class=\"form-label\">Provide a URL to a clip (15 sec.) showing proof of score.</label>");
			builder.OpenComponent<InputText>(160);
			// Binds straight to the submission object's ProofURL, which is the value SaveResults
			// checks for emptiness.
			builder.AddAttribute(161, "Value", leaderboardResultsSubmission.ProofURL);
			builder.AddAttribute(162, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => leaderboardResultsSubmission.ProofURL = value));
			builder.AddAttribute(163, "ValueExpression", (Expression<Func<string>>)(() => leaderboardResultsSubmission.ProofURL));
			builder.CloseComponent();
			builder.AddMarkupContent(164, "<br>");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			//acknowledgement
			builder.AddMarkupContent(166, "<div class=\"accordion-item\"><h2 class=\"accordion-header\"><button class=\"accordion-button collapsed\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#collapseThree\" aria-expanded=\"false\" aria-controls=\"collapseThree\">Acknowledgement</button></h2>"
				+ "<div id=\"collapseThree\" class=\"accordion-collapse collapse\" data-bs-parent=\"#accordionExample\"><div class=\"accordion-body\"><p>"
				+ "By submitting this form I acknowledge, that all submitted information is accurate and true. I understand that if I am found to be in violation of any of the rules or any submitted information is found to be innacurate, I will be subject to disqualification."
				+ "</p></div></div></div>");
			// Closes the accordion container opened with id accordionExample; the submit button
			// sits below it, inside the form column.
			builder.CloseElement();

			builder.OpenElement(168, "button");
			builder.AddAttribute(169, "class", "btn btn-primary px-4 mx-4 my-3 rounded-5 col-auto");
			// The method group has no parameters, so the click's MouseEventArgs is ignored; each
			// click starts a new SaveResults call.
			builder.AddAttribute(170, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveResults));
			builder.AddContent(171, "Submit Form");
			builder.CloseElement();

			// Closes, in order, the form column, the form row, the submission card, the col-md-10
			// column, the centered row and the outer container.
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}
	}
}
