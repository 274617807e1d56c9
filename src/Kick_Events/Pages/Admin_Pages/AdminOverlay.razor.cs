/*
 * Lets an Admin or Gamemaster compose an overlay message and post it as JSON to a single account,
 * to all users or to a team, then report the outcome in a browser alert. The target kind is held
 * in selectionValue, and the target ids and names plus the message are component state.
 * SetPredefinedMessage fills that state and ClearForm resets it. SendNotification reads it to
 * build the request URL and the alert text.
 */
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using System.Text;
using System.Text.Json;
using Kick_Events.Shared;
using Microsoft.AspNetCore.Components.Authorization;
using System.Linq;
using Microsoft.AspNetCore.Components.Forms;

namespace Kick_Events.Pages.Admin_Pages
{
    [Authorize(Roles = "Admin,Gamemaster")]
    [Route("/Admin/Overlay")]
    public partial class AdminOverlay
    {
        /// <summary>
        /// Chooses the target: 0 posts to an account, 1 to everyone and 2 to a team; any other
        /// value sends nothing and is reported as a failure to "unknown".
        /// </summary>
        private int selectionValue;
        // This function updates the message field with a predefined message from a list.
        private void SetPredefinedMessage(int index)
        {
            // An out-of-range index leaves the current message untouched instead of throwing.
            if (index >= 0 && index < predefinedMessages.Count)
            {
                message = predefinedMessages[index];
            }
        }

        /// <summary>
        /// Clears the targets and message but not selectionValue, so the chosen target kind
        /// survives a reset.
        /// </summary>
        public void ClearForm()
        {
            toPlatformUserName = string.Empty;
            toAccountId = Guid.Empty;
            toTeamName = string.Empty;
            toTeamId = Guid.Empty;
            message = string.Empty;
            StateHasChanged();
        }

        private bool isLoading = false;
        public async Task SendNotification()
        {
            // The busy flag is rendered before the first await, so the page can show the loading
            // state while the request runs.
            isLoading = true;
            StateHasChanged();
            // The body is a JSON string literal rather than an object, so the quotes inside the
            // predefined HTML snippets arrive escaped.
            var serializedMessage = JsonSerializer.Serialize(message);
            // Stays null when selectionValue is outside 0 to 2, which routes to the failure alert
            // below.
            HttpResponseMessage? response = null;

            switch (selectionValue)
            {
                case 0:
                    response = await Http.PostAsync($"overlay/account/{toAccountId}",
                        new StringContent(serializedMessage, Encoding.UTF8, "application/json"));
                    break;

                case 1:
                    response = await Http.PostAsync("overlay/all",
                        new StringContent(serializedMessage, Encoding.UTF8, "application/json"));
                    break;

                case 2:
                    response = await Http.PostAsync($"overlay/team/{toTeamId}",
                        new StringContent(serializedMessage, Encoding.UTF8, "application/json"));
                    break;
            }

            // Reset before the alert awaits; the final StateHasChanged renders it once the alert
            // is dismissed.
            isLoading = false;

            // A null response and a non-success status both count as failure.
            if (response != null && response.IsSuccessStatusCode)
            {
                // Names the account or team for the single-target cases.
                string target = selectionValue switch
                {
                    0 => toPlatformUserName,
                    1 => "all users",
                    2 => toTeamName,
                    _ => "unknown"
                };

                await jsr.InvokeVoidAsync("alert", $"Overlay update sent to {target}.");
            }
            else
            {
                string target = selectionValue switch
                {
                    0 => toPlatformUserName,
                    1 => "all users",
                    2 => toTeamName,
                    _ => "unknown"
                };

                await jsr.InvokeVoidAsync("alert", $"Failed to send overlay to {target}.");
            }
            StateHasChanged();
        }


        [Inject] private CustomAuthenticationStateProvider authStateProvider { get; set; }
        [Inject] private IConfiguration Configuration { get; set; }
        [Inject] private HttpClient Http { get; set; }
        [Inject] private IJSRuntime jsr { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }

        Guid toAccountId { get; set; }
        string toPlatformUserName { get; set; } = string.Empty;
        Guid toTeamId { get; set; }
        string toTeamName { get; set; } = string.Empty;

        private string message { get; set; } = string.Empty;

        // A list of predefined messages
        private List<string> predefinedMessages = new List<string>
        {
            "<span class=\"red\">ELIMINATED</span>",
            "<span class=\"yellow\">Waiting to play...</span>",
            "<span class=\"green\">VICTOR</span>"
        };

    }
}
