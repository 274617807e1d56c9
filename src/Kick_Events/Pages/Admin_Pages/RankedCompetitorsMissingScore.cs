/*
 * Lists each registered competitor's score submission for every ranked match of one event, so an
 * admin can enter, edit or remove it. LoadData fetches the live event config and the event, and
 * leaves for the live admin page if either is missing. It then fetches the registrations with
 * accounts, the submissions and, for team events, the teams. These are merged into
 * competitorScores: an empty-Id placeholder for each competitor without a submission in a match,
 * and the stored submission otherwise. BuildRenderTree draws these rows with an editable raw-data
 * box, and UpdateScore and DeleteScore send a row to the server and then call LoadData to rebuild
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Kick_Events.Services;
using Kick_Events.Shared;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;

namespace Kick_Events.Pages.Admin_Pages
{
	[Route("/RankedCompetitorScores")]
	public class RankedCompetitorsMissingScore : ComponentBase
	{
		[Inject] private CacheService cacheService { get; set; }
		[Inject] private IJSRuntime jsr { get; set; }
		[Inject] private HubConnection hubConnection { get; set; }
		[Inject] private HttpClient Http { get; set; }
		[Inject] private CustomAuthenticationStateProvider authStateProvider { get; set; }
		[Inject] NavigationManager NavigationManager { get; set; }

		private LiveEventConfig? eventConfig;
		private List<EventRegistration>? registeredCompetitors;
		private List<Team>? teams;
		private Event? eventDetails;

		/// <summary>
		/// Rows shown in the table. The raw-data inputs write straight into these objects, so edits
		/// live here until Update is pressed and are dropped when LoadData replaces the list.
		/// </summary>
		private List<RankedEventResult> competitorScores = new List<RankedEventResult>();
		/// <summary>
		/// Holds every submission returned for the event, across all matches. It is only read while
		/// building competitorScores.
		/// </summary>
		private List<RankedEventResult> submittedScores = new List<RankedEventResult>();

		/// <summary>
		/// Filled from the eventId value in the query string of this route.
		/// </summary>
		[Parameter]
		[SupplyParameterFromQuery(Name = "eventId")]
		public Guid eventId { get; set; }

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.AddMarkupContent(0, "<br>\r\n<br>\r\n<br>\r\n<br>\r\n\r\n\r\n");
			builder.OpenElement(1, "div");
			builder.AddAttribute(2, "class", "container-fluid");
			builder.AddMarkupContent(3, "<div class=\"row heading tiny-margin\"><div class=\"col-md-auto\"><h1 class=\" slide-down\">RANKED COMPETITOR <span class=\"colored\">SCORES</span></h1></div>\r\n\t\t<div class=\"col\"><hr class=\" extend hr-base\"></div></div>\r\n\t");
			builder.OpenComponent<EventPanel>(4);
			builder.AddComponentParameter(5, "Event", eventDetails);
			builder.CloseComponent();
			builder.AddMarkupContent(6, "\r\n\t");
			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "class", "col-10 offset-1");
			builder.AddAttribute(9, "style", "background-color: #000;");
			builder.AddMarkupContent(10, "<div class=\"row heading tiny-margin justify-content-center pt-3\"><div class=\"col-md-auto\"><h1 style=\"font-size: 20px;\" class=\" slide-down\">COMPETITOR <span class=\"colored\">SCORES</span></h1></div></div>\r\n\t\t");
			builder.OpenElement(11, "div");
			builder.AddAttribute(12, "class", "col-12");
			builder.OpenElement(13, "table");
			builder.AddAttribute(14, "class", "table table-dark table-hover text-center");
			builder.AddMarkupContent(15, "<thead style=\"color: #fff; font-size: 20px; background-color: #333;\"><tr><th scope=\"col\">Match</th>\r\n\t\t\t\t\t\t<th scope=\"col\">Competitor</th>\r\n\t\t\t\t\t\t<th scope=\"col\">Team</th>\r\n\t\t\t\t\t\t<th scope=\"col\">Raw Data</th>\r\n\t\t\t\t\t\t<th scope=\"col\">Calculated Score</th>\r\n\t\t\t\t\t\t<th scope=\"col\">Approved</th>\r\n\t\t\t\t\t\t<th scope=\"col\">Controls</th></tr></thead>\r\n\t\t\t\t");
			builder.OpenElement(16, "tbody");
			builder.AddAttribute(17, "class", "table-group-divider");
			// Sorted by match, then team name, then player name. Within a match, rows without a
			// team come before teamed rows because null orders first.
			foreach (var competitorScore in competitorScores.OrderBy(x => x.Match).ThenBy(x => x.Team?.Name).ThenBy(x => x.Competitor.PlatformUsername))
			{
				builder.OpenElement(18, "tr");
				builder.AddAttribute(19, "class", "align-middle");
				builder.AddAttribute(20, "style", "color: #fff; border-block-color: #000; font-size: 18px; background-color: #555;");
				builder.OpenElement(21, "td");
				builder.AddContent(22, competitorScore.Match);
				builder.CloseElement();
				builder.AddMarkupContent(23, "\r\n\t\t\t\t\t\t\t");
				builder.OpenElement(24, "td");
				builder.AddContent(25, competitorScore.Competitor.PlatformUsername);
				builder.CloseElement();
				builder.AddMarkupContent(26, "\r\n\t\t\t\t\t\t\t");
				builder.OpenElement(27, "td");
				builder.AddContent(28, competitorScore.Team?.Name);
				builder.CloseElement();
				builder.AddMarkupContent(29, "\r\n\t\t\t\t\t\t\t");
				builder.OpenElement(30, "td");
				// The ValueChanged callback assigns the typed text to this row's
				// SubmittedResultsJson. Nothing is saved until Update is pressed.
				builder.OpenComponent<InputText>(31);
				builder.AddComponentParameter(32, "Value", competitorScore.SubmittedResultsJson);
				builder.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<string>(this, value => competitorScore.SubmittedResultsJson = value));
				builder.AddComponentParameter(34, "ValueExpression", (Expression<Func<string>>)(() => competitorScore.SubmittedResultsJson));
				builder.CloseComponent();
				builder.CloseElement();
				builder.AddMarkupContent(35, "\r\n\t\t\t\t\t\t\t");
				builder.OpenElement(36, "td");
				// The calculated score appears only once raw data exists, so placeholders and
				// cleared rows leave the cell blank rather than showing 0.
				if (!String.IsNullOrEmpty(competitorScore.SubmittedResultsJson))
				{
					builder.AddContent(37, competitorScore.CalculatedScore);
				}
				builder.CloseElement();
				builder.AddMarkupContent(38, "\r\n\t\t\t\t\t\t\t");
				builder.OpenElement(39, "td");
				builder.AddContent(40, competitorScore.IsApproved);
				builder.CloseElement();
				builder.AddMarkupContent(41, "\r\n\t\t\t\t\t\t\t");
				builder.OpenElement(42, "td");
				builder.AddAttribute(43, "class", "d-flex text-center justify-content-center");
				builder.OpenElement(44, "button");
				builder.AddAttribute(45, "class", "button-takedown");
				// Each lambda captures its own row object, so each button acts on the row it is
				// drawn in.
				builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UpdateScore(competitorScore)));
				builder.AddContent(47, "Update");
				builder.CloseElement();
				builder.OpenElement(48, "button");
				builder.AddAttribute(49, "class", "button-takedown");
				builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteScore(competitorScore)));
				builder.AddContent(51, "Delete");
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		protected override Task OnInitializedAsync()
		{
			// LoadData is async void and is not awaited, so initialization finishes at once. The
			// first render shows an empty table with no event, and the rows appear when LoadData
			// calls StateHasChanged.
			LoadData();
			return base.OnInitializedAsync();
		}

		private async void LoadData()
		{
			// The lists are cleared first, so a reload after Update or Delete rebuilds the rows
			// from server data instead of appending to the old ones.
			competitorScores = new List<RankedEventResult>();
			submittedScores = new List<RankedEventResult>();
			registeredCompetitors = null;

			try
			{
				eventConfig = await Http.GetFromJsonAsync<LiveEventConfig>($"liveeventconfig/event/{eventId}");
			}
			catch (HttpRequestException)
			{
				// A missing or unknown event answers with an error status, handled as no config.
				eventConfig = null;
			}
			// Without a live config for this event, the page navigates away to the live admin
			// page.
			if(eventConfig == null)
			{
				NavigationManager.NavigateTo("/Admin/Live");
				return;
			}

			try
			{
				eventDetails = await Http.GetFromJsonAsync<Event>($"event/{eventId}");
			}
			catch (HttpRequestException)
			{
				eventDetails = null;
			}
			// A failed or empty event lookup also sends the user to the live admin page, before
			// any registrations are fetched.
			if (eventDetails == null)
			{
				NavigationManager.NavigateTo("/Admin/Live");
				return;
			}

			// A null event type yields zero matches, so the loop below adds no rows.
			int totalMatches = eventDetails.EventType == null? 0 : eventDetails.EventType.RankedMatches;


			registeredCompetitors = await Http.GetFromJsonAsync<List<EventRegistration>>($"eventregistration/EventWithAccount/{eventId}");
			submittedScores = await Http.GetFromJsonAsync<List<RankedEventResult>>($"rankedsubmission/event/{eventId}") ?? new List<RankedEventResult>();

			for (int match = 1; match <= totalMatches; match++)
			{
				// Example: with 2 matches, registrants A, B and C, and submissions from A in match
				// 1 and B in match 2. Match 1 yields placeholders for B and C plus A's stored row,
				// and match 2 yields placeholders for A and C plus B's row.
				List<Guid> competitorsWithScores = submittedScores.Where(x => x.Match == match && x.Competitor != null).Select(x => x.Competitor?.Id ?? Guid.Empty).Distinct().ToList();
				List<EventRegistration> competitorsNotSubmitted = registeredCompetitors?.Where(x => x.Account != null && competitorsWithScores.Contains(x.Account.Id) == false).ToList() ?? new List<EventRegistration>();

				// For team events, teams are fetched inside the match loop, once per match.
				if(eventDetails.EventType != null && eventDetails.EventType.AllowTeams)
				{
					teams = await Http.GetFromJsonAsync<List<Team>>($"team/event/{eventId}");
				}

				foreach(var competitor in competitorsNotSubmitted)
				{
					Team? competitorTeam = null;

					if(teams != null)
					{
						competitorTeam = teams.FirstOrDefault(x => x.Members != null && x.Members.Any(y => y.AccountId == competitor.Account?.Id));
					}
					// Placeholders carry Guid.Empty as Id, which UpdateScore reads as "not yet
					// submitted". They start with a score of 0 and empty raw data.
					competitorScores.Add(new RankedEventResult() { Id = Guid.Empty, Match = match, Competitor = competitor.Account, Team = competitorTeam, CalculatedScore = 0, SubmittedResultsJson = String.Empty, Event = eventDetails });
				}


				foreach (var competitorId in competitorsWithScores)
				{
					// Only the first submission found for this competitor in this match is shown,
					// even if several exist.
					var submittedScoreDetails = submittedScores.FirstOrDefault(x => x.Match == match && x.Competitor?.Id == competitorId);

					if (submittedScoreDetails != null) competitorScores.Add(submittedScoreDetails);
				}
			}

			StateHasChanged();

		}

		private async Task UpdateScore(RankedEventResult scoreToUpdate)
		{
			// There are three paths. A placeholder row is created by POST after confirmation, a
			// stored row with cleared raw data is deleted, and any other row is re-read and
			// patched.
			if (scoreToUpdate.Id == Guid.Empty)
			{
				var create = await jsr.InvokeAsync<bool>("confirm", $"This competitor has not submitted a score. Would you like to submit a score on their behalf?");

				if(create)
				{
					var createScoreResult = await Http.PostAsJsonAsync<RankedEventResult>($"rankedsubmission", scoreToUpdate);

					if (createScoreResult.IsSuccessStatusCode)
					{
						await jsr.InvokeVoidAsync("alert", $"Successfully updated for {scoreToUpdate.Competitor.PlatformUsername}: {scoreToUpdate.SubmittedResultsJson}");
					}
					else
					{
						await jsr.InvokeVoidAsync("alert", $"Failed to update for {scoreToUpdate.Competitor.PlatformUsername}: {scoreToUpdate.SubmittedResultsJson}");
					}


				}

				else
				{
					// Declining returns before the reload, so the typed text stays in the box.
					return;
				}


			}

			else if (string.IsNullOrEmpty(scoreToUpdate.SubmittedResultsJson))
			{
				// Clearing the raw data of a stored submission deletes it with no confirmation or
				// alert.
				await Http.DeleteAsync($"rankedsubmission/{scoreToUpdate.Id}");
			}

			else
			{
				// The stored record is fetched again and only its raw data is replaced. The other
				// fields sent by PATCH therefore come from the server copy, not the table row.
				var result = await Http.GetFromJsonAsync<RankedEventResult>($"rankedsubmission/{scoreToUpdate.Id}");
				

				if (result != null)
				{

					result.SubmittedResultsJson = scoreToUpdate.SubmittedResultsJson;

					var updateResult = await Http.PatchAsJsonAsync<RankedEventResult>($"rankedsubmission", result);

					if (updateResult.IsSuccessStatusCode)
					{
						await jsr.InvokeVoidAsync("alert", $"Successfully updated for {scoreToUpdate.Competitor.PlatformUsername}: {scoreToUpdate.SubmittedResultsJson}");
					}

					else
					{
						await jsr.InvokeVoidAsync("alert", $"Failed to update for {scoreToUpdate.Competitor.PlatformUsername}: {scoreToUpdate.SubmittedResultsJson}");
					}

					Console.WriteLine($"Updated submission for {scoreToUpdate.Competitor.PlatformUsername}: {scoreToUpdate.SubmittedResultsJson}");

				}
			}

			// LoadData is not awaited here. The reload finishes in the background and re-renders
			// the page, discarding unsaved edits in other rows.
			LoadData();

		}

		private async Task DeleteScore(RankedEventResult scoreToDelete)
		{
			// Deletes by the row's Id without asking for confirmation. The alert then reports the
			// outcome.
			var deleteResult = await Http.DeleteAsync($"rankedsubmission/{scoreToDelete.Id}");
			if (deleteResult.IsSuccessStatusCode)
			{
				await jsr.InvokeVoidAsync("alert", $"Deleted submission for {scoreToDelete.Competitor.PlatformUsername}: {scoreToDelete.SubmittedResultsJson}");
			}

			else
			{
				await jsr.InvokeVoidAsync("alert", $"Failed to delete for {scoreToDelete.Competitor.PlatformUsername}: {scoreToDelete.SubmittedResultsJson}");
			}

			LoadData();
		}
	}
}
