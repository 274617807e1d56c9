/*
 * Collects a caster application in a Blazor form and posts it as a single message to a Discord
 * webhook. On initialization the page prefills name, Discord name and email from the signed-in
 * account, which it reads from the cache or else from the API. On submit, HandleValidSubmit calls
 * SendApplication, which formats every field into one Markdown text and posts it. SubmitDisabled
 * is the state they share: it stays true only when the post succeeds, and HandleValidSubmit reads
 * it afterwards to choose the success or error path.
 */
using KickEventsDataTier;
using System.Text.Json;
using Kick_Events.Services;
using System.Text;
using System.Net.Http.Json;
using KickEventsDataTier.Models;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Authorization;
using System.Security.Claims;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;

namespace Kick_Events.Pages.Forms
{
	public partial class CasterApplication
	{
		[Inject]
		private CacheService cacheService { get; set; }

		/// <summary>
		/// Stays null when neither the cache nor the API returns an account, and the prefilled
		/// fields then stay empty.
		/// </summary>
		private Account profileAccount { get; set; }


		private CasterApplicationFormData formData { get; set; } = new CasterApplicationFormData();
		/// <summary>
		/// The form binds to these fields, and SendApplication reads them directly. Empty answers
		/// still get their headings, each followed by a blank line.
		/// </summary>
		private string Firstname { get; set; } = string.Empty;
		private string Lastname { get; set; } = string.Empty;
		private string DiscordName { get; set; } = string.Empty;
		private string Email { get; set; } = string.Empty;
		private string PreferredGame { get; set; } = string.Empty;
		private string CastingExperience { get; set; } = string.Empty;
		private string CastingDuration { get; set; } = string.Empty;
		private string YouTubeLink1 { get; set; } = string.Empty;
		private string YouTubeLink2 { get; set; } = string.Empty;
		private string YouTubeLink3 { get; set; } = string.Empty;
		private string CALVIFENPitch { get; set; } = string.Empty;
		private string TarkovExperience { get; set; } = string.Empty;
		private string CastingPitch { get; set; } = string.Empty;

		/// <summary>
		/// Set at the start of every send and cleared only on failure, so after SendApplication
		/// returns it means "succeeded" as well as "button locked".
		/// </summary>
		private bool SubmitDisabled;

		[Inject]
		private IJSRuntime JSRuntime { get; set; }

		[Inject]
		private AuthenticationStateProvider AuthenticationStateProvider { get; set; }

		[Inject]
		private HttpClient Http { get; set; }
		[Inject] private IConfiguration Configuration { get; set; }

		[Inject]
		private NavigationManager NavigationManager { get; set; }

		[Inject]
		private CustomAuthenticationStateProvider authStateProvider { get; set; }



		public class CasterApplicationFormData
		{
			public string Firstname { get; set; }
			public string Lastname { get; set; }
			public string DiscordName { get; set; }
			public string Email { get; set; }
			public string PreferredGame { get; set; }
			public string CastingExperience { get; set; }
			public string CastingDuration { get; set; }
			public string YouTubeLink1 { get; set; }
			public string YouTubeLink2 { get; set; }
			public string YouTubeLink3 { get; set; }
			public string CALVIFENPitch { get; set; }
			public string TarkovExperience { get; set; }
			public string CastingPitch { get; set; }

		}

