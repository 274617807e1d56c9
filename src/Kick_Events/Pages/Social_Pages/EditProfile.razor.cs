/*
 * A Blazor page at /Profile/Edit that loads one account's profile, gamertags, upcoming event
 * registrations and team lists over HTTP, and renders them as form controls bound directly to
 * in-memory fields. OnInitializedAsync awaits GetProfileData first because that call sets
 * editUserId. Only after that does it start the team and game-type loaders, which run unawaited
 * and each call StateHasChanged when their data arrives. Input changes write back into
 * profileAccount, userGameAccounts and the password and email buffers, and SaveAll validates those
 * values and sends them back with PATCH and POST requests. Row buttons for events and teams call
 * the API and then reload the lists they affect.
 */
using Kick_Events.Services;
using KickEventsDataTier.Auth;
using KickEventsDataTier.DTO;
using KickEventsDataTier.Enum;
using KickEventsDataTier.Models;
using KickEventsDataTier.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;
using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Security.Claims;


namespace Kick_Events.Pages.Social_Pages
{
    /// <summary>
    /// Only authenticated users can reach this page through the router. The route accepts an
    /// optional ?userid= query value, which SupplyParameterFromQuery binds to userid; when the
    /// query has none, userid stays Guid.Empty.
    /// </summary>
    [Authorize]
    [Route("/Profile/Edit")]
    public class EditProfile : ComponentBase
    {

        /// <summary>
        /// Services supplied by dependency injection. The = null! initialisers only silence
        /// nullable warnings, because the framework sets each injected property before
        /// OnInitializedAsync runs.
        /// </summary>
        [Inject]
        private CacheService cacheService { get; set; } = null!;
        /// <summary>
        /// Declared nullable, and dereferenced with ! in SaveAll only on the password-change path,
        /// where it is stopped before the sign-out.
        /// </summary>
        [Inject]
        private HubConnection? hubConnection { get; set; }
        [Inject]
        private IJSRuntime jsr { get; set; } = null!;
        [Inject]
        private CustomAuthenticationStateProvider authStateProvider { get; set; } = null!;
        [Inject]
        private HttpClient Http { get; set; } = null!;
        [Inject]
        private NavigationManager NavigationManager { get; set; } = null!;

        /// <summary>
        /// Target account chosen by the query string. GetProfileData uses it to pick the edited
        /// account only when the caller is an admin. Otherwise it only feeds the cache check there
        /// and the choice of profile URL after SaveAll.
        /// </summary>
        [SupplyParameterFromQuery]
        [Parameter]
        public Guid userid { get; set; }

        /// <summary>
        /// The account being edited. Every profile input binds directly to its properties, so edits
        /// change this object in place and SaveAll sends the whole object back. It starts as an
        /// empty Account so the first render, before any data arrives, has an object to bind to.
        /// </summary>
        private Account profileAccount { get; set; } = new Account();
        /// <summary>
        /// Password and email buffers are kept apart from profileAccount so a change is applied
        /// only after it matches its confirmation field in SaveAll. GetProfileData seeds both email
        /// buffers with the stored email. The password buffers start empty, which SaveAll reads as
        /// no password change.
        /// </summary>
        private string newPassword = string.Empty;
        private string newPasswordConfirm = string.Empty;
        private string newEmail = string.Empty;
        private string newEmailConfirm = string.Empty;
        private string profilePicURL = "/images/DefaultProfile.png";
        /// <summary>
        /// Upcoming registrations of the edited account, shown in the Upcoming Events table and
        /// replaced on every GetProfileData call.
        /// </summary>
        private List<EventRegistrationDTO> eventRegistrations { get; set; } = new List<EventRegistrationDTO>();
        /// <summary>
        /// Team lists for the three tables under Team Settings, each filled by its own loader.
        /// teamsJoined also supplies the Team Name column of the events table, matched by event id.
        /// </summary>
        private List<Team> teamsOwned = new List<Team>();
        private List<Team> teamsJoined = new List<Team>();
        private List<Team> teamsInvited = new List<Team>();
        /// <summary>
        /// The signed-in account as returned by /account/me. It is compared with userid and
        /// editUserId to decide the admin override and whether the cached /account/me entry must be
        /// refreshed.
        /// </summary>
        private Account loggedInUser { get; set; } = new Account();


        /// <summary>
        /// Handler for the Manage Teams button. The false argument makes it a normal client-side
        /// navigation rather than a forced full page load.
        /// </summary>
        private void NavigateToTeamManager()
        {
            NavigationManager.NavigateTo("/TeamManagement", false);
        }
        /// <summary>
        /// Game account types offered by the site, loaded by GetGameAccountTypes. The Gamertags
        /// section renders one input per entry.
        /// </summary>
        private List<GameAccountType> gameAccountTypes = new List<GameAccountType>();
        /// <summary>
        /// Saved gamertags of the edited account. Rendering adds a blank entry for each type that
        /// has none, so after a render this list holds at least one item per type shown, and
        /// SaveAll PATCHes them all, blank ones included.
        /// </summary>
        private List<UserGameAccount> userGameAccounts = new List<UserGameAccount>();

        //  Id of the account whose profile is being edited
        private Guid editUserId { get; set; }
        private bool userIsAdmin { get; set; } = false;


        /// <summary>
        /// Render tree built by hand in place of Razor markup. Every Open/Add call carries a
        /// sequence number fixed for its call site, and the diff matches frames between renders by
        /// these numbers, so they must not be computed at run time. Sequence numbers only need to
        /// rise along the code, so gaps are allowed. Loops reuse the same numbers for every row,
        /// and rows are then paired by position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // The spacer breaks and heading never change, so each goes in as a single raw markup
            // frame.
            __builder.AddMarkupContent(0, "<br>\r\n<br>\r\n<br>\r\n<br>\r\n<br>\r\n");
            __builder.AddMarkupContent(1, "<div class=\"col-12 text-center\"><h1>Edit User Profile</h1></div>\r\n");

