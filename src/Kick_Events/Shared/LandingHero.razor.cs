/*
 * Renders a full-screen landing banner with a background iframe, a headline card, and a Log In or
 * Log Out button depending on authentication state. The markup is built by hand in
 * BuildRenderTree, and the buttons route through NavigationManager. After the first render, the
 * component asks the API for upcoming events. It then imports a JavaScript module and passes it
 * either the first event's background video id or a fixed fallback id. The imported module is kept
 * in a field so DisposeAsync can release it.
 */
using KickEventsDataTier.Models;
using Kick_Events.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Net.Http.Json;

namespace Kick_Events.Shared
{
    public class LandingHero : ComponentBase, IAsyncDisposable
    {
        private string profileUrl = "/images/DefaultProfile.png";
        private string backgroundImage = "/images/Hero-Images/LookRight.png";
        private string platformUsername;
        [CascadingParameter]
        public Task<AuthenticationState>? AuthState { get; set; }

        [Inject]
        private CacheService cacheService { get; set; }

        [Inject] private IJSRuntime jsr { get; set; }

        [Inject] private HttpClient Http { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The iframe is rendered without a src; the only C# that acts on the video afterwards
            // is the module calls in OnAfterRenderAsync.
            builder.AddMarkupContent(0, "<div class=\"background-video overflow-x-hidden\"><iframe id=\"youtube-player\" frameborder=\"0\" allowfullscreen></iframe></div>\r\n\r\n");

            // Six elements are opened below (sequence 1, 3, 5, 7, 9, 11), and the six CloseElement
            // calls at the end must stay paired with them, innermost first.
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "container-fluid d-flex align-items-center justify-content-center vh-100 overflow-x-hidden");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "row col-12");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "container");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "row medium-margin justify-content-start");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "col-lg-5 col-md-7 offset-lg-1");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "job-card-hero rounded-5");
            builder.AddAttribute(13, "style", "background-image: linear-gradient(rgba(0, 0, 0, 0.8), rgba(0, 0, 0, 0.8));");

            builder.AddMarkupContent(14, "<div class=\"col-auto text-start mx-4 pt-3\"><h1 class=\"short-hr-center\">Kick Tournament Network</h1></div>\r\n\r\n\t\t\t\t\t\t<br>\r\n\r\n\t\t\t\t\t\t");
            builder.AddMarkupContent(15, "<div class=\"mx-4\">\r\n\t\t\t\t\t\t\tOur vision goes beyond tournaments; It's about creating immersive, unforgettable moments.\r\n\t\t\t\t\t\t</div>\r\n\r\n\t\t\t\t\t\t");

            // AuthorizeView picks exactly one of the two fragments from the cascaded
            // authentication state, and neither fragment reads its context argument.
            builder.OpenComponent<AuthorizeView>(16);
            // Sequence numbers inside each fragment belong to that fragment's own builder, so they
            // only need to be unique and stable within that lambda.
            builder.AddAttribute(17, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => loginBuilder =>
            {
                loginBuilder.OpenElement(18, "button");
                loginBuilder.AddAttribute(19, "type", "button");
                loginBuilder.AddAttribute(20, "class", "btn btn-primary mx-4 my-3 px-4 rounded-5 glow-white rounded-5");
                // Creating the callback with this as receiver makes the component re-render after
                // the click handler runs.
                loginBuilder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToLogin));
                loginBuilder.AddContent(22, "Log In");
                loginBuilder.CloseElement();
            }));
            builder.AddAttribute(23, "Authorized", (RenderFragment<AuthenticationState>)(context => logoutBuilder =>
            {
                logoutBuilder.OpenElement(24, "button");
                logoutBuilder.AddAttribute(25, "type", "button");
                logoutBuilder.AddAttribute(26, "class", "btn btn-primary mx-4 my-3 px-4 rounded-5 glow-white rounded-5");
                logoutBuilder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToLogout));
                logoutBuilder.AddContent(28, "Log Out");
                logoutBuilder.CloseElement();
            }));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
        }

        private void NavigateToLogin()
        {
            // The path has no leading slash, so it resolves against the app's base URI rather than
            // the current page.
            NavigationManager.NavigateTo("Login");
        }

        private void NavigateToLogout()
        {
            NavigationManager.NavigateTo("Logout");
        }

        /// <summary>
        /// Stays null until the first-render fetch finds at least one event; FirstOrDefault on an
        /// empty list also leaves it null.
        /// </summary>
        private Event? nextEvent = null;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // This runs after the first render rather than in OnInitializedAsync, so the rendered
            // iframe is already in the DOM when the module is called.
            if (firstRender) // Only execute this once
            {
                // Attempt to find the next upcoming event
                try
                {
                    var upcomingEvents = await Http.GetFromJsonAsync<List<Event>>("Event/upcoming/1");
                    if (upcomingEvents is not null)
                    {
                        nextEvent = upcomingEvents.FirstOrDefault();
                    }
                }
                catch (Exception)
                {
                    // Any fetch or deserialization failure is swallowed here, so nextEvent stays
                    // null and the default video is chosen below.
                    Console.WriteLine("Unable to get upcoming event.");
                }


                // Unlike the fetch, the import and the module calls below are not wrapped in
                // try/catch, so a failure there propagates out of the render callback.
                module = await jsr.InvokeAsync<IJSInProcessObjectReference>("import",
                    $"/js/YouTubeBackground.js");


                // Called before setYouTubeVideo on every first render, whichever video is chosen.
                await module.InvokeVoidAsync("adjustVideoSize");


                // An event whose BackgroundYouTubeVideo is null or empty falls through to the
                // fallback id, the same as having no event.
                if (nextEvent is not null && !string.IsNullOrEmpty(nextEvent.BackgroundYouTubeVideo))
                {
                    Console.WriteLine("Using background video for upcoming event. " + nextEvent.BackgroundYouTubeVideo);
                    await module.InvokeVoidAsync("setYouTubeVideo", nextEvent.BackgroundYouTubeVideo);
                }
                else
                {
                    await module.InvokeVoidAsync("setYouTubeVideo", "gZPTyHhvErg");
                    Console.WriteLine("Using default background video");
                }
            }
        }

        /// <summary>
        /// Assigned only on the first render; until then it is null.
        /// </summary>
        private IJSInProcessObjectReference module;

        public async ValueTask DisposeAsync()
        {
            // The null check covers disposal before the first render has finished importing the
            // module, or after the import failed.
            if (module is not null)
                await module.DisposeAsync();
        }
    }
}
