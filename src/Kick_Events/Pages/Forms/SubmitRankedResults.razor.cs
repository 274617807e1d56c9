/*
 * Lets a signed-in user submit scores for a ranked event. On load the page works out the
 * submitting account, the event, the user's game account, an optional team, the live scoring round
 * and the event type's ranked fields. If any required piece is missing, it shows an alert and
 * navigates away. The fields seed userProvidedResults with a zero per field name, UpdateInputValue
 * overwrites entries as the user types, and SaveResults validates, serializes the dictionary onto
 * rankedEventResult and posts it. All state lives in the component's fields, so SaveResults relies
 * on OnInitializedAsync having populated them.
 */
using Blazored.LocalStorage;
using KickEventsDataTier.Enum;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using System.Globalization;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using Kick_Events.Services;

namespace Kick_Events.Pages.Forms
{
	[Authorize]
    [Route("/SubmitRankedResults")]
    public partial class SubmitRankedResults : ComponentBase
	{
		/// <summary>
		/// Read from the query string; an empty Guid sends the user to the home page.
		/// </summary>
		[Parameter, SupplyParameterFromQuery]
		public Guid eventId { get; set; }

		/// <summary>
		/// Used only when the current user is in the Admin role and the value is neither null nor
		/// empty; otherwise the signed-in user's own account is loaded.
		/// </summary>
		[Parameter, SupplyParameterFromQuery]
		public Guid? accountId { get; set; } = Guid.Empty;

		private Account account { get; set; }

		private Event theEvent { get; set; }

		private Team team { get; set; }

        private List<RankedEventTypeResultFields> rankedFieldsForEvent { get; set; }

		private LiveEventConfig eventConfig { get; set; } = new LiveEventConfig();

		/// <summary>
		/// Copied from the live config's ScoringRound; zero means submissions are closed, and the
		/// value becomes the result's Match.
		/// </summary>
		private int submissionMatch { get; set; }

		private UserGameAccount userGameAccount { get; set; }

		/// <summary>
		/// ProofUrl must be non-empty before SaveResults posts; Match, Event, Competitor, Team,
		/// DateSubmitted and SubmittedResultsJson are filled in by SaveResults.
		/// </summary>
		private RankedEventResult rankedEventResult = new RankedEventResult();

		/// <summary>
		/// Keyed by ranked field name and serialized unchanged into SubmittedResultsJson, so a
		/// field named A holding 3 produces {"A":3}.
		/// </summary>
		private Dictionary<string, decimal> userProvidedResults = new Dictionary<string, decimal>();