            // Profile details
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "container");
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "col-12 row px-4 py-4 mx-auto bg-dark rounded");

            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", "col-lg-6 col-12");
            __builder.OpenElement(8, "div");
            __builder.AddAttribute(9, "class", "row");
            __builder.OpenElement(10, "div");
            __builder.AddAttribute(11, "class", "col-auto");
            // With no URL set, the default picture is emitted as fixed markup. Otherwise an img
            // element takes the URL. Both branches sit in the same col-auto div, so when the
            // Profile Image URL input below commits a new value, the next render switches between
            // them.
            if (string.IsNullOrEmpty(profileAccount.ProfilePicURL))
            {
                __builder.AddMarkupContent(12, "<img style=\"border-radius: 50%; width: 100px; height: 100px; object-fit: cover;\" src=\"images/DefaultProfile.png\">");
            }
            else
            {
                __builder.OpenElement(13, "img");
                __builder.AddAttribute(14, "style", "border-radius: 50%; width: 100px; height: 100px; object-fit: cover;");
                __builder.AddAttribute(15, "src", profileAccount.ProfilePicURL);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(16, "\r\n");
            __builder.OpenElement(17, "div");
            __builder.AddAttribute(18, "class", "col-auto");
            __builder.OpenElement(19, "div");
            __builder.AddAttribute(20, "class", "col-12 text-start");
            __builder.AddMarkupContent(21, "<label class=\"form-label mt-3\">Streaming Platform</label>\r\n");
            // InputSelect bound to the platform enum. Value, ValueChanged and ValueExpression
            // together form the two-way binding that @bind-Value would generate, and InputBase
            // needs ValueExpression to identify the bound field.
            __builder.OpenComponent<InputSelect<StreamingPlatformEnum>>(22);
            __builder.AddComponentParameter(23, "class", "form-select");
            __builder.AddComponentParameter(24, "Value", profileAccount.StreamingPlatform);
            __builder.AddComponentParameter(25, "ValueChanged", EventCallback.Factory.Create<StreamingPlatformEnum>(this, value => profileAccount.StreamingPlatform = value));
            __builder.AddComponentParameter(26, "ValueExpression", (Expression<Func<StreamingPlatformEnum>>)(() => profileAccount.StreamingPlatform));
            __builder.AddComponentParameter(27, "ChildContent", (RenderFragment)(options =>
            {
                // Builds one option per enum value, in the order Enum.GetValues returns them. The
                // value's name serves as both the option value and its text, so InputSelect can
                // parse the selected string back to the enum.
                foreach (StreamingPlatformEnum platform in System.Enum.GetValues<StreamingPlatformEnum>())
                {
                    options.OpenElement(28, "option");
                    options.AddAttribute(29, "value", platform);
                    options.AddContent(30, platform);
                    options.CloseElement();
                }
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(31, "\r\n");
            __builder.OpenElement(32, "div");
            __builder.AddAttribute(33, "class", "input-group mt-1");
            __builder.OpenElement(34, "span");
            __builder.AddAttribute(35, "class", "input-group-text desktop");
            // Prefix text showing the platform's base URL. It is recomputed on each render, so it
            // follows the select's current value.
            __builder.AddContent(36, Utils.GetStreamingPlatformURL(profileAccount.StreamingPlatform));
            __builder.CloseElement();
            __builder.AddMarkupContent(37, "\r\n");
            // This AddTextInput call uses the single outer sequence 38 for its region. The jump to
            // 46 afterwards causes no clash because the helper numbers its own frames inside that
            // region.
            AddTextInput<InputText>(__builder, 38, profileAccount.PlatformUsername, value => profileAccount.PlatformUsername = value, () => profileAccount.PlatformUsername,
                new Dictionary<string, object> { ["type"] = "text", ["class"] = "form-control", ["placeholder"] = "Userename", ["autocomplete"] = "off" });
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(46, "\r\n");

            __builder.OpenElement(47, "div");
            __builder.AddAttribute(48, "class", "col-12 text-start");
            __builder.AddMarkupContent(49, "<label class=\"form-label mt-4\">Discord Username</label>\r\n");
            __builder.OpenElement(50, "div");
            __builder.AddAttribute(51, "class", "input-group mb-3");
            AddTextInput<InputText>(__builder, 52, profileAccount.DiscordName, value => profileAccount.DiscordName = value, () => profileAccount.DiscordName,
                new Dictionary<string, object> { ["type"] = "text", ["class"] = "form-control", ["placeholder"] = "Discord Username", ["aria-label"] = "Discord Username" });
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(60, "\r\n");

            __builder.OpenElement(61, "div");
            __builder.AddAttribute(62, "class", "row justify-content-start mt-4");
            __builder.AddMarkupContent(63, "<label class=\"form-label\">First & Last Name</label>\r\n");
            __builder.OpenElement(64, "div");
            __builder.AddAttribute(65, "class", "input-group col-auto");
            AddTextInput<InputText>(__builder, 66, profileAccount.FirstName, value => profileAccount.FirstName = value, () => profileAccount.FirstName,
                new Dictionary<string, object> { ["aria-label"] = "First name", ["class"] = "form-control" });
            __builder.AddMarkupContent(72, "\r\n");
            AddTextInput<InputText>(__builder, 73, profileAccount.LastName, value => profileAccount.LastName = value, () => profileAccount.LastName,
                new Dictionary<string, object> { ["aria-label"] = "Last name", ["class"] = "form-control" });
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(79, "\r\n");

            __builder.OpenElement(80, "p");
            __builder.AddAttribute(81, "class", "col-auto fs-6 mt-4");
            __builder.AddMarkupContent(82, "<label class=\"form-label\">BIO</label>\r\n");
            AddTextInput<InputTextArea>(__builder, 83, profileAccount.Bio, value => profileAccount.Bio = value, () => profileAccount.Bio,
                new Dictionary<string, object> { ["class"] = "form-control", ["placeholder"] = "About you.", ["autocomplete"] = "off" });
            __builder.CloseElement();
            __builder.AddMarkupContent(90, "\r\n");

            __builder.AddMarkupContent(91, "<label class=\"form-label mt-4\">PayPal Account</label>\r\n");
            __builder.OpenElement(92, "div");
            __builder.AddAttribute(93, "class", "input-group");
            AddTextInput<InputText>(__builder, 94, profileAccount.PayPalAccount, value => profileAccount.PayPalAccount = value, () => profileAccount.PayPalAccount,
                new Dictionary<string, object> { ["type"] = "email", ["class"] = "form-control", ["placeholder"] = "PayPal Email" });
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(101, "\r\n");

            // Social accounts
            __builder.OpenElement(102, "div");
            __builder.AddAttribute(103, "class", "col-lg-6 col-12 desktop");
            __builder.AddMarkupContent(104, "<label class=\"form-label mt-3\"><i class=\"bi bi-twitter-x\"></i> Username</label>\r\n");
            __builder.OpenElement(105, "div");
            __builder.AddAttribute(106, "class", "input-group");
            AddTextInput<InputText>(__builder, 107, profileAccount.XName, value => profileAccount.XName = value, () => profileAccount.XName,
                new Dictionary<string, object> { ["type"] = "text", ["class"] = "form-control", ["placeholder"] = "Username", ["aria-label"] = "X Username" });
            __builder.CloseElement();
            __builder.AddMarkupContent(115, "\r\n");

            __builder.AddMarkupContent(116, "<label class=\"form-label mt-5\">TikTok Username</label>\r\n");
            __builder.OpenElement(117, "div");
            __builder.AddAttribute(118, "class", "input-group");
            AddTextInput<InputText>(__builder, 119, profileAccount.TikTokName, value => profileAccount.TikTokName = value, () => profileAccount.TikTokName,
                new Dictionary<string, object> { ["type"] = "text", ["class"] = "form-control", ["placeholder"] = "TikTok Username", ["aria-label"] = "TikTok Username" });
            __builder.CloseElement();
            __builder.AddMarkupContent(127, "\r\n");

            __builder.AddMarkupContent(128, "<label class=\"form-label mt-5\">YouTube Username</label>\r\n");
            __builder.OpenElement(129, "div");
            __builder.AddAttribute(130, "class", "input-group");
            AddTextInput<InputText>(__builder, 131, profileAccount.YouTubeName, value => profileAccount.YouTubeName = value, () => profileAccount.YouTubeName,
                new Dictionary<string, object> { ["type"] = "text", ["class"] = "form-control", ["placeholder"] = "YouTube Username", ["aria-label"] = "YouTube Username" });
            __builder.CloseElement();
            __builder.AddMarkupContent(139, "\r\n");

            __builder.AddMarkupContent(140, "<label class=\"form-label mt-5\">Profile Image URL</label>\r\n");
            // Binds ProfilePicURL, the same property that chooses between the default image and a
            // custom img at the top of the form.
            AddTextInput<InputText>(__builder, 141, profileAccount.ProfilePicURL, value => profileAccount.ProfilePicURL = value, () => profileAccount.ProfilePicURL,
                new Dictionary<string, object> { ["type"] = "text", ["class"] = "form-control", ["placeholder"] = "https://files.kick.com/...", ["autocomplete"] = "off" });
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(149, "\r\n");

            // Password and email
            __builder.OpenElement(150, "div");
            __builder.AddAttribute(151, "class", "container mt-5");
            __builder.OpenElement(152, "div");
            __builder.AddAttribute(153, "class", "row");
            __builder.OpenElement(154, "div");
            __builder.AddAttribute(155, "class", "col-lg-6 col-auto");
            __builder.OpenElement(156, "div");
            __builder.AddAttribute(157, "class", "row g-3 align-items-center");
            __builder.AddMarkupContent(158, "<div class=\"col-4\"><label class=\"col-form-label\">New Password:</label></div>\r\n");
            __builder.OpenElement(159, "div");
            __builder.AddAttribute(160, "class", "col-8");
            // The password inputs bind to local buffers rather than to profileAccount, and
            // type=password only masks the text in the browser.
            AddTextInput<InputText>(__builder, 161, newPassword, value => newPassword = value, () => newPassword,
                new Dictionary<string, object> { ["type"] = "password", ["class"] = "form-control", ["aria-describedby"] = "passwordHelpBlock" });
            __builder.CloseElement();
            __builder.AddMarkupContent(168, "\r\n");
            __builder.AddMarkupContent(169, "<div class=\"col-4\"><label for class=\"col-form-label\">Confirm Password:</label></div>\r\n");
            __builder.OpenElement(170, "div");
            __builder.AddAttribute(171, "class", "col-8");
            AddTextInput<InputText>(__builder, 172, newPasswordConfirm, value => newPasswordConfirm = value, () => newPasswordConfirm,
                new Dictionary<string, object> { ["type"] = "password", ["class"] = "form-control", ["aria-describedby"] = "passwordHelpBlock" });
            __builder.CloseElement();
            __builder.AddMarkupContent(179, "\r\n");
            __builder.AddMarkupContent(180, "<div class=\"col-12\"><span id=\"passwordHelpInline\" class=\"form-text text-warning\">\r\n\t\t\t\t\t\tPasswords must contain 8 characters with at least 1 uppercase, 1 lowercase, 1 number, and must match.\r\n\t\t\t\t\t</span></div>");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(181, "\r\n");

            __builder.OpenElement(182, "div");
            __builder.AddAttribute(183, "class", "col-lg-6 col-auto");
            __builder.OpenElement(184, "div");
            __builder.AddAttribute(185, "class", "row g-3 align-items-center");
            __builder.AddMarkupContent(186, "<div class=\"col-3\"><label class=\"col-form-label\">Email:</label></div>\r\n");
            __builder.OpenElement(187, "div");
            __builder.AddAttribute(188, "class", "col-9");
            AddTextInput<InputText>(__builder, 189, newEmail, value => newEmail = value, () => newEmail,
                new Dictionary<string, object> { ["type"] = "email", ["class"] = "form-control", ["placeholder"] = "name@example.com" });
            __builder.CloseElement();
            __builder.AddMarkupContent(196, "\r\n");
            __builder.AddMarkupContent(197, "<div class=\"col-3\"><label class=\"col-form-label\">Confirm Email:</label></div>\r\n");
            __builder.OpenElement(198, "div");
            __builder.AddAttribute(199, "class", "col-9");
            AddTextInput<InputText>(__builder, 200, newEmailConfirm, value => newEmailConfirm = value, () => newEmailConfirm,
                new Dictionary<string, object> { ["type"] = "email", ["class"] = "form-control", ["placeholder"] = "verify email" });
            __builder.CloseElement();
            __builder.AddMarkupContent(207, "\r\n");
            __builder.AddMarkupContent(208, "<div class=\"col-12\"><span id=\"passwordHelpInline\" class=\"form-text text-warning\">\r\n\t\t\t\t\t\tEmails must match.\r\n\t\t\t\t\t</span></div>");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(209, "\r\n");

            // Gamertags
            __builder.OpenElement(210, "div");
            __builder.AddAttribute(211, "class", "row justify-content-center mt-5");
            __builder.OpenElement(212, "div");
            __builder.AddAttribute(213, "class", "col-lg-6 text-center");
            __builder.AddMarkupContent(214, "<h2 class=\"pt-5\">Gamertags</h2>");
            // The message shows when no game types have been loaded. Because GetGameAccountTypes
            // runs unawaited, the first render after initialisation can show this message until
            // that loader's StateHasChanged brings in the inputs.
            if (gameAccountTypes.Count > 0)
            {
                foreach (GameAccountType accountType in gameAccountTypes)
                {
                    // Finds the saved gamertag for this account and type. The match reads
                    // Account.Id and GameAccountType.Id directly, so each saved item needs both
                    // navigation properties filled.
                    UserGameAccount? ugaItem = userGameAccounts.Where(x => x.Account.Id == profileAccount.Id && x.GameAccountType.Id == accountType.Id).FirstOrDefault();
                    if (ugaItem is null)
                    {
                        // With no saved entry, a blank one is created for this account and type,
                        // visible on the profile by default. It is added to userGameAccounts so
                        // the next render finds it instead of creating another, and so SaveAll
                        // includes it.
                        ugaItem = new UserGameAccount() { Account = profileAccount, GameAccountType = accountType, GameAccountName = string.Empty, ShowOnProfile = true };
                        userGameAccounts.Add(ugaItem);
                    }
                    // Copying to a non-null local makes the setter and ValueExpression lambdas
                    // below capture this entry for their binding.
                    UserGameAccount gameAccount = ugaItem;
                    __builder.OpenElement(215, "label");
                    __builder.AddAttribute(216, "class", "form-label mt-3");
                    __builder.AddContent(217, accountType.Name);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(218, "\r\n");
                    __builder.OpenElement(219, "div");
                    __builder.AddAttribute(220, "class", "input-group mb-3");
                    // Every gamertag input shares outer sequence 221. The region opened in
                    // AddTextInput keeps each iteration's inner frames numbered on their own.
                    AddTextInput<InputText>(__builder, 221, gameAccount.GameAccountName, value => gameAccount.GameAccountName = value, () => gameAccount.GameAccountName,
                        new Dictionary<string, object> { ["type"] = "text", ["class"] = "form-control" });
                    __builder.CloseElement();
                }
            }
            else
            {
                __builder.AddMarkupContent(227, "<h3>No game account types found.</h3>");
            }
            __builder.AddMarkupContent(228, "<br><br>\r\n");
            __builder.OpenElement(229, "button");
            __builder.AddAttribute(230, "class", "btn btn-primary px-4 rounded-5 mx-1 my-4 col-auto text-center");
            // SaveAll is async void, so the callback cannot await it. The re-render the callback
            // triggers happens after SaveAll's first await, and later outcomes appear through
            // alerts or navigation.
            __builder.AddAttribute(231, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAll));
            __builder.AddContent(232, "Save All");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(233, "\r\n");

            // Event management
            __builder.OpenElement(234, "div");
            __builder.AddAttribute(235, "class", "row justify-content-center pt-5");
            __builder.OpenElement(236, "div");
            __builder.AddAttribute(237, "class", "col-lg-12");
            __builder.AddMarkupContent(238, "<h2>Event Management</h2>\r\n");
            __builder.OpenElement(239, "div");
            __builder.AddAttribute(240, "class", "accordion mb-5");
            __builder.AddAttribute(241, "id", "accordionExample");

            // Upcoming events
            __builder.OpenElement(242, "div");
            __builder.AddAttribute(243, "class", "accordion-item");
            __builder.AddMarkupContent(244, "<h2 class=\"accordion-header\"><button class=\"accordion-button collapsed\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#collapseOne\" aria-expanded=\"false\" aria-controls=\"collapseOne\">\r\n\t\t\t\t\t\t\tUpcoming Events\r\n\t\t\t\t\t\t</button></h2>\r\n");
            __builder.OpenElement(245, "div");
            __builder.AddAttribute(246, "id", "collapseOne");
            __builder.AddAttribute(247, "class", "accordion-collapse collapse");
            __builder.AddAttribute(248, "data-bs-parent", "#accordionExample");
            __builder.OpenElement(249, "div");
            __builder.AddAttribute(250, "class", "accordion-body");
            __builder.OpenElement(251, "table");
            __builder.AddAttribute(252, "class", "table table-dark table-hover");
            __builder.AddMarkupContent(253, "<thead style=\"color: #fff; font-size: 16px; background-color: #333;\"><tr><th scope=\"col\">Event</th>\r\n<th scope=\"col\">Team Name</th>\r\n<th scope=\"col\">Date</th>\r\n<th scope=\"col\">Controls</th></tr></thead>\r\n");
            __builder.OpenElement(254, "tbody");
            __builder.AddAttribute(255, "class", "table-group-divider");
            // One row per upcoming registration. Each foreach iteration gets its own er, so every
            // button lambda in a row refers to that row's registration id.
            foreach (EventRegistrationDTO er in eventRegistrations)
            {
                __builder.OpenElement(256, "tr");
                __builder.AddAttribute(257, "style", "color: #fff; border-block-color: #000; font-size: 14px; background-color: #555;");
                __builder.OpenElement(258, "td");
                __builder.AddContent(259, er.EventName);
                __builder.CloseElement();
                __builder.AddMarkupContent(260, "\r\n");
                __builder.OpenElement(261, "td");
                // The team name comes from the first joined team whose event id equals this
                // registration's event. With no such team, the cell is empty.
                __builder.AddContent(262, teamsJoined?.FirstOrDefault(x => x.Event?.Id == er.EventId)?.Name ?? string.Empty);
                __builder.CloseElement();
                __builder.AddMarkupContent(263, "\r\n");
                __builder.OpenElement(264, "td");
                // The stored start time is converted with ToLocalTime to the local zone of the
                // running process and printed as a culture-dependent short date.
                __builder.AddContent(265, er.EventStartDateTime.ToLocalTime().ToShortDateString());
                __builder.CloseElement();
                __builder.AddMarkupContent(266, "\r\n");
                __builder.OpenElement(267, "td");
                __builder.OpenElement(268, "div");
                __builder.AddAttribute(269, "class", "row justify-content-center");
                // Confirm appears only while SharedUtils.IsConfirmWindow accepts the start time
                // and the registration is still unconfirmed. Once the registration is confirmed,
                // the disabled Confirmed badge shows instead. An unconfirmed registration outside
                // that window shows neither, leaving Leave as the only control.
                if (SharedUtils.IsConfirmWindow(er.EventStartDateTime) && !er.IsConfirmed)
                {
                    __builder.OpenElement(270, "button");
                    __builder.AddAttribute(271, "class", "btn btn-primary px-3 mx-1 my-1 rounded-5 col-auto");
                    __builder.AddAttribute(272, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UserConfirmed(er.Id)));
                    __builder.AddContent(273, "Confirm");
                    __builder.CloseElement();
                }
                if (er.IsConfirmed)
                {
                    __builder.AddMarkupContent(274, "<button disabled class=\"btn btn-outline-success px-3 mx-1 my-1 rounded-5 col-auto\">Confirmed</button>");
                }
                // Leave is rendered for every registration, confirmed or not.
                __builder.OpenElement(275, "button");
                __builder.AddAttribute(276, "class", "btn btn-red px-3 mx-1 my-1 rounded-5 col-auto");
                __builder.AddAttribute(277, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Unregister(er.Id)));
                __builder.AddContent(278, " Leave");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(279, "\r\n");

            // Team settings
            __builder.OpenElement(280, "div");
            __builder.AddAttribute(281, "class", "accordion-item");
            __builder.AddMarkupContent(282, "<h2 class=\"accordion-header\"><button class=\"accordion-button collapsed\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#collapseTwo\" aria-expanded=\"false\" aria-controls=\"collapseTwo\">\r\n\t\t\t\t\t\t\tTeam Settings\r\n\t\t\t\t\t\t</button></h2>\r\n");
            __builder.OpenElement(283, "div");
            __builder.AddAttribute(284, "id", "collapseTwo");
            __builder.AddAttribute(285, "class", "accordion-collapse collapse");
            __builder.AddAttribute(286, "data-bs-parent", "#accordionExample");
            __builder.OpenElement(287, "div");
            __builder.AddAttribute(288, "class", "accordion-body text-center");
            __builder.AddMarkupContent(289, "<h1 style=\"font-size: 20px;\" class=\" slide-down\">My Teams</h1>\r\n");
            __builder.OpenElement(290, "button");
            __builder.AddAttribute(291, "class", "btn btn-primary px-4 mx-1 my-1 rounded-5 col-auto");
            __builder.AddAttribute(292, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToTeamManager));
            __builder.AddContent(293, "Manage Teams");
            __builder.CloseElement();
            __builder.AddMarkupContent(294, "\r\n");

            // Teams owned
            __builder.OpenElement(295, "table");
            __builder.AddAttribute(296, "class", "table table-dark table-hover");
            __builder.AddMarkupContent(297, "<thead style=\"color: #fff; font-size: 16px; background-color: #333;\"><tr><th scope=\"col\">Team Name</th>\r\n<th scope=\"col\">Event</th>\r\n<th scope=\"col\">Members</th></tr></thead>\r\n");
            __builder.OpenElement(298, "tbody");
            __builder.AddAttribute(299, "class", "table-group-divider");
            // Teams owned by the edited account, each name linking to /watch with the team id in
            // the query.
            foreach (Team n in teamsOwned)
            {
                __builder.OpenElement(300, "tr");
                __builder.AddAttribute(301, "style", "color: #fff; border-block-color: #000; font-size: 14px; background-color: #555;");
                __builder.OpenElement(302, "td");
                __builder.OpenElement(303, "a");
                __builder.AddAttribute(304, "href", "/watch?TeamId=" + n.Id.ToString());
                __builder.AddContent(305, n.Name);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(306, "\r\n");
                __builder.OpenElement(307, "td");
                __builder.AddContent(308, n.Event?.Name);
                __builder.CloseElement();
                __builder.AddMarkupContent(309, "\r\n");
                __builder.OpenElement(310, "td");
                // Counts only members who accepted their invite. A null Members list gives a null
                // int?, which renders as an empty cell.
                __builder.AddContent(311, n.Members?.Count(x => x.AcceptedInvite));
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(312, "\r\n");
            __builder.AddMarkupContent(313, "<div class=\"col py-3\"><hr class=\" extend hr-base\"></div>\r\n");
            __builder.AddMarkupContent(314, "<h1 style=\"font-size: 20px;\" class=\" slide-down\">Member Of</h1>\r\n");

            // Teams joined
            __builder.OpenElement(315, "table");
            __builder.AddAttribute(316, "class", "table table-dark table-hover");
            __builder.AddMarkupContent(317, "<thead style=\"color: #fff; font-size: 16px; background-color: #333;\"><tr><th scope=\"col\">Team Name</th>\r\n<th scope=\"col\">Event</th>\r\n<th scope=\"col\">Controls</th></tr></thead>\r\n");
            __builder.OpenElement(318, "tbody");
            __builder.AddAttribute(319, "class", "table-group-divider");
            // Null-safe loop over teamsJoined. This list also includes the teams the edited
            // account owns, since GetTeamsIOwn filters the same source.
            foreach (Team t in teamsJoined ?? Enumerable.Empty<Team>())
            {
                __builder.OpenElement(320, "tr");
                __builder.AddAttribute(321, "style", "color: #fff; border-block-color: #000; font-size: 14px; background-color: #555;");
                __builder.OpenElement(322, "td");
                __builder.OpenElement(323, "a");
                __builder.AddAttribute(324, "href", "/watch?TeamId=" + t.Id.ToString());
                __builder.AddContent(325, t.Name);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(326, "\r\n");
                __builder.OpenElement(327, "td");
                __builder.AddContent(328, t.Event?.Name);
                __builder.CloseElement();
                __builder.AddMarkupContent(329, "\r\n");
                __builder.OpenElement(330, "td");
                __builder.OpenElement(331, "div");
                __builder.AddAttribute(332, "class", "row justify-content-start");
                // The Leave button is hidden for the team's owner. A team with no TeamOwner still
                // shows it, because a null owner id does not equal editUserId.
                if (t.TeamOwner?.Id != editUserId)
                {
                    __builder.OpenElement(333, "button");
                    __builder.AddAttribute(334, "class", "btn btn-red px-3 mx-1 my-1 rounded-5 col-auto");
                    // The lambda captures this iteration's t, so Leave acts on the team in its own
                    // row.
                    __builder.AddAttribute(335, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LeaveTeam(t)));
                    __builder.AddContent(336, "Leave");
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(337, "\r\n");
            __builder.AddMarkupContent(338, "<div class=\"col py-3\"><hr class=\" extend hr-base\"></div>\r\n");
            __builder.AddMarkupContent(339, "<h1 style=\"font-size: 20px;\" class=\" slide-down\">Invited To</h1>\r\n");

            // Teams with open invite
            __builder.OpenElement(340, "table");
            __builder.AddAttribute(341, "class", "table table-dark table-hover");
            __builder.AddMarkupContent(342, "<thead style=\"color: #fff; font-size: 16px; background-color: #333;\"><tr><th scope=\"col\">Team Name</th>\r\n<th scope=\"col\">Event</th>\r\n<th scope=\"col\">Owner</th>\r\n<th scope=\"col\">Controls</th></tr></thead>\r\n");
            __builder.OpenElement(343, "tbody");
            __builder.AddAttribute(344, "class", "table-group-divider");
            // Pending invitations. Accept goes to the registration page for that team, and Decline
            // deletes the invite and reloads every list.
            foreach (Team t in teamsInvited)
            {
                __builder.OpenElement(345, "tr");
                __builder.AddAttribute(346, "style", "color: #fff; border-block-color: #000; font-size: 14px; background-color: #555;");
                __builder.OpenElement(347, "td");
                __builder.AddContent(348, t.Name);
                __builder.CloseElement();
                __builder.AddMarkupContent(349, "\r\n");
                __builder.OpenElement(350, "td");
                __builder.AddContent(351, t.Event?.Name);
                __builder.CloseElement();
                __builder.AddMarkupContent(352, "\r\n");
                __builder.OpenElement(353, "td");
                __builder.OpenElement(354, "img");
                // A team with no owner falls back to the enum's default value for the icon, an
                // empty userid in the profile link, and N/A as the shown name.
                __builder.AddAttribute(355, "src", Utils.GetStreamingPlatformIcon(t.TeamOwner?.StreamingPlatform ?? default(StreamingPlatformEnum)));
                __builder.AddAttribute(356, "style", "height:12px;");
                __builder.CloseElement();
                __builder.AddMarkupContent(357, "\r\n");
                __builder.OpenElement(358, "a");
                __builder.AddAttribute(359, "href", "/Profile?userid=" + (t.TeamOwner?.Id.ToString() ?? string.Empty));
                __builder.AddAttribute(360, "target", "_blank");
                __builder.AddContent(361, t.TeamOwner?.PlatformUsername ?? "N/A");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(363, "\r\n");
                __builder.OpenElement(364, "td");
                __builder.OpenElement(365, "div");
                __builder.AddAttribute(366, "class", "row justify-content-start");
                __builder.OpenElement(367, "button");
                __builder.AddAttribute(368, "class", "btn btn-primary px-3 mx-1 my-1 rounded-5 col-auto");
                __builder.AddAttribute(369, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AcceptTeamInvite(t)));
                __builder.AddContent(370, "Accept");
                __builder.CloseElement();
                __builder.AddMarkupContent(371, "\r\n");
                __builder.OpenElement(372, "button");
                __builder.AddAttribute(373, "class", "btn btn-red px-3 mx-1 my-1 rounded-5 col-auto");
                __builder.AddAttribute(374, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeclineTeamInvite(t)));
                __builder.AddContent(375, "Decline");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(376, "\r\n<br><br><br>");
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // Renders a bound text input component inside its own region
        private void AddTextInput<TInput>(RenderTreeBuilder builder, int sequence, string value, Action<string> setValue, Expression<Func<string>> valueExpression, Dictionary<string, object> attributes)
            where TInput : InputBase<string>
        {
            // Opening a region at the caller's sequence gives the helper its own numbering space.
            // Its fixed numbers 0 to 4 can then repeat across every call without clashing with the
            // caller's frames or with each other.
            builder.OpenRegion(sequence);
            // TInput is any InputBase<string>, here InputText or InputTextArea. The attribute
            // dictionary, such as class, type and placeholder, is splatted onto the component,
            // which passes unmatched attributes to the element it renders.
            builder.OpenComponent<TInput>(0);
            builder.AddMultipleAttributes(1, attributes);
            // Value, ValueChanged and ValueExpression reproduce @bind-Value: the current string, a
            // setter run on change, and an expression naming the bound member so InputBase can
            // build its field identifier. Creating the callback with this as receiver makes each
            // change re-render this page.
            builder.AddComponentParameter(2, "Value", value);
            builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddComponentParameter(4, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseRegion();
        }


        /// <summary>
        /// GetProfileData is awaited because it sets editUserId, which the following loaders put in
        /// their URLs. The four loaders are async void: each runs until its first await, then
        /// initialisation completes without waiting. They may finish in any order, and each calls
        /// StateHasChanged to show its data.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await GetProfileData();
            GetTeamsIOwn();
            GetTeamsIJoined();
            GetTeamsWithOpenInvite();
            GetGameAccountTypes();
        }


        /// <summary>
        /// Resolves which account to edit, loads it with its gamertags and upcoming registrations,
        /// and refreshes the cache when the signed-in user views their own id. Any exception jumps
        /// to the catch, which alerts and skips the remaining loads. The event, team and decline
        /// handlers also call it again to refresh the page.
        /// </summary>
        private async Task GetProfileData()
        {
            try
            {
                // editUserId defaults to the signed-in user, read from the token's jti claim. A
                // missing claim yields Guid.Empty. A claim value that is not a GUID makes the Guid
                // constructor throw, which lands in the catch below.
                var authState = await authStateProvider.GetAuthenticationStateAsync();
                if (authState != null && authState.User != null && authState.User.Identity != null && authState.User.Identity.IsAuthenticated)
                {
                    ClaimsPrincipal user = authState.User;
                    editUserId = new Guid(user.Claims.FirstOrDefault(c => c.Type == "jti")?.Value ?? Guid.Empty.ToString());
                }
                else
                {
                    //Return to home page
                    NavigationManager.NavigateTo("/");
                }

                // Get loggedInUser account data
                loggedInUser = await Http.GetFromJsonAsync<Account>("/account/me");
                // Admins edit the profile given by userid
                if (loggedInUser is not null &&
                    loggedInUser.Id != Guid.Empty &&
                    userid != Guid.Empty &&
                    loggedInUser.Role == KickEventsDataTier.Enum.AccountPermissionRolesEnum.Admin)
                {
                    // Admin override. Only when /account/me returned an account with a real id, a
                    // non-empty userid was supplied, and the role is Admin does the edited account
                    // become the one in the query. For example, an admin opening
                    // /Profile/Edit?userid=X edits X, while a regular user opening the same URL
                    // still edits their own account.
                    editUserId = userid;
                }

                //Load selected profile
                var request = new HttpRequestMessage(HttpMethod.Get, $"/account/{editUserId}");
                // A non-success status skips the block below and leaves profileAccount as it was.
                // The check after the block then sends the user home if that leaves an empty Id,
                // as on a first load.
                var response = await Http.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    // A success response whose body deserialises to null alerts and returns, which
                    // also skips the registration load and the state update below.
                    Account? _profileAccount = await response.Content.ReadFromJsonAsync<Account>();
                    if (_profileAccount == null)
                    {
                        await jsr.InvokeVoidAsync("alert", "Unable to load profile data. Please try again later.");
                        return;
                    }
                    profileAccount = _profileAccount;

                    // Get UserGameAccounts for user
                    var savedGameAccounts = await Http.GetFromJsonAsync<List<UserGameAccount>>( $"/UserGameAccounts/user/{editUserId}");
                    // A null list becomes an empty one, so the gamertag rendering has a list to
                    // search and add to.
                    if (savedGameAccounts is null)
                    {
                        userGameAccounts = new List<UserGameAccount>();
                    }
                    else
                    {
                        userGameAccounts = savedGameAccounts;
                    }

                    // Update state
                    newEmail = profileAccount.Email;
                    // Both email buffers start as the stored email, so saving without touching
                    // them passes SaveAll's match check and re-sends the same address.
                    newEmailConfirm = profileAccount.Email;
                    if (!string.IsNullOrEmpty(profileAccount.ProfilePicURL))
                    {
                        profilePicURL = profileAccount.ProfilePicURL;
                    }
                    else
                    {
                        profilePicURL = "/images/DefaultProfile.png";
                    }
                    // Refreshes the cached signed-in account only when the query's userid is the
                    // signed-in user's own id. With no userid in the query, userid is Guid.Empty
                    // and this branch is not taken.
                    if (loggedInUser.Id == userid)
                    {
                        // The account is stored under a key equal to the endpoint path and expires
                        // after ten minutes.
                        await cacheService.SetCacheItemAsync<Account>("/account/me", profileAccount, TimeSpan.FromMinutes(10));
                    }
                }
                // This check runs whether or not the request succeeded, and a profile still empty
                // after loading sends the user home. NavigateTo does not end this method, so
                // registrations are still requested below.
                if (profileAccount is null || profileAccount.Id == Guid.Empty)
                {
                    NavigationManager.NavigateTo("/");
                }

                // Load EventRegistrations
                var upcomingRegistrations = await Http.GetFromJsonAsync<List<EventRegistrationDTO>>($"/EventRegistration/Account/{editUserId}/upcoming");
                // Same null-to-empty rule as for the gamertags. The resulting list drives the
                // Upcoming Events table.
                if (upcomingRegistrations is null)
                {
                    eventRegistrations = new List<EventRegistrationDTO>();
                }
                else
                {
                    eventRegistrations = upcomingRegistrations;
                }

                // Update state
                StateHasChanged();
            }
            catch (Exception ex)
            {
                // The alert joins a fixed prefix with the exception message. The StateHasChanged
                // above is skipped on this path, so the page keeps whatever state was already set.
                await jsr.InvokeVoidAsync("alert", "Unable to load profile data. " + ex.Message);
                return;
            }
        }
        private void AcceptTeamInvite(Team t)
        {
            // Accepting happens elsewhere: the user goes to the registration page with the team id
            // in the query.
            NavigationManager.NavigateTo($"/register?teamid={t.Id}");
        }
        /// <summary>
        /// Declared async void so it can be bound as a plain click action. Callers cannot await it,
        /// so errors are caught inside and shown as alerts.
        /// </summary>
        private async void DeclineTeamInvite(Team t)
        {
            try
            {
                // Removes the edited account's invite from the team. On success every data set
                // reloads, including game account types, in the same order as OnInitializedAsync,
                // so editUserId is refreshed before the list loaders use it.
                var response = await Http.DeleteAsync($"/team/{t.Id}/members/{editUserId}/declineinvite");
                if (response.IsSuccessStatusCode)
                {
                    await GetProfileData();
                    GetTeamsIOwn();
                    GetTeamsIJoined();
                    GetTeamsWithOpenInvite();
                    GetGameAccountTypes();
                }
                else
                {
                    await jsr.InvokeVoidAsync("alert", "Unable to decline team invite. " + await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception ex)
            {
                await jsr.InvokeVoidAsync("alert", "Unable to decline team invite. " + ex.Message);
            }
        }
        private async void LeaveTeam(Team t)
        {
            try
            {
                // Removes the edited account from the team's members. On success the profile and
                // the three team lists reload, while the game account types stay as they are.
                var response = await Http.DeleteAsync($"/team/{t.Id}/members/{editUserId}");
                if (response.IsSuccessStatusCode)
                {
                    await GetProfileData();
                    GetTeamsIOwn();
                    GetTeamsIJoined();
                    GetTeamsWithOpenInvite();
                }
                else
                {
                    await jsr.InvokeVoidAsync("alert", "Unable to leave team. " + await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception ex)
            {
                await jsr.InvokeVoidAsync("alert", "Unable to leave team. " + ex.Message);
            }
        }
        /// <summary>
        /// Owned teams come from the same /Team/joined/{editUserId} call as GetTeamsIJoined,
        /// filtered by owner id, so a team with a null TeamOwner is not counted as owned.
        /// GetTeamsIJoined keeps the unfiltered list, so an owned team appears in both the My Teams
        /// and Member Of tables.
        /// </summary>
        private async void GetTeamsIOwn()
        {
            try
            {
                // The edited member's own teams are those of their joined teams that they own,
                // as an owner is the accepted captain of the team.
                List<Team>? _teamsOwned = (await Http.GetFromJsonAsync<List<Team>>($"/Team/joined/{editUserId}"))?.Where(t => t.TeamOwner?.Id == editUserId).ToList();
                // A null body replaces the list with an empty one. On an exception the assignment
                // is skipped, so the previous list stays on screen.
                if (_teamsOwned == null)
                {
                    teamsOwned = new List<Team>();
                }
                else
                {
                    teamsOwned = _teamsOwned;
                }
                StateHasChanged();//  Update state
            }
            catch (Exception ex)
            {
                await jsr.InvokeVoidAsync("alert", "Unable to load teams owned. " + ex.Message);
            }
        }
        private async void GetTeamsIJoined()
        {
            try
            {
                // Unfiltered team list for the edited account, shown under Member Of and used to
                // fill team names in the events table.
                List<Team>? _teamsJoined = await Http.GetFromJsonAsync<List<Team>>($"/Team/joined/{editUserId}");
                if (_teamsJoined == null)
                {
                    teamsJoined = new List<Team>();
                }
                else
                {
                    teamsJoined = _teamsJoined;
                }
                StateHasChanged();//  Update state
            }
            catch (Exception ex)
            {
                await jsr.InvokeVoidAsync("alert", "Unable to load teams joined. " + ex.Message);
            }
        }
        private async void GetTeamsWithOpenInvite()
        {
            try
            {
                // Unlike the two team calls above, this path carries no account id, so the client
                // sends nothing that selects whose invitations come back.
                List<Team>? _teamsInvited = await Http.GetFromJsonAsync<List<Team>>("/Team/invited");
                if (_teamsInvited == null)
                {
                    teamsInvited = new List<Team>();
                }
                else
                {
                    teamsInvited = _teamsInvited;
                }
                StateHasChanged();//  Update state
            }
            catch (Exception ex)
            {
                await jsr.InvokeVoidAsync("alert", "Unable to load teams invited. " + ex.Message);
            }
        }
        private async void GetGameAccountTypes()
        {
            try
            {
                // Fetches the game account types. A null body becomes an empty list, which makes
                // the Gamertags section show its none-found message.
                var gameAccountTypesResult = await Http.GetFromJsonAsync<List<GameAccountType>>($"GameAccountType");
                if (gameAccountTypesResult is null)
                {
                    gameAccountTypes = new List<GameAccountType>();
                }
                else
                {
                    gameAccountTypes = gameAccountTypesResult;
                }
                StateHasChanged();//  Update state
            }
            catch (Exception ex)
            {
                await jsr.InvokeVoidAsync("alert", "Unable to load game account types. " + ex.Message);
            }
        }
        /// <summary>
        /// Validates and saves in a fixed order: email format and match, Discord name lookup,
        /// gamertags, the account itself, then an optional password change. A check that fails
        /// before the first PATCH alerts and returns with nothing sent. A gamertag save failure
        /// alerts but does not stop the account save. The method is public and async void, so
        /// callers cannot await it.
        /// </summary>
        public async void SaveAll()
        {
            try
            {
                //validate email address
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^([\\w\\.\\-]+)@([\\w\\-]+)((\\.(\\w){2,})+)$");
                if (!regex.IsMatch(newEmail))
                {
                    await jsr.InvokeVoidAsync("alert", "Email is not valid. Profile changes not saved.");
                    return;
                }
                if (newEmail != string.Empty && newEmail == newEmailConfirm)
                {
                    profileAccount.Email = newEmail;
                }
                else if (newEmail != string.Empty && newEmail != newEmailConfirm)
                {
                    await jsr.InvokeVoidAsync("alert", "Email and confirm email do not match. Profile changes not saved.");
                    return;
                }
                // Any exception from the lookup, including the HttpRequestException that
                // GetFromJsonAsync throws on a non-success status, is treated as an unknown
                // Discord name and stops the save. The result itself is discarded; only whether
                // the call threw matters.
                if (profileAccount.DiscordName != string.Empty)
                {
                    try
                    {
                        _ = await Http.GetFromJsonAsync<KickEventsDataTier.Models.Discord.DiscordUser>("Discord/users/" + profileAccount.DiscordName);
                    }
                    catch (Exception)
                    {
                        await jsr.InvokeVoidAsync("alert", "Discord name is not valid. Ensure you have joined the CALVIFEN Discord server and you are using your unique Discord ID and not your Discord display name. Profile changes not saved.");
                        return;
                    }
                }

                // Save user game account names
                var response = await Http.PatchAsJsonAsync<List<UserGameAccount>>("UserGameAccounts", userGameAccounts);
                // A failed gamertag save alerts with the response body but carries on to the
                // account save.
                if (!response.IsSuccessStatusCode)
                {
                    string msg = await response.Content.ReadAsStringAsync();
                    await jsr.InvokeVoidAsync("alert", "Unable to save game account usernames. " + msg + ".");
                }

                // Save profile account data
                var accountResponse = await Http.PatchAsJsonAsync<Account>("account", profileAccount);
                // Everything after this depends on the account PATCH succeeding. A failure alerts
                // with the response body and returns without touching the password.
                if (accountResponse.IsSuccessStatusCode)
                {
                    // Keeps the cached signed-in account in step when users edit their own
                    // profile. An admin editing another account leaves the cache unchanged.
                    if (editUserId == loggedInUser.Id)
                    {
                        await cacheService.SetCacheItemAsync<Account>("/account/me", profileAccount, TimeSpan.FromMinutes(10));
                    }
                    // Three cases. Both password buffers set and equal means change the password
                    // and sign out. A non-empty mismatch alerts, after the profile has already
                    // been saved. An empty new password, whatever the confirmation holds, counts
                    // as no change and leads to a profile page.
                    if (newPassword != string.Empty && newPassword == newPasswordConfirm)
                    {
                        // The request carries the email just written to profileAccount together
                        // with both password buffers.
                        PasswordChangeModel pwdInfo = new PasswordChangeModel() { email = profileAccount.Email, confirmpwd = newPasswordConfirm, newpwd = newPassword };
                        var passwordResponse = await Http.PostAsJsonAsync<PasswordChangeModel>("account/changepassword", pwdInfo);
                        if (!passwordResponse.IsSuccessStatusCode)
                        {
                            string msg = await passwordResponse.Content.ReadAsStringAsync();
                            await jsr.InvokeVoidAsync("alert", "Unable to change password. " + msg + ". Profile changes not saved.");
                            return;
                        }
                        // After a successful change, the hub connection is stopped, the stored
                        // token is replaced by an empty one with a default expiry, and the user is
                        // sent to /Login.
                        await hubConnection!.StopAsync();
                        await authStateProvider.SetTokenAsync(string.Empty, default(DateTime));
                        NavigationManager.NavigateTo("/Login");
                    }
                    else if (newPassword != string.Empty && newPassword != newPasswordConfirm)
                    {
                        await jsr.InvokeVoidAsync("alert", "Password and confirm password does not match. Password not updated.");
                        return;
                    }
                    else
                    {
                        // Without a userid in the query, the user returns to /Profile; with one,
                        // to the profile page of the edited account.
                        if (userid == Guid.Empty)
                        {
                            NavigationManager.NavigateTo("/Profile");
                        }
                        else
                        {
                            NavigationManager.NavigateTo($"/Profile?userid={profileAccount.Id}");
                        }
                    }
                }
                else
                {
                    string msg = await accountResponse.Content.ReadAsStringAsync();
                    await jsr.InvokeVoidAsync("alert", "Unable to save profile changes. " + msg);
                    return;
                }
            }
            catch (Exception ex)
            {
                await jsr.InvokeVoidAsync("alert", "Unable to save profile changes. " + ex.Message);
            }
        }
        /// <summary>
        /// Deletes the registration by its id. On success only the profile data reloads, which
        /// includes the upcoming registrations, and the team lists are not refreshed.
        /// </summary>
        private async void Unregister(Guid id)
        {
            try
            {
                var response = await Http.DeleteAsync($"/EventRegistration/{id}");
                if (response.IsSuccessStatusCode)
                {
                    await GetProfileData();
                }
                else
                {
                    await jsr.InvokeVoidAsync("alert", "Unable to unregister from event. " + await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception ex)
            {
                await jsr.InvokeVoidAsync("alert", "Unable to unregister from event. " + ex.Message);
            }
        }
        /// <summary>
        /// Posts a null body to the confirm endpoint. On success the reload brings back
        /// IsConfirmed, which turns the row's Confirm button into the disabled Confirmed badge.
        /// </summary>
        private async void UserConfirmed(Guid er)
        {
            try
            {
                var response = await Http.PostAsync($"/EventRegistration/{er}/confirm", null);
                if (response.IsSuccessStatusCode)
                {
                    // The click callback wraps this async void call and cannot wait for it. The
                    // refreshed table therefore appears through the StateHasChanged at the end of
                    // GetProfileData, not through the callback's own re-render.
                    await GetProfileData();
                }
                else
                {
                    await jsr.InvokeVoidAsync("alert", "Unable to confirm event registration. " + await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception ex)
            {
                await jsr.InvokeVoidAsync("alert", "Unable to confirm event registration. " + ex.Message);
            }
        }
    }
}
