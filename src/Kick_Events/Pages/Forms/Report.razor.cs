/*
 * Runs a user report form for the signed-in account and posts each report as a JSON embed to a
 * webhook URL read from configuration. OnInitializedAsync loads the account from the cache, or
 * from the "/Account/me" endpoint when the cache has nothing, and copies its fields into the page.
 * SubmitDisabled is the only state passed from SendApplication to HandleValidSubmit. It is set
 * while sending and stays true only after a success status, so HandleValidSubmit reads it as the
 * outcome. It then either shows an error alert and leaves the form open, or goes home and
 * confirms.
 */
using System;
using System.Text;
using System.Text.Json;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;

using Microsoft.JSInterop;

using KickEventsDataTier.Models;

using Kick_Events.Services;

namespace Kick_Events.Pages.Forms
{
    [Route("/Report")]
    public partial class Report : ComponentBase
    {
        [Inject] CacheService cacheService { get; set; }
 
        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; }
        [Inject] private HttpClient Http { get; set; }
        [Inject] private IConfiguration Configuration { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }

        [Inject] private CustomAuthenticationStateProvider authStateProvider { get; set; }
        private ReportFormData formData { get; set; } = new ReportFormData();
        /// <summary>
        /// Null until OnInitializedAsync completes, and it stays null if neither the cache nor the
        /// request returns an account; the payload then prints an empty sender platform name
        /// through the ?. operator.
        /// </summary>
        Account? profileAccount { get; set; }


        private string Firstname { get; set; } = string.Empty;
        private string Lastname { get; set; } = string.Empty;
        private string Email { get; set; } = string.Empty;
        private string DiscordName { get; set; } = string.Empty;
        private string _toPlatformUserName;
        //Form Fields List
        private string toPlatformUserName
        {
            get => _toPlatformUserName;
            // OnPlatformUserNameChanged runs only when the text really changes, so assigning the
            // same value again does nothing.
            set
            {
                if (_toPlatformUserName != value)
                {
                    _toPlatformUserName = value;
                    OnPlatformUserNameChanged();
                }
            }
        }

        private Guid toAccountId { get; set; }

        private string UserReported { get; set; } = string.Empty;
        private string ReportReason { get; set; } = string.Empty;
        private string Evidence { get; set; } = string.Empty;

        private bool SubmitDisabled = false;
        /// <summary>
        /// Keeps UserReported, which the payload reads, and formData.UserReported equal to the
        /// entered name.
        /// </summary>
        private void OnPlatformUserNameChanged()
        {
            UserReported = toPlatformUserName;

            formData.UserReported = toPlatformUserName;
        }

        public class ReportFormData
        {
            public string Firstname { get; set; }
            public string Lastname { get; set; }
            public string Email { get; set; }
            public string DiscordName { get; set; }
            public string UserReported { get; set; }
            public string ReportReason { get; set; }
            public string Evidence { get; set; }
        }

        private async Task SendApplication()
        {
            // Set before the awaited post so a second click cannot send a duplicate report while
            // the first is in flight.
            SubmitDisabled = true;

            // The anonymous object serializes with its member names exactly as written (username,
            // avatar_url, content, embeds), which is the shape the webhook receives.
            var payload = new
            {
                username = "New CALVIFEN User Report",
                avatar_url = "",
                content = "",
                embeds = new[]
                {
                    new
                    {
                        // User text is inserted raw between the bold, underlined headings; a null
                        // DiscordName or UserReported interpolates as an empty string.
                        title = "New User Report",
                        description = $"**__From:__**" +
                            $"\n" +
                            $"Platform Username: {profileAccount?.PlatformUsername}\n" +
                            $"Discord Username: {DiscordName}\n" +
                            $"\n" +
                            $"**__Reported User:__**" +
                            $"\n" +
                            $"Platform Username: {UserReported}\n" +
                            $"\n" +
                            $"**__Report Reason:__**" +
                            $"\n{ReportReason}\n" +
                            $"\n" +
                            $"**__Evidence:__**" +
                            $"\n{Evidence}",
                        color = 15548997
                    }
                }
            };

            HttpClient httpClient = new HttpClient();
            string url = Configuration["DiscordWebhookUrl"];
            StringContent jsonContent = new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json");

            // A refused or failed post brings Send back, so the user can try again.
            try
            {
                var response = await httpClient.PostAsync(url, jsonContent);
                // A non-success status gives false, so Send is available again; a success status
                // leaves it true, so the button stays off after a report is sent.
                SubmitDisabled = response.IsSuccessStatusCode;
            }
            catch (HttpRequestException)
            {
                SubmitDisabled = false;
            }
        }

        private async Task HandleValidSubmit()
        {
            // After this await, SubmitDisabled true means the post succeeded and false means it
            // did not.
            await SendApplication();
            if (!SubmitDisabled)
            {
                await JSRuntime.InvokeVoidAsync("alert", "There was an error submitting your user report. Please try again later.");
                return;
            }
            // The navigation comes before the alert; both false arguments mean no forced reload
            // and no replacement of the history entry.
            NavigationManager.NavigateTo("/", false, false);
            await JSRuntime.InvokeVoidAsync("alert", "Your user report has been successfully submitted.");
        }

        protected override async Task OnInitializedAsync()
        {
            // The cache key is the same string as the request path, so both lookups refer to the
            // same account.
            profileAccount = await cacheService.GetCacheItemAsync<Account>("/Account/me");

            if (profileAccount == null)
            {
                profileAccount = await Http.GetFromJsonAsync<Account>("/Account/me");
                if (profileAccount != null)
                {
                    // Only a non-null account is cached, for ten minutes; a failed lookup is
                    // therefore tried again the next time the page initializes.
                    await cacheService.SetCacheItemAsync("/Account/me", profileAccount, TimeSpan.FromMinutes(10));
                }
            }

            if (profileAccount != null)
            {
                // Without an account these fields keep their string.Empty defaults.
                Firstname = profileAccount.FirstName;
                Lastname = profileAccount.LastName;
                DiscordName = profileAccount.DiscordName;
                Email = profileAccount.Email;
            }
        }
    }

}