		protected override async Task OnInitializedAsync()
		{
            if (eventId == Guid.Empty)
            {
                NavigationManager.NavigateTo("/");
            }

            var state = await authStateProvider.GetAuthenticationStateAsync();

			if (state.User is { Identity.IsAuthenticated: true } user)
			{
				// If the user is an admin, check if the account ID is provided.
				if (user.IsInRole("Admin") && accountId != null && accountId != Guid.Empty)
				{
					account = await Http.GetFromJsonAsync<Account>($"account/{accountId}");
					if (account == null)
					{
						await JSR.InvokeVoidAsync("alert", "Unable to find account for submission.");
						NavigationManager.NavigateTo("/");
						return;
					}
				}
				else
				{
					// The cache is tried first; on a miss the account is fetched and cached for
					// ten minutes, and if both come back null the user is sent to login.
					account = await cacheService.GetCacheItemAsync<Account>("/Account/me");
					if (account == null)
					{
						account = await Http.GetFromJsonAsync<Account>("/Account/me");
						if (account != null)
						{
							await cacheService.SetCacheItemAsync("/Account/me", account, TimeSpan.FromMinutes(10));
						}
						else
						{
							NavigationManager.NavigateTo("/login");
							return;
						}
					}
				}

                theEvent = await Http.GetFromJsonAsync<Event>("event/" + eventId.ToString());
				// Completed events and events without a type are rejected silently, before the
				// ranked-style check that does alert.
				if (theEvent == null || theEvent.EventCompleted || theEvent.EventType == null)
				{
					NavigationManager.NavigateTo("/");
					return;
				}
				else
				{
					if (theEvent.EventType.EventStyle != EventStyleEnum.Ranked)
					{
						await JSR.InvokeVoidAsync("alert", "This event specified is not a ranked event.");
                        NavigationManager.NavigateTo("/");
                        return;
					}
				}

				// The game-account lookup runs only when the event has a GameAccountType; an empty
				// or incomplete answer is replaced by a placeholder with an empty GameAccountName.
				if (account != null && theEvent != null && theEvent.GameAccountType != null)
				{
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

				// For team events, membership is required; any exception from the request,
				// including the HttpRequestException GetFromJsonAsync throws on a non-success
				// status, also sends the user home.
				if (theEvent.EventType.AllowTeams)
				{
					try
					{
						var joinedTeam = await Http.GetFromJsonAsync<Team>("team/joined/" + account.Id + "/event/" + theEvent.Id);
						if (joinedTeam != null)
						{
							team = joinedTeam;
						}
						else
						{
							await JSR.InvokeVoidAsync("alert", "You must be a member of a team to submit results for this event.");
							NavigationManager.NavigateTo("/");
							return;
						}
					}
					catch (Exception e)
					{
						await JSR.InvokeVoidAsync("alert", "Error getting team information. Unable to submit scoring for event for the team. Error: " + e.Message);
						NavigationManager.NavigateTo("/");
						return;
					}
				}

				// We also have to confirm if we should even be accepting scoring from the user.
				var liveConfig = await Http.GetFromJsonAsync<LiveEventConfig>("LiveEventConfig/event/" + this.eventId);
				if (liveConfig != null)
				{
					eventConfig = liveConfig;
				}
				else
				{
					await JSR.InvokeVoidAsync("alert", "This event is not currently accepting score submissions.");
					NavigationManager.NavigateTo("/");
					return;
				}

				if (eventConfig != null)
				{
					submissionMatch = eventConfig.ScoringRound;
				}

				// A missing config or a scoring round of zero both mean the event is not accepting
				// scores.
				if (eventConfig == null || submissionMatch == 0)
				{
					await JSR.InvokeVoidAsync("alert", "This event is not currently accepting score submissions.");
					NavigationManager.NavigateTo("/");
					return;
				}

				// A null field list is treated as empty so the seeding and validation loops still
				// run.
				var rankedFields = await Http.GetFromJsonAsync<List<RankedEventTypeResultFields>>("EventType/" + theEvent.EventType.Id + "/RankedFields");
				if (rankedFields != null)
				{
                    rankedFieldsForEvent = rankedFields;
                }
				else
				{
                    rankedFieldsForEvent = new List<RankedEventTypeResultFields>();
                }

				// Seeding every field with 0 means untouched inputs are submitted as zero and the
				// all-fields check in SaveResults passes for each listed field.
				userProvidedResults.Clear();
				foreach (var field in rankedFieldsForEvent)
				{
					userProvidedResults.Add(field.FieldName, 0);
				}
			}
			else
			{
				NavigationManager.NavigateTo("/login");
				return;
			}

		}

		// This triggers as the users inputs things into the generated fields. We need to see if the results in question are already in the dictionary, if not, we need to add them.
		private void UpdateInputValue(ChangeEventArgs e, RankedEventTypeResultFields f)
		{
			// Parsing uses the invariant culture with NumberStyles.Number, so "1,234.5" becomes
			// 1234.5, while empty or unparsable text leaves value at 0.
			decimal.TryParse(Convert.ToString(e.Value, CultureInfo.InvariantCulture), NumberStyles.Number, CultureInfo.InvariantCulture, out var value);

			// The add branch covers a field that was not seeded during initialization.
			if (userProvidedResults.ContainsKey(f.FieldName))
			{
                userProvidedResults[f.FieldName] = value;
            }
			else
			{
                userProvidedResults.Add(f.FieldName, value);
            }
		}

        /// <summary>
        /// Saves the results of the competitor.
        /// </summary>
        private async void SaveResults()
        {
			if (theEvent == null || account == null)
			{
				await JSR.InvokeVoidAsync("alert", "Unable to submit results. Event or account information is missing.");
                NavigationManager.NavigateTo("/");
                return;
            }

			// The proof URL is checked before the fields, so a missing URL is reported first.
			if(string.IsNullOrEmpty(rankedEventResult.ProofUrl))
			{
				await JSR.InvokeVoidAsync("alert", "You must provide a URL to a clip showing proof of score. The clip should be approximately 15 seconds in length and include all required proof as defined in the event rules.");
				return;
			}

			// Every listed field must have a key in the dictionary; a null field list is treated
			// as empty.
			foreach(var field in rankedFieldsForEvent ?? new List<RankedEventTypeResultFields>())
			{
				if(!userProvidedResults.ContainsKey(field.FieldName))
				{
					await JSR.InvokeVoidAsync("alert", "You must fill out all fields.");
					return;
                }
			}

			// Build the result.
			rankedEventResult.Match = submissionMatch;
			rankedEventResult.Event = theEvent;
			rankedEventResult.Competitor = account;
			// Team is set only when one was resolved during initialization, which happens only for
			// team events.
			if (team != null)
			{
				rankedEventResult.Team = team;
            }
			// Uses local time, not UTC.
			rankedEventResult.DateSubmitted = DateTime.Now;

			// Serialize the userProvidedResults.
			rankedEventResult.SubmittedResultsJson = JsonSerializer.Serialize<Dictionary<string, decimal>>(userProvidedResults);

			try
			{
				// On success the user is alerted and sent home; on a non-success status the reason
				// phrase and body are shown and the user stays on the page to retry.
				var response = await Http.PostAsJsonAsync<RankedEventResult>("RankedSubmission", rankedEventResult);
				if(response.IsSuccessStatusCode)
				{
					await JSR.InvokeVoidAsync("alert", "Results submitted successfully.");
                    NavigationManager.NavigateTo("/"); // Redirect the user
                }
				else
				{
					var error = response.ReasonPhrase;
					var errorContent = await response.Content.ReadAsStringAsync();
                    await JSR.InvokeVoidAsync("alert", "Error submitting results: " + error + ", " + errorContent);
                }
			}
			catch (Exception e)
			{
				// Exceptions thrown by the post are reported the same way and leave the user on
				// the page.
				await JSR.InvokeVoidAsync("alert", "Error submitting results: " + e.Message);
			}
        }

        /// <summary>
        /// Holds the cached /Account/me lookup used during initialization.
        /// </summary>
        [Inject]
        Kick_Events.Services.CacheService cacheService { get; set; }

        [Inject]
        private IConfiguration Configuration { get; set; }

        [Inject]
        IJSRuntime JSR { get; set; }

        [Inject]
        HttpClient Http { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private CustomAuthenticationStateProvider authStateProvider { get; set; }
    }
}