		private async Task SendApplication()
		{
			SubmitDisabled = true;

			// Each answer goes under a bold, underlined heading with a blank line between
			// sections. For example, Firstname "Ana" and Lastname "Lee" become the line "Ana Lee".
			string messageContentField = $"**__Name:__**" +
						$"\n{Firstname} {Lastname}\n" +
						$"\n" +
						$"**__Discord Username:__**" +
						$"\n{DiscordName}\n" +
						$"\n" +
						$"**__Email Address:__**" +
						$"\n{Email}\n" +
						$"\n" +
						$"**__Do you have casting experience?__**" +
						$"\n{CastingExperience}\n" +
						$"\n" +
						$"**__Preferred Game:__**" +
						$"\n{PreferredGame}\n" +
						$"\n" +
						$"**__How long have you been casting?__**" +
						$"\n{CastingDuration}\n" +
						$"\n" +
						$"**__Why do you want to be a CALVIFEN caster?__**" +
						$"\n{CastingPitch}\n" +
						$"\n" +
						$"**__What is your experience level?__**" +
						$"\n{TarkovExperience}\n" +
						$"\n" +
						$"**__Casting References:__**" +
						$"\n" + $"Casting Video Reference 1:" + 
						$"\n{YouTubeLink1}\n" +
						$"\n" + $"Casting Video Reference 2:" +
						$"\n{YouTubeLink2}\n" +
						$"\n" + $"Casting Video Reference 3:" +
						$"\n{YouTubeLink3}\n" +
			
						$"\n" +
						$"**__Why do you want to be part of CALVIFEN?__**" +
						$"\n{CALVIFENPitch}";
						
						

			// Only the single embed carries the formatted answers; the top-level description and
			// footer are sent as empty strings.
			var message = new { title = "New CALVIFEN Caster Application", description = "", 
				footer = "", 
				embeds = new[] 
				{ 
					new 
					{ 
						title = "A new Caster application has been submitted!",
						description = messageContentField.ToString(),
						color = 5814783
					} 
				} 
			};
			// The new client has no base address, so the configured webhook URL has to be
			// absolute.
			var httpClient = new HttpClient();
			var webhookUrl = (Configuration["DiscordWebhookUrl"]);
			var content = new StringContent(JsonSerializer.Serialize(message), Encoding.UTF8, "application/json");
			HttpResponseMessage httpResponse;
			try
			{
				// Only HttpRequestException is caught here; other exceptions propagate to
				// HandleValidSubmit with SubmitDisabled still true.
				httpResponse = await httpClient.PostAsync(webhookUrl, content);
			}
			catch (HttpRequestException)
			{
				// A post that never reaches the webhook brings Send back as well.
				SubmitDisabled = false;
				return;
			}

			// On success nothing is changed, so SubmitDisabled stays true and the button stays
			// locked while the page navigates away.
			if (httpResponse.IsSuccessStatusCode)
			{

				
			}
			else
			{
				// A refused post brings Send back, so the applicant can try again.
				SubmitDisabled = false;
			}
		}
		/// <summary>
		/// Relies on SendApplication resetting SubmitDisabled on every handled failure; navigation
		/// happens before the confirmation alert is shown.
		/// </summary>
		private async Task HandleValidSubmit()
		{
			await SendApplication();
			if (!SubmitDisabled)
			{
				await JSRuntime.InvokeVoidAsync("alert", "There was an error submitting your Caster application. Please try again later.");
				return;
			}
			//Navigate to the home page.
			NavigationManager.NavigateTo("/", false);
			// Show a confirmation alert
			await JSRuntime.InvokeVoidAsync("alert", ("Your Caster application has been successfully submitted."));
		}

		protected async override Task OnInitializedAsync()
		{
			// Fetch account data, first from the cache, if there is nothing in the cache then get it from our API.
			// Check cache first
			profileAccount = await cacheService.GetCacheItemAsync<Account>("/Account/me");

			// If not in cache, call API
			if (profileAccount == null)
			{
				// GetFromJsonAsync throws on a non-success status rather than returning null, so
				// null here comes only from a null JSON body.
				profileAccount = await Http.GetFromJsonAsync<Account>("/Account/me");

				// If not null, cache it
				if (profileAccount != null)
				{
					// The same key is used for the read and the write, so a later load within ten
					// minutes skips the API call.
					await cacheService.SetCacheItemAsync("/Account/me", profileAccount, TimeSpan.FromMinutes(10));
				}

			}

			// Check if the data is not null before updating the properties
			if (profileAccount != null)
			{

				// Only these four fields are prefilled; the rest of the form always starts empty.
				Firstname = profileAccount.FirstName;
				Lastname = profileAccount.LastName;
				DiscordName = profileAccount.DiscordName;
				Email = profileAccount.Email;
			}

		}
	}
}
