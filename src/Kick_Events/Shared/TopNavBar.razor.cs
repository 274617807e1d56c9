/*
 * Builds the site's fixed top navigation bar directly in the render tree: brand and page links, an
 * admin link gated by role, a username search, a log-in or profile button depending on sign-in
 * state, an install button and a notification bell. During initialization it reads the
 * authentication state and registers two SignalR hub handlers. One handler sets the bell's count
 * and the other clears cached entries through the cache service. The hub connection is started
 * only for signed-in users. After the first render it asks JavaScript whether the app runs
 * standalone and whether it is installed, and those answers decide whether the install button is
 * drawn. A NotifPopup rendered after the nav is captured by reference so that the bell, or a
 * shownotif=1 query on arrival, can open it.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Web;


namespace Kick_Events.Shared
{
    public class TopNavBar : ComponentBase
    {
        [Inject]
        private IJSRuntime JS { get; set; }
        [Inject]
        private AuthenticationStateProvider AuthenticationStateProvider { get; set; }
        [Inject]
        private Services.CacheService cacheService { get; set; }
        [Inject]
        private HubConnection hubConnection { get; set; }
        [Inject]
        private HttpClient Http { get; set; }
        /// <summary>
        /// Assigned by the reference capture at the end of BuildRenderTree once the popup child has
        /// rendered; ShowNotifications calls through this field.
        /// </summary>
        private NotifPopup notifPopup;
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        /// <summary>
        /// Set by the hub's UpdateNotificationCount message; the bell draws its badge only while
        /// this is above zero.
        /// </summary>
        private int NotificationCount { get; set; } = 0;
        /// <summary>
        /// Null until JavaScript has answered, then "Standalone" or "Not standalone"; the null
        /// state lets OnAfterRenderAsync run its detection once, and only the exact string
        /// "Standalone" hides the install button.
        /// </summary>
        private string _displayMode { get; set; }
        /// <summary>
        /// Filled from the isInstalled JavaScript call after the first render; together with
        /// _displayMode it decides whether the install button appears.
        /// </summary>
        private bool _isInstalled { get; set; }
        private string SearchText { get; set; }
        /// <summary>
        /// Bound two-way with AccountSearch; any value arriving through AccountIdChanged is stored
        /// here and immediately triggers SearchProfile.
        /// </summary>
        private Guid accountID { get; set; }

        /// <summary>
        /// Sequence numbers are fixed literals so the renderer can match elements between renders;
        /// keep them unique and in order when inserting markup, including inside the nested
        /// fragments.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "nav");
            builder.AddAttribute(1, "class", "navbar navbar-expand-lg navbar-dark bg-transparent sticky-top my-0 py-0");
            // Fixed positioning at full width with a high z-index keeps the bar above scrolling
            // page content.
            builder.AddAttribute(2, "style", "position: fixed; width: 100%; z-index: 1000;");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "container-fluid mt-0 mb-2 pt-2");
            builder.AddAttribute(5, "style", "background-color: rgba(0, 0, 0, 0.90);");

            //Brand
            builder.OpenElement(6, "a");
            builder.AddAttribute(7, "class", "navbar-brand cursor-pointer");
            // The brand uses the same handler as the Home link, so both go to the root path.
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToHome));
            builder.AddMarkupContent(9, "<img src=\"/images/KTN-Logos/KTN Trans.png\" alt width=\"30\" height=\"30\" class=\"d-inline-block align-text-top me-3 pt-0 cursor-pointer\">Kick Tournament Network");
            builder.CloseElement();

            // The Bootstrap toggler finds the collapsible menu through
            // data-bs-target="#navbarNav", so it depends on the id set on the div below.
            builder.AddMarkupContent(11, "<button class=\"navbar-toggler mb-1 border-0\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#navbarNav\" aria-controls=\"navbarNav\" aria-expanded=\"false\" aria-label=\"Toggle navigation\"><span class=\"navbar-toggler-icon\"></span></button>");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "collapse navbar-collapse justify-content-end");
            // Must stay "navbarNav" to match the toggler's data-bs-target and aria-controls.
            builder.AddAttribute(14, "id", "navbarNav");

            builder.OpenElement(15, "ul");
            builder.AddAttribute(16, "class", "navbar-nav");

            //Home
            builder.OpenElement(17, "li");
            builder.AddAttribute(18, "class", "nav-item mx-1 pt-2");
            builder.OpenElement(19, "a");
            builder.AddAttribute(20, "class", "nav-link cursor-pointer");
            builder.AddAttribute(21, "aria-current", "page");
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToHome));
            builder.AddContent(23, "Home");
            builder.CloseElement();
            builder.CloseElement();

            //Events
            builder.OpenElement(25, "li");
            builder.AddAttribute(26, "class", "nav-item mx-1 pt-2");
            builder.OpenElement(27, "a");
            builder.AddAttribute(28, "class", "nav-link cursor-pointer");
            builder.AddAttribute(29, "aria-current", "page");
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToEvents));
            builder.AddContent(31, "Events");
            builder.CloseElement();
            builder.CloseElement();

            //Games
            builder.OpenElement(33, "li");
            builder.AddAttribute(34, "class", "nav-item mx-1 pt-2");
            builder.OpenElement(35, "a");
            builder.AddAttribute(36, "class", "nav-link cursor-pointer");
            builder.AddAttribute(37, "aria-current", "page");
            builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToGames));
            builder.AddContent(39, "Games");
            builder.CloseElement();
            builder.CloseElement();

            //Merch
            builder.AddMarkupContent(41, "<li class=\"nav-item mx-1 pt-2\"><a class=\"nav-link cursor-pointer\" onclick=\"window.open('https://merch-store.example/', '_blank');\">Merch</a></li>");

            //Staff
            builder.OpenElement(42, "li");
            builder.AddAttribute(43, "class", "nav-item mx-1 pt-2");
            builder.OpenElement(44, "a");
            builder.AddAttribute(45, "class", "nav-link cursor-pointer");
            builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToTeam));
            builder.AddContent(47, "Staff");
            builder.CloseElement();
            builder.CloseElement();

            //FAQ
            builder.OpenElement(49, "li");
            builder.AddAttribute(50, "class", "nav-item mx-1 pt-2");
            builder.OpenElement(51, "a");
            builder.AddAttribute(52, "class", "nav-link cursor-pointer");
            builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToFAQ));
            builder.AddContent(54, "FAQ");
            builder.CloseElement();
            builder.CloseElement();

            //Admin panel for staff roles
            builder.OpenComponent<AuthorizeView>(56);
            // AuthorizeView treats this as a comma-separated list, showing the Admin Panel link to
            // a user in any one of the three roles.
            builder.AddComponentParameter(57, "Roles", "Admin,Caster,Gamemaster");
            builder.AddAttribute(58, "Authorized", (RenderFragment<AuthenticationState>)(context => adminBuilder =>
            {
                adminBuilder.OpenElement(59, "li");
                adminBuilder.AddAttribute(60, "class", "nav-item mx-1 pt-2");
                adminBuilder.OpenElement(61, "a");
                adminBuilder.AddAttribute(62, "class", "nav-link cursor-pointer");
                adminBuilder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToAdmin));
                adminBuilder.AddContent(64, "Admin Panel");
                adminBuilder.CloseElement();
                adminBuilder.CloseElement();
            }));
            builder.CloseComponent();

            //Account search
            builder.OpenElement(66, "li");
            builder.AddAttribute(67, "class", "nav-item mx-2 mb-3 pt-2");
            builder.OpenComponent<EditForm>(68);
            // The component itself is the form model because the search state lives in its own
            // properties.
            builder.AddComponentParameter(69, "Model", this);
            builder.AddComponentParameter(70, "class", "d-flex");
            builder.AddComponentParameter(71, "role", "search");
            builder.AddAttribute(72, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                formBuilder.OpenComponent<AccountSearch>(73);
                formBuilder.AddComponentParameter(74, "Placeholder", "Search Username");
                formBuilder.AddComponentParameter(75, "TextBoxClass", "d-flex form-control rounded-5 glow-min");
                formBuilder.AddComponentParameter(76, "Value", SearchText);
                // Copying each typed value back into SearchText means the next render passes the
                // current text back as Value instead of resetting the box.
                formBuilder.AddComponentParameter(77, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SearchText = value));
                formBuilder.AddComponentParameter(78, "AccountId", accountID);
                // Picking an account stores its id first, because SearchProfile reads accountID to
                // build the profile address.
                formBuilder.AddComponentParameter(79, "AccountIdChanged", EventCallback.Factory.Create<Guid>(this, value =>
                {
                    accountID = value;
                    SearchProfile();
                }));
                formBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            //Log in
            builder.OpenComponent<AuthorizeView>(81);
            // Only the NotAuthorized fragment is given, so this view shows Log In to anonymous
            // users, while the separate view below shows Profile to signed-in users.
            builder.AddAttribute(82, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => loginBuilder =>
            {
                loginBuilder.OpenElement(83, "li");
                loginBuilder.AddAttribute(84, "class", "nav-item mx-2 mb-3 pt-2");
                loginBuilder.OpenElement(85, "a");
                loginBuilder.OpenElement(86, "button");
                loginBuilder.AddAttribute(87, "type", "button");
                loginBuilder.AddAttribute(88, "class", "btn btn-primary px-4 rounded-5 glow-white rounded-5");
                loginBuilder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToLogin));
                loginBuilder.AddContent(90, "Log In");
                loginBuilder.CloseElement();
                loginBuilder.CloseElement();
                loginBuilder.CloseElement();
            }));
            builder.CloseComponent();

            //Profile
            builder.OpenComponent<AuthorizeView>(92);
            builder.AddAttribute(93, "Authorized", (RenderFragment<AuthenticationState>)(context => profileBuilder =>
            {
                profileBuilder.OpenElement(94, "li");
                profileBuilder.AddAttribute(95, "class", "nav-item mx-2 mb-3 pt-2");
                profileBuilder.OpenElement(96, "a");
                profileBuilder.OpenElement(97, "button");
                profileBuilder.AddAttribute(98, "type", "button");
                profileBuilder.AddAttribute(99, "class", "btn btn-primary px-4 rounded-5 glow-white rounded-5");
                profileBuilder.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToProfile));
                profileBuilder.AddContent(101, "Profile");
                profileBuilder.CloseElement();
                profileBuilder.CloseElement();
                profileBuilder.CloseElement();
            }));
            builder.CloseComponent();

            //Install app button, only when not installed and not running standalone
            if (!_isInstalled && _displayMode != "Standalone")
            {
                // On the first render _displayMode is null and _isInstalled is false, so the
                // button shows; after detection it disappears if the app reports installed or
                // standalone.
                builder.OpenElement(102, "li");
                builder.AddAttribute(103, "class", "nav-item mx-2 mb-3 pt-2");
                builder.OpenElement(104, "button");
                builder.AddAttribute(105, "type", "button");
                builder.AddAttribute(106, "class", "btn btn-primary px-4 rounded-5 glow-white rounded-5");
                builder.AddAttribute(107, "title", "Install App");
                builder.AddAttribute(108, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, installPWA));
                builder.AddMarkupContent(109, "<i class=\"bi bi-download\"></i>");
                builder.CloseElement();
                builder.CloseElement();
            }

            //Notifications bell
            builder.OpenComponent<AuthorizeView>(110);
            builder.AddAttribute(111, "Authorized", (RenderFragment<AuthenticationState>)(context => notifBuilder =>
            {
                notifBuilder.OpenElement(112, "li");
                notifBuilder.AddAttribute(113, "class", "nav-item pt-2");
                notifBuilder.OpenElement(114, "div");
                notifBuilder.AddAttribute(115, "class", "notif");
                notifBuilder.AddAttribute(116, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowNotifications));
                notifBuilder.AddMarkupContent(117, "<i class=\"bi bi-bell-fill\"></i>");
                // A count of zero, or any negative value, leaves the bell without a badge; for
                // example, a pushed count of 3 shows "3".
                if (NotificationCount > 0)
                {
                    notifBuilder.OpenElement(118, "span");
                    notifBuilder.AddAttribute(119, "class", "button_badge rounded");
                    notifBuilder.AddContent(120, NotificationCount);
                    notifBuilder.CloseElement();
                }
                notifBuilder.CloseElement();
                notifBuilder.CloseElement();
            }));
            builder.CloseComponent();

            // These four closes end the ul, the collapse div, the container div and the nav, in
            // that order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Rendered outside the nav so the popup is not confined to the bar; the capture below
            // gives ShowNotifications its reference.
            builder.OpenComponent<NotifPopup>(122);
            builder.AddComponentReferenceCapture(123, value => notifPopup = (NotifPopup)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Control returns to the event system at the first await, so the explicit StateHasChanged
        /// is what shows the new display mode once both JavaScript calls have finished.
        /// </summary>
        private async void installPWA()
        {
            await JS.InvokeVoidAsync("BlazorPWA.installPWA");
            var _isStandalone = await JS.InvokeAsync<bool>("isStandalone");
            // If isStandalone returns true after installation, _displayMode becomes "Standalone"
            // and the next render omits the install button.
            _displayMode = _isStandalone ? "Standalone" : "Not standalone";
            StateHasChanged();
        }

        /// <summary>
        /// JavaScript is called only after the first render, and the null check on _displayMode
        /// keeps the detection to a single pass.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender && _displayMode == null)
            {
                //JSInterop function that detects if app is standalone or from browser
                var _isStandalone = await JS.InvokeAsync<bool>("isStandalone");
                _displayMode = _isStandalone ? "Standalone" : "Not standalone";

                _isInstalled = await JS.InvokeAsync<bool>("isInstalled");
                // The first render has already happened without these answers, so this extra
                // render applies the install-button decision.
                StateHasChanged();
            }
        }

        /// <summary>
        /// Opens the popup through the captured reference; it is called from the bell's click and
        /// from initialization when the address asks for notifications.
        /// </summary>
        private void ShowNotifications()
        {
            notifPopup.Show();
        }

        /// <summary>
        /// The chosen id is copied before both search fields are cleared, so the box empties but
        /// navigation still uses the selection; for example, picking account g leads to
        /// /Profile?userid=g with an empty search box.
        /// </summary>
        private void SearchProfile()
        {
            Guid search = accountID;
            SearchText = "";
            accountID = Guid.Empty;
            StateHasChanged();
            NavigationManager.NavigateTo($"/Profile?userid={search}");

        }

        /// <summary>
        /// Handlers are registered before the connection is started, so messages that arrive right
        /// after the start are not lost.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            //Get User Authentication State
            var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
            var user = authState.User;

            //Subscribe to hub messages for the notification count and cache clearing
            hubConnection.On<int>("UpdateNotificationCount", count =>
            {
                NotificationCount = count;
                StateHasChanged();
            });

            // The literal "all" empties the whole cache; any other string is passed on as a path
            // whose cached item should be removed.
            hubConnection.On<string>("ClearCachePath", async key =>
            {
                if (key == "all")
                {
                    await cacheService.ClearAllAsync();
                }
                else
                {
                    await cacheService.RemoveCacheItemByPathAsync(key);
                }
            });

            // Connect to the hub
            if (user.Identity.IsAuthenticated)
            {
                // StartAsync is called only from the Disconnected state, since the SignalR client
                // rejects a start while connecting, connected or reconnecting.
                if (hubConnection.State == HubConnectionState.Disconnected)
                {
                    await hubConnection.StartAsync();
                }
            }

            if (user.Identity.IsAuthenticated)
            {
                // Lower-casing the URI makes the match case-insensitive, and it matches the text
                // anywhere in the address, not only as a query key.
                if (NavigationManager.Uri.ToLower().Contains("shownotif=1"))
                    ShowNotifications();
            }
        }

        private void NavigateToHome()
        {
            NavigationManager.NavigateTo("/");
        }
        private void NavigateToScoreboard()
        {
            NavigationManager.NavigateTo("/Scoreboard");
        }

        private void NavigateToEvents()
        {
            NavigationManager.NavigateTo("/Events");
        }
        private void NavigateToTeam()
        {
            NavigationManager.NavigateTo("/Team");
        }


        private void NavigateToProfile()
        {
            NavigationManager.NavigateTo("/Profile");
        }

        private void NavigateToAdmin()
        {
            NavigationManager.NavigateTo("/Admin");
        }

        private void NavigateToPolicy()
        {
            NavigationManager.NavigateTo("/UserAgreement");
        }

        private void NavigateToTeamManager()
        {
            NavigationManager.NavigateTo("/TeamManagement");
        }

        private void NavigateToFAQ()
        {
            NavigationManager.NavigateTo("/FAQ");
        }

        /// <summary>
        /// Without a leading slash, "Login" is resolved against the app's base URI.
        /// </summary>
        private void NavigateToLogin()
        {
            NavigationManager.NavigateTo("Login");
        }
        private void NavigateToGames()
        {
            NavigationManager.NavigateTo("/Games");
        }

    }
}
