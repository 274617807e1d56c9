/*
 * Shows a staff application form whose fields are filled in from the signed-in account, and posts
 * the answers as a JSON message with one embed to a URL read from configuration.
 * OnInitializedAsync loads the account from the cache service. On a miss it requests the account
 * over HTTP, caches it and copies the name, Discord name and email into the bound fields. On a
 * valid submit, HandleValidSubmit calls SendApplication, which writes every answer into the embed
 * text and posts it. The shared SubmitDisabled flag both locks the Send button and reports the
 * outcome: true means the post succeeded.
 */
using Kick_Events.Services;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using Polly;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text;
using System.Text.Json;

namespace Kick_Events.Pages.Forms
{
	[Route("/Staff/Apply")]
	public partial class StaffApplication
	{
		/// <summary>
		/// Stays true after a successful post, so the same application can't be sent twice;
		/// HandleValidSubmit reads it as the success flag.
		/// </summary>
		private bool SubmitDisabled = false;

		private Account? profileAccount { get; set; }

		
		[Inject] private CacheService cacheService { get; set; }

		[Inject] private IJSRuntime JSRuntime { get; set; }

		[Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; }
		[Inject] private HttpClient Http { get; set; }
		[Inject] private IConfiguration Configuration { get; set; }
		[Inject] private NavigationManager NavigationManager { get; set; }
		[Inject] private CustomAuthenticationStateProvider authStateProvider { get; set; }

		private CasterApplicationFormData formData = new CasterApplicationFormData();

		/// <summary>
		/// Bound to the form inputs; the first four are overwritten from the account once it loads.
		/// </summary>
		private string Firstname { get; set; } = string.Empty;
		private string Lastname { get; set; } = string.Empty;
		private string DiscordName { get; set; } = string.Empty;
		private string Email { get; set; } = string.Empty;
		private string Position { get; set; } = string.Empty;
		private bool Volunteer { get; set; }
		private bool workEligiblity { get; set; }
		private string Experience1 { get; set; } = string.Empty;
		private string Experience2 { get; set; } = string.Empty;
		private string CALVIFENPitch { get; set; } = string.Empty;

		public class CasterApplicationFormData
		{
			public string Firstname { get; set; }
			public string Lastname { get; set; }
			public string DiscordName { get; set; }
			public string Email { get; set; }
			public string Position { get; set; }
			public bool Volunteer { get; set; }
			public bool workEligiblity { get; set; }
			public string Experience1 { get; set; }
			public string Experience2 { get; set; }
			public string CALVIFENPitch { get; set; }
		}

		private async Task SendApplication()
		{
			// Set before any await so the button is disabled while the post is in flight.
			SubmitDisabled = true;

			// Fields
			var requestBody = new
			{
				Title = "New CALVIFEN Staff Application",
				Description = "",
				Payload = "",
				Embeds = new[]
				{
					new
					{
						Title = "A new staff application has been submitted!",
						Description =
					$"**__Name:__**" +
					$"\n{Firstname} {Lastname}\n" +
					$"\n" +
					$"**__Discord Username:__**" +
					$"\n{DiscordName}\n" +
					$"\n" +
					$"**__Email Address:__**" +
					$"\n{Email}\n" +
					$"\n" +
					$"**__What position are you applying for?__**" +
					$"\n{Position}\n" +
					$"\n" +
					$"**__I understand that this is a currently volunteer position:__**" +
					$"\n{Volunteer}\n" +
					$"\n" +
					$"**__I am legally eligible to work in the U.S.:__**" +
					$"\n{workEligiblity}\n" +
					$"\n" +
					$"**__Do you have experience in the field selected?__**" +
					$"\n{Experience1}\n" +
					$"\n" +
					$"**__Please describe your experience:__**" +
					$"\n{Experience2}\n" +
					$"\n" +
					$"**__Why do you want to be part of the CALVIFEN staff team?:__**" +
					$"\n{CALVIFENPitch}",
						Color = 5814783
					}
				}
			};

#nullable disable warnings
			HttpClient httpClient = new HttpClient();
			string url = Configuration["DiscordWebhookUrl"];
			var jsonContent = new StringContent(JsonSerializer.Serialize(requestBody), Encoding.UTF8, "application/json");
			// A refused or failed post brings Send back, so the applicant can try again.
			try
			{
				var response = await httpClient.PostAsync(url, jsonContent);
				// Only a success status keeps Send disabled; a 400 reply, for example, sets it
				// false, and HandleValidSubmit then shows the error alert.
				SubmitDisabled = response.IsSuccessStatusCode;
			}
			catch (HttpRequestException)
			{
				SubmitDisabled = false;
			}
		}


		private async Task HandleValidSubmit()
		{
			await SendApplication();
			// False here means the post was refused or threw an HttpRequestException.
			if (!SubmitDisabled)
			{
				await JSRuntime.InvokeVoidAsync("alert", "There was an error submitting your Staff application. Please try again later.");
				return;
			}
			// Redirect to the home page
			NavigationManager.NavigateTo("/", forceLoad: false, replace: false);
			// The move to the home page, without a full reload, is requested before this success
			// alert is raised.
			await JSRuntime.InvokeVoidAsync("alert", "Your Staff application has been successfully submitted.");
		}

		protected override async Task OnInitializedAsync()
		{
			// Reads the account cached under "/Account/me" so a visit can skip the request.
			profileAccount = await cacheService.GetCacheItemAsync<Account>("/Account/me");

			if (profileAccount == null)
			{
				// Fetches the same path on a cache miss; the result is cached for ten minutes.
				profileAccount = await Http.GetFromJsonAsync<Account>("/Account/me");

				// A null reply is not cached, so the next visit requests the account again.
				if (profileAccount != null)
				{
					await cacheService.SetCacheItemAsync("/Account/me", profileAccount, TimeSpan.FromMinutes(10));
				}
			}
			// With no account, the fields stay empty and the applicant types them in.
			if (profileAccount != null)
			{
				Firstname = profileAccount.FirstName;
				Lastname = profileAccount.LastName;
				DiscordName = profileAccount.DiscordName;
				Email = profileAccount.Email;
			}
		}
	}
}
