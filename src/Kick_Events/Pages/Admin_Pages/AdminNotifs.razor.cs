/*
 * An admin-only page that composes a notification and posts it to the Notification API. On load it
 * starts fetching the signed-in account to show as sender, and loads the upcoming events. Both
 * lookups try the cache first, then fall back to HTTP and cache the result for ten minutes. When
 * sending, selectionValue decides whether the notification goes to one user, a team, everyone or
 * an event's registrants. A successful post clears the form, and failures are reported with a
 * browser alert.
 */
using Kick_Events.Services;
using KickEventsDataTier.DTO;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Net.Http.Json;
using System.Text.Json;

namespace Kick_Events.Pages.Admin_Pages
{
    [Route("/Admin/Notifications")]
    [Authorize(Roles = "Admin")]
    public partial class AdminNotifs : ComponentBase
    {
        [Inject]
        private CacheService cacheService { get; set; }

        [Inject] private CustomAuthenticationStateProvider authStateProvider { get; set; }

        [Inject] private IConfiguration Configuration { get; set; }

        [Inject]
        private HttpClient Http { get; set; }

        [Inject] private IJSRuntime jsr { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }
        /// <summary>
        /// Form state that SendNotification reads to build the request; ClearForm resets some of
        /// these fields after a successful send.
        /// </summary>
        private string fromPlatformUserName { get; set; }
        private string toPlatformUserName { get; set; }

        private Guid toAccountId { get; set; }
        private string toTeamName { get; set; }
        private Guid toTeamId { get; set; }
        private string toEventId { get; set; }
        private string message { get; set; }

        private bool sendEmail { get; set; }
        private bool sendDiscord { get; set; }

        private bool sendPush { get; set; }

        private string bearer = string.Empty;

        private Event selectedEvent = new Event();

        private Guid selectedEventId { get; set; }

        /// <summary>
        /// Recipient kind used by SendNotification: 0 user, 1 team, 2 everyone, 3 registrants of
        /// selectedEvent; any other value leaves ToId and ToType unset.
        /// </summary>
        private int selectionValue = 0;

        private List<Event> events;

        protected override async Task OnInitializedAsync()
        {
            // This call is not awaited, so the event load runs alongside it and the sender name
            // appears later through its own StateHasChanged.
            GetLoggedInUser();

            // If the cache has a list it is used as is; a null HTTP result is not cached, so the
            // next initialization tries the request again.
            events = await cacheService.GetCacheItemAsync<List<Event>>($"Event/upcoming");
            if (events == null)
            {
                events = await Http.GetFromJsonAsync<List<Event>>($"Event/upcoming");
                if (events != null)
                {
                    await cacheService.SetCacheItemAsync<List<Event>>($"Event/upcoming", events, new TimeSpan(0, 10, 0));
                }
            }
        }

        /// <summary>
        /// Same cache-first lookup as the event list, keyed by "/Account/me". Any exception shows
        /// an alert and leaves fromPlatformUserName unset.
        /// </summary>
        public async void GetLoggedInUser()
        {
            try
            {
                var account = await cacheService.GetCacheItemAsync<Account>("/Account/me");
                if (account == null)
                {
                    account = await Http.GetFromJsonAsync<Account>("/Account/me");
                    if (account != null)
                    {
                        await cacheService.SetCacheItemAsync<Account>("/Account/me", account, new TimeSpan(0, 10, 0));
                    }
                }

                if (account != null)
                {
                    fromPlatformUserName = account.PlatformUsername;
                    // A re-render is requested because the name can arrive after the initial
                    // render has already happened.
                    StateHasChanged();
                }
            }
            catch (Exception ex)
            {
                await jsr.InvokeVoidAsync("alert", "There was a problem getting your account details");
            }
        }

        public void ClearForm()
        {
            toPlatformUserName = String.Empty;
            toTeamName = String.Empty;
            toAccountId = Guid.Empty;
            toTeamId = Guid.Empty;
            message = String.Empty;
            sendEmail = false;
            StateHasChanged();
        }

        public async void SendNotification()
        {
            // An empty or null message stops here, before any request is built.
            if (string.IsNullOrEmpty(message)) { await jsr.InvokeVoidAsync("alert", $"Please enter a message."); return; }
            // PushUrl is the app's base URI with the query "?shownotif=1" appended.
            var newNotification = new NewNotification
            {
                Message = message,
                SendEmail = sendEmail,
                SendPush = sendPush,
                SendDiscord = sendDiscord,
                PushUrl = NavigationManager.BaseUri + "?shownotif=1"
            };
            switch (selectionValue)
            {
                case 0:
                    if (toAccountId != null)
                    {
                        newNotification.ToId = toAccountId;
                        newNotification.ToType = NewNotificationToType.User;
                    }
                    break;
                case 1:
                    if (toTeamId != null)
                    {
                        newNotification.ToId = toTeamId;
                        newNotification.ToType = NewNotificationToType.Team;
                    }
                    break;
                case 2:
                    // A broadcast has no single target, so Guid.Empty is sent as ToId.
                    newNotification.ToId = Guid.Empty;
                    newNotification.ToType = NewNotificationToType.All;
                    break;
                case 3:
                    // The target is whatever event OnEventChanged last stored in selectedEvent.
                    newNotification.ToId = selectedEvent.Id;
                    newNotification.ToType = NewNotificationToType.EventRegistrant;
                    break;
                default:
                    break;
            }

            try
            {
                var result = await Http.PostAsJsonAsync<NewNotification>("/Notification", newNotification);
                if (result.IsSuccessStatusCode)
                {
                    ClearForm();
                }
                else
                {
                    // This local shadows the message field and holds the server's response body,
                    // which is shown in the alert.
                    var message = await result.Content.ReadAsStringAsync();
                    await jsr.InvokeVoidAsync("alert", $"Notification failed to send.  {message}");
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown during the post, such as network errors, get a generic alert
                // without detail.
                await jsr.InvokeVoidAsync("alert", $"Notification failed to send.");
            }

        }

        /// <summary>
        /// An empty selection resets selectedEvent to a new Event. Otherwise the value is parsed as
        /// a Guid, and Guid.Parse throws on text that is not a GUID. The match is then looked up in
        /// the loaded events list.
        /// </summary>
        private async void OnEventChanged(ChangeEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.Value?.ToString()))
            {
                Guid eventId = Guid.Parse(e.Value.ToString()!);
                selectedEvent = events.FirstOrDefault(g => g.Id == eventId)!;
            }
            else
            {
                selectedEvent = new Event();
            }
        }
    }
}
