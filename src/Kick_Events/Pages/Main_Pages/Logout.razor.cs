/*
 * Signs the user out as soon as /logout initializes: it stops the notification hub if it is
 * running, overwrites the stored token with an empty one and a default date, drops the cached
 * own-profile entry, removes the default Authorization header so later calls go out
 * unauthenticated, and returns to the home page.
 */
using Kick_Events.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;

namespace Kick_Events.Pages.Main_Pages
{
    [Route(template: "/logout")]
    public class Logout : ComponentBase
    {
        [Inject] private HubConnection hubConnection { get; set; }
        [Inject] private CustomAuthenticationStateProvider authStateProvider { get; set; }
        [Inject] NavigationManager nav { get; set; }
        [Inject] IJSRuntime jsr { get; set; }
        [Inject] CacheService cacheService { get; set; }
        [Inject] HttpClient Http { get; set; }
       

        protected override async Task OnInitializedAsync()
        {
            // The hub is stopped only when it is connected, connecting or reconnecting, so an
            // already stopped connection is left alone.
            if (hubConnection.State is not HubConnectionState.Disconnected) await hubConnection.StopAsync();

            await authStateProvider.SetTokenAsync(string.Empty, new DateTime());
            // The next account on this browser must not get this one's cached profile or header.
            await cacheService.RemoveCacheItemByPathAsync("/account/me");
            Http.DefaultRequestHeaders.Authorization = null;

            nav.NavigateTo("/");
        }
    }
}
