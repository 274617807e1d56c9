/*
 * Shows an event sign-up form for the signed-in user and, on submit, saves profile changes and
 * creates either a team or an event registration. Loading starts in OnParametersSetAsync, which
 * resolves the user from the auth state, loads the account (cache first), the event and the user's
 * game account. It then runs CanUserRegister, which sets canUserRegister and cantRegisterReason
 * for the render tree. Every edit in the Discord, gamertag, team-name or PayPal boxes writes
 * straight into profileAccount, userGameAccount or newTeamName and reruns that check. RegisterUser
 * then sends those same objects to the API in a fixed order: profile patch, game-account patch,
 * invite acceptance, then team creation or registration.
 */
using KickEventsDataTier.Models.Discord;
using Kick_Events.Services;
using Kick_Events.Shared;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR;
using Polly;
using Microsoft.JSInterop;
using System.Linq.Expressions;
using System.Net;
using System.Security.Claims;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Components.Authorization;
using System.Web;
using System.Text.RegularExpressions;

namespace Kick_Events.Pages.Forms
{
	/// <summary>
	/// Binds to /Register, with eventid, teamid and notificationid read from the query string, so a
	/// link can start either from an event or from a team invite.
	/// </summary>
	[Route("/Register")]
	public class Register : ComponentBase
	{
		/// <summary>
		/// Left as Guid.Empty when the query string has no eventid; GetEventDetails then tries to
		/// derive it from teamid before giving up.
		/// </summary>
		[SupplyParameterFromQuery]
		[Parameter] public Guid eventid { get; set; }
        /// <summary>
        /// When set, RegisterUser accepts this team's invite before registering, and GetProfileData
        /// keeps it in the login return URL.
        /// </summary>
        [SupplyParameterFromQuery]
        [Parameter] public Guid teamid { get; set; }
        /// <summary>
        /// Only used after a successful invite acceptance, to delete the notification that carried
        /// the invite.
        /// </summary>
        [SupplyParameterFromQuery]
        [Parameter] public Guid notificationid { get; set; }
        /// <summary>
        /// Filled once from the "jti" claim; while it stays Guid.Empty, GetProfileData sends the
        /// user to the login page.
        /// </summary>
        private Guid userid { get; set; }
		[Inject] private CacheService cacheService { get; set; } = null!;
        [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
        [Inject] private CustomAuthenticationStateProvider AuthenticationStateProvider { get; set; } = null!;
		[Inject] private HttpClient Http { get; set; } = null!;
        [Inject] NavigationManager NavigationManager { get; set; } = null!;
		[Inject] private CustomAuthenticationStateProvider authStateProvider { get; set; } = null!;
        /// <summary>
        /// Starts as an empty Event so the render tree can read it before GetEventDetails finishes;
        /// GetEventDetails replaces it, again with an empty Event if the API returns null.
        /// </summary>
        private Event theEvent { get; set; } = new Event();
		private string bearer { get; set; } = string.Empty;
        /// <summary>
        /// Stays null until GetProfileData has loaded the account, and the render tree shows
        /// loading placeholders while it is null. The input boxes edit this object directly, so it
        /// carries unsaved changes until RegisterUser patches it.
        /// </summary>
        private Account? profileAccount { get; set; }
        /// <summary>
        /// Baseline that RegisterUser reloads on each click, so that it can tell whether the
        /// Discord name or PayPal address typed on the page differs from what is stored.
        /// </summary>
        private Account? origLoadedAccount { get; set; }
        private bool userAgrees { get; set; } = false;
        /// <summary>
        /// Result of the latest CanUserRegister run. It chooses between the active Register button
        /// and the disabled one, and it does not take userAgrees into account.
        /// </summary>
        private bool canUserRegister { get; set; } = false;
        /// <summary>
        /// Built up by CanUserRegister as space-separated sentences, one for each failed check, and
        /// shown both as the disabled button's tooltip and as red text under it.
        /// </summary>
        private string cantRegisterReason { get; set; } = string.Empty;
        /// <summary>
        /// Set by CanUserRegister to the first joined team for this event, or failing that the
        /// first invited team. While it has a non-empty Id, the team box is read-only; when it is
        /// null, RegisterUser creates a team from newTeamName instead.
        /// </summary>
        private Team? userTeam { get; set; }
        /// <summary>
        /// Null when the event has no game account type or the lookup failed with something other
        /// than 404. After a 404 it is a blank new record, so the gamertag box can still be shown
        /// and saved.
        /// </summary>
        private UserGameAccount? userGameAccount { get; set; }
        /// <summary>
        /// Only used when userTeam is null; a non-empty value counts as having a team in
        /// CanUserRegister and makes RegisterUser create a team with this name.
        /// </summary>
        private string newTeamName = string.Empty;

        /// <summary>
        /// Sequence numbers are fixed literals so that Blazor's diff can match each frame to the
        /// same spot across renders. A new element needs its own unique number, and a reused number
        /// breaks the matching.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<br>\r\n<br>\r\n<br>\r\n<br>\r\n\r\n");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "container justify-content-center text-center");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "col-12 text-center");
            builder.OpenElement(5, "h1");
            builder.AddContent(6, theEvent?.Name);
            builder.AddMarkupContent(7, "<br>Event Signup");
            builder.CloseElement();
            builder.CloseElement();
            if (theEvent == null)
            {
                builder.AddMarkupContent(8, "<p>Unable to locate event details. If this is unexpected, please reach out to CALVIFEN staff.</p>");
            }
            else if (profileAccount != null)
            {
                // An empty or null ProfilePicURL falls back to the bundled default image;
                // otherwise the stored URL becomes the src attribute.
                if (string.IsNullOrEmpty(profileAccount.ProfilePicURL))
                {
                    builder.AddMarkupContent(9, "<img class=\"mt-5\" style=\"border-radius: 50%; width: 140px; height: 140px; object-fit: cover;\" src=\"images/DefaultProfile.png\">");
                }
                else
                {
                    builder.OpenElement(10, "img");
                    builder.AddAttribute(11, "class", "mt-5");
                    builder.AddAttribute(12, "style", "border-radius: 50%; width: 140px; height: 140px; object-fit: cover;");
                    builder.AddAttribute(13, "src", profileAccount.ProfilePicURL);
                    builder.CloseElement();
                }
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "col-12 text-center");
                builder.OpenElement(16, "p");
                builder.AddAttribute(17, "class", "fs-3 mt-3");
                builder.AddContent(18, profileAccount.PlatformUsername);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "container mt-5");
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "row justify-content-center");

                // Discord username
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "col-auto");
                builder.AddMarkupContent(25, "<label for class=\"form-label\">Discord Username</label>\r\n\t\t\t\t\t");
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "input-group");
                // The ValueChanged callback is created with this component as receiver, so the
                // component re-renders after each edit. CheckIfCanRegister then re-renders again
                // once its server checks finish.
                builder.OpenComponent<InputText>(28);
                builder.AddComponentParameter(29, "class", "form-control bg-dark text-light border-0 glow-min");
                builder.AddComponentParameter(30, "style", "text-align: center;");
                builder.AddComponentParameter(31, "Value", profileAccount.DiscordName);
                builder.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
                {
                    profileAccount.DiscordName = value;
                    CheckIfCanRegister();
                }));
                // InputText needs ValueExpression to identify the bound field, so it points at the
                // same property that ValueChanged writes.
                builder.AddComponentParameter(33, "ValueExpression", (Expression<Func<string>>)(() => profileAccount.DiscordName));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(34, "\r\n\r\n\t\t\t\t\r\n\t\t\t\t");

                // gamertag
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "col-auto");
                builder.OpenElement(37, "label");
                builder.AddAttribute(38, "for");
                builder.AddAttribute(39, "class", "form-label");
                if (theEvent != null && theEvent.GameAccountType != null)
                {
                    builder.AddContent(40, theEvent.GameAccountType.Name);
                }
                builder.AddMarkupContent(41, " Gamertag\r\n\t\t\t\t\t");
                builder.CloseElement();
                builder.AddMarkupContent(42, "\r\n\t\t\t\t\t");
                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "class", "input-group");
                // The gamertag box appears only when a game account object exists; when it is
                // null, the label still renders and CanUserRegister reports the missing gamertag.
                if (userGameAccount != null)
                {
                    builder.OpenComponent<InputText>(45);
                    builder.AddComponentParameter(46, "class", "form-control bg-dark text-light border-0 glow-min");
                    builder.AddComponentParameter(47, "style", "text-align: center;");
                    builder.AddComponentParameter(48, "Value", userGameAccount.GameAccountName);
                    builder.AddComponentParameter(49, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
                    {
                        userGameAccount.GameAccountName = value;
                        CheckIfCanRegister();
                    }));
                    builder.AddComponentParameter(50, "ValueExpression", (Expression<Func<string>>)(() => userGameAccount.GameAccountName));
                    builder.CloseComponent();
                }
                builder.CloseElement();
                builder.CloseElement();

                // team
                if (theEvent?.EventType?.AllowTeams ?? false)
                {
                    // An existing team, joined or invited, is shown but cannot be edited; in the
                    // other case the user types a name for a new team.
                    if (userTeam != null && userTeam.Id != Guid.Empty)
                    {
                        builder.OpenElement(51, "div");
                        builder.AddAttribute(52, "class", "col-auto");
                        builder.AddMarkupContent(53, "<label for class=\"form-label\">Team</label>\r\n\t\t\t\t\t\t\t");
                        builder.OpenElement(54, "div");
                        builder.AddAttribute(55, "class", "input-group");
                        builder.OpenElement(56, "input");
                        builder.AddAttribute(57, "class", "form-control bg-dark text-light border-0");
                        builder.AddAttribute(58, "style", "text-align: center;");
                        builder.AddAttribute(59, "type", "text");
                        builder.AddAttribute(60, "value", userTeam?.Name);
                        builder.AddAttribute(61, "disabled");
                        builder.AddAttribute(62, "readonly");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(63, "div");
                        builder.AddAttribute(64, "class", "col-auto");
                        builder.AddMarkupContent(65, "<label for class=\"form-label\">Team</label>\r\n\t\t\t\t\t\t\t");
                        builder.OpenElement(66, "div");
                        builder.AddAttribute(67, "class", "input-group");
                        builder.OpenComponent<InputText>(68);
                        builder.AddComponentParameter(69, "class", "form-control bg-dark text-light border-0 glow-min");
                        builder.AddComponentParameter(70, "style", "text-align: center;");
                        // The 15-character limit exists only as a browser attribute here, so the
                        // team-creation API still gets whatever newTeamName holds.
                        builder.AddComponentParameter(71, "maxlength", "15");
                        builder.AddComponentParameter(72, "Value", newTeamName);
                        builder.AddComponentParameter(73, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
                        {
                            newTeamName = value;
                            CheckIfCanRegister();
                        }));
                        builder.AddComponentParameter(74, "ValueExpression", (Expression<Func<string>>)(() => newTeamName));
                        builder.CloseComponent();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }

                // PayPal
                builder.OpenElement(75, "div");
                builder.AddAttribute(76, "class", "col-auto");
                builder.AddMarkupContent(77, "<label for class=\"form-label\">PayPal</label>\r\n\t\t\t\t\t");
                builder.OpenElement(78, "div");
                builder.AddAttribute(79, "class", "input-group");
                builder.OpenComponent<InputText>(80);
                builder.AddComponentParameter(81, "class", "form-control bg-dark text-light border-0 glow-min");
                builder.AddComponentParameter(82, "style", "text-align: center;");
                builder.AddComponentParameter(83, "type", "text");
                builder.AddComponentParameter(84, "Value", profileAccount.PayPalAccount);
                builder.AddComponentParameter(85, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
                {
                    profileAccount.PayPalAccount = value;
                    CheckIfCanRegister();
                }));
                builder.AddComponentParameter(86, "ValueExpression", (Expression<Func<string>>)(() => profileAccount.PayPalAccount));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(87, "\r\n\r\n\t\t\t\t");

                // The rules component gets the loaded event, so the rules the checkbox refers to
                // are the ones rendered just above it.
                builder.OpenComponent<EventRules>(88);
                builder.AddComponentParameter(89, "Event", theEvent);
                builder.CloseComponent();
                builder.AddMarkupContent(90, "\r\n\r\n\t\t\t\t\r\n\t\t\t\t");

                // rules agreement
                builder.OpenElement(91, "div");
                builder.AddAttribute(92, "class", "col-auto mt-3 mb-3 input-group justify-content-center");
                builder.OpenElement(93, "div");
                builder.AddAttribute(94, "class", "input-group-text bg-dark text-light");
                builder.OpenComponent<InputCheckbox>(95);
                builder.AddComponentParameter(96, "class", "form-check-input mt-0 bg-dark text-light");
                builder.AddComponentParameter(97, "type", "checkbox");
                builder.AddComponentParameter(98, "aria-label", "");
                // userAgrees is not part of CanUserRegister; ticking the box changes nothing in
                // the button, and RegisterUser checks it only when clicked.
                builder.AddComponentParameter(99, "Value", userAgrees);
                builder.AddComponentParameter(100, "ValueChanged", EventCallback.Factory.Create<bool>(this, value =>
                {
                    userAgrees = value;
                }));
                builder.AddComponentParameter(101, "ValueExpression", (Expression<Func<bool>>)(() => userAgrees));
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(102, "\r\n\t\t\t\t\t");
                builder.AddMarkupContent(103, "<span class=\"input-group-text bg-dark text-light\">I have read, understand, and agree to the rules above.</span>");
                builder.CloseElement();

                // Example: a user with a Discord name and gamertag but an empty PayPal field gets
                // the disabled button, with the PayPal sentence as its tooltip and as red text
                // below it.
                if (canUserRegister)
                {
                    builder.OpenElement(104, "button");
                    builder.AddAttribute(105, "class", "btn btn-primary px-4 mx-4 mb-2 rounded-5 col-auto");
                    builder.AddAttribute(106, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RegisterUser));
                    builder.AddContent(107, "Register");
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(108, "button");
                    builder.AddAttribute(109, "type", "button");
                    builder.AddAttribute(110, "class", "btn btn-outline-secondary px-4 mx-4 mb-2 rounded-5 col-auto");
                    builder.AddAttribute(111, "disabled");
                    builder.AddAttribute(112, "title", cantRegisterReason);
                    builder.AddContent(113, "Register");
                    builder.CloseElement();
                    builder.AddMarkupContent(114, "\r\n\t\t\t\t\t<br>\r\n\t\t\t\t\t");
                    builder.OpenElement(115, "p");
                    builder.AddAttribute(116, "style", "color: red;");
                    builder.AddContent(117, cantRegisterReason);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // loading placeholders
                builder.AddMarkupContent(118, "<img class=\"mt-5\" style=\"border-radius: 50%; width: 140px; height: 140px; object-fit: cover;\" src=\"images/DefaultProfile.png\">");
                // The placeholder branch still renders EventRules, so the rules are visible while
                // the profile is loading.
                builder.AddMarkupContent(119, "<div class=\"col-12 text-center\"><p class=\"fs-3 mt-3 placeholder-glow\"><span class=\"text-white card-title placeholder col-6\"></span></p></div>");
                builder.OpenElement(120, "div");
                builder.AddAttribute(121, "class", "container mt-5");
                builder.AddMarkupContent(122, "<div class=\"row justify-content-center\"><div class=\"col-12\"><p class=\"fs-3 placeholder-glow\"><span class=\"text-white card-title placeholder col-2\"></span>\r\n\t\t\t\t\t\t<span class=\"text-white card-title placeholder col-2\"></span>\r\n\t\t\t\t\t\t<span class=\"text-white card-title placeholder col-2\"></span>\r\n\t\t\t\t\t\t<span class=\"text-white card-title placeholder col-2\"></span></p></div></div>\r\n\r\n\t\t\t");
                builder.OpenComponent<EventRules>(123);
                builder.AddComponentParameter(124, "Event", theEvent);
                builder.CloseComponent();
                builder.AddMarkupContent(125, "\r\n\r\n\t\t\t\r\n\t\t\t");
                builder.AddMarkupContent(126, "<div class=\"col-6 mt-3 text-center justify-content-center mx-auto\"><p class=\"fs-3 placeholder-glow\"><span class=\"text-white card-title placeholder col-12\"></span></p></div>\r\n\r\n\t\t\t");
                builder.AddMarkupContent(127, "<div class=\"text-center\"><button class=\"btn btn-secondary px-3 rounded mx-1 mt-4 col-auto disabled placeholder text-secondary\">-----------</button></div>");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(128, "\r\n\r\n\r\n<br>\r\n<br>\r\n<br>\r\n<br>\r\n<br>\r\n<br>\r\n<br>\r\n<br>\r\n<br>\r\n<br>");
        }

        /// <summary>
        /// Runs on first render and again whenever query parameters change, so a new eventid or
        /// teamid reloads profile, event and eligibility.
        /// </summary>
        protected override async Task OnParametersSetAsync()
		{
            await GetProfileData();
        }

        /// <summary>
        /// This is fire-and-forget, so the input handler does not wait for it. The button updates
        /// once the result is stored and the page is drawn again.
        /// </summary>
        private async void CheckIfCanRegister()
        {
            canUserRegister = await CanUserRegister(false, true);
            StateHasChanged();
        }

        /// <summary>
        /// Runs every check in order, even after one fails, so that cantRegisterReason lists every
        /// problem at once. The one exception is "already registered", which returns straight away.
        /// With showAlerts true, each failure also raises a browser alert.
        /// </summary>
        private async Task<bool> CanUserRegister(bool showAlerts, bool checkTeam = true)
        {
            // Starts optimistic, and any failed check sets it to false; resetting
            // cantRegisterReason here keeps messages from earlier runs from piling up.
            var canRegister = true;
            cantRegisterReason = string.Empty;
            try
            {

                // Both team lists are fetched on every run, so a team joined or an invite received
                // in another tab is picked up on the next keystroke.
                if (checkTeam && theEvent?.EventType != null && theEvent.EventType.AllowTeams)
                {
                    //check if user has a team
                    var teamsJoined = await Http.GetFromJsonAsync<List<Team>>("/Team/joined");
                    var teamsInvited = await Http.GetFromJsonAsync<List<Team>>("/Team/invited");
                    // Matches by event Id, and a team whose Event is null never matches. An
                    // invited team counts the same as a joined one.
                    userTeam = teamsJoined?.FirstOrDefault(x => x.Event?.Id == theEvent.Id);
                    if (userTeam == null)
                    {
                        userTeam = teamsInvited?.FirstOrDefault(x => x.Event?.Id == theEvent.Id);
                    }
                    // Typing a team name is enough to pass this check, because RegisterUser will
                    // create that team. This message is assigned rather than appended, since it is
                    // the first check to run.
                    if (userTeam == null && string.IsNullOrEmpty(newTeamName))
                    {
                        if (showAlerts)
                        {
                            await JSRuntime.InvokeVoidAsync("alert", "You must be part of a team to register for this event. Please join a team or create a team. If you enter a team name above, the team will be created and you will be the team owner.");
                        }
                        cantRegisterReason = "You must be part of a team to register for this event. Please join a team or create a team. If you enter a team name above, the team will be created and you will be the team owner.";
                        canRegister = false;
                    }
                }
                // A successful response with a non-empty body means a registration already exists.
                // An empty body or a non-success status is treated as not registered.
                if (profileAccount != null && theEvent != null)
                {
                    var regResult = await Http.GetAsync($"/EventRegistration/account/{profileAccount.Id}/event/{theEvent.Id}");
                    if (regResult.IsSuccessStatusCode)
                    {
                        var content = await regResult.Content.ReadAsStringAsync();
                        if (!string.IsNullOrEmpty(content))
                        {
                            if (showAlerts)
                            {
                                await JSRuntime.InvokeVoidAsync("alert", "You have already registered for this event. You cannot register again.");
                            }
                            cantRegisterReason = "You have already registered for this event.";
                            canRegister = false;
                            // Returns before the profile checks, so this single sentence replaces
                            // any team message set above it.
                            return canRegister;
                        }
                    }
                }
                // Later messages are appended with a leading space. Example: an empty Discord name
                // plus a PayPal value of "abc" gives " You must have a Discord ... above. You must
                // have a valid PayPal ... above."
                if (string.IsNullOrEmpty(profileAccount?.DiscordName))
                {
                    if (showAlerts)
                    {
                        await JSRuntime.InvokeVoidAsync("alert", "You must have a Discord username in your profile to register for this event. Enter the username above.");
                    }
                    cantRegisterReason += " You must have a Discord username in your profile to register for this event. Enter the username above.";
                    canRegister = false;
                }

                if (string.IsNullOrEmpty(profileAccount?.PayPalAccount))
                {
                    if (showAlerts)
                    {
                        await JSRuntime.InvokeVoidAsync("alert", "You must have a PayPal account email in your profile to register for this event. Enter the email above.");
                    }
                    cantRegisterReason += " You must have a PayPal account email in your profile to register for this event. Enter the email above.";
                    canRegister = false;
                }
                if (!string.IsNullOrEmpty(profileAccount?.PayPalAccount))
                {
                    var regexPattern = @"^[a-zA-Z0-9_.+-]+@[a-zA-Z0-9-]+\.[a-zA-Z0-9-.]+$";
                    if (!Regex.IsMatch(profileAccount.PayPalAccount, regexPattern))
                    {
                        if (showAlerts)
                        {
                            await JSRuntime.InvokeVoidAsync("alert", "You must have a valid PayPal account email in your profile to register for this event. Enter the email above.");
                        }
                        cantRegisterReason += " You must have a valid PayPal account email in your profile to register for this event. Enter the email above.";
                        canRegister = false;
                    }
                }
                
                // A name only counts as valid if the Discord lookup succeeds. Any exception counts
                // as invalid, whether from a non-success status or from a body that is not a
                // DiscordUser.
                if (!string.IsNullOrEmpty(profileAccount?.DiscordName))
                {
                    try
                    {
                        var discordUser = await Http.GetFromJsonAsync<DiscordUser>("Discord/users/" + profileAccount.DiscordName);
                    }
                    catch (Exception)
                    {
                        if (showAlerts)
                        {
                            await JSRuntime.InvokeVoidAsync("alert", "Discord name is not valid. Ensure you have joined the CALVIFEN Discord server and you are using your unique Discord ID and not your Discord display name. Profile changes not saved and registration not accepted.");
                        }
                        cantRegisterReason += " Discord name is not valid. Ensure you have joined the CALVIFEN Discord server and you are using your unique Discord ID and not your Discord display name. Profile changes not saved and registration not accepted.";
                        canRegister = false;
                    }
                }
                // Also fails when no game account object exists at all, which covers events whose
                // game account lookup failed with a status other than 404.
                if (userGameAccount == null || (userGameAccount != null && string.IsNullOrEmpty(userGameAccount.GameAccountName)))
                {
                    if (showAlerts)
                    {
                        await JSRuntime.InvokeVoidAsync("alert", "You must have a gamertag for this game in your profile to register for this event. Please enter your username above.");
                    }
                    cantRegisterReason += " You must have a gamertag for this game in your profile to register for this event. Please enter your username above.";
                    canRegister = false;
                }
                // The re-render lets the team box switch to read-only once userTeam has been
                // found.
                StateHasChanged();
                return canRegister;
            }
            catch (Exception ex)
            {
                // Any failure in the checks above ends up here, whichever request threw. The alert
                // is raised even when showAlerts is false, and cantRegisterReason keeps the
                // messages built before the failure.
                await JSRuntime.InvokeVoidAsync("alert", "Unable to get teams you have joined. " + ex.Message);
                return false;
            }
        }

		/// <summary>
		/// Saves in this order: profile if changed, game account, invite acceptance, then either
		/// team creation or event registration. Each failed step raises an alert and stops, so any
		/// step that already succeeded stays saved.
		/// </summary>
		private async Task RegisterUser()
		{
			try
			{
				// This is the only place the rules checkbox is enforced; the Register button can
				// be active without it.
				if (userAgrees)
				{
                    // Uses the same cache-then-API lookup as GetProfileData, so the comparison
                    // below is against the stored account and not against the edited
                    // profileAccount.
                    origLoadedAccount = await cacheService.GetCacheItemAsync<Account>("/Account/me");
                    if (origLoadedAccount == null)
                    {
                        origLoadedAccount = await Http.GetFromJsonAsync<Account>("/Account/me");
                        if (origLoadedAccount != null)
                        {
                            await cacheService.SetCacheItemAsync<Account>("/Account/me", origLoadedAccount, TimeSpan.FromMinutes(10));
                        }
                        else
                        {
                            origLoadedAccount = new Account();
                        }
                    }
                    if (profileAccount == null)
                    {
                        await JSRuntime.InvokeVoidAsync("alert", "There was an error with your profile data. Please try again later.");
                        return;
                    }
					// The profile is patched only when the Discord name or PayPal address changed;
					// other edited fields alone do not trigger the patch.
					if (origLoadedAccount.DiscordName != profileAccount.DiscordName || origLoadedAccount.PayPalAccount != profileAccount.PayPalAccount)
					{
						// Compared with string.Empty only, so a null Discord name skips this
						// lookup and goes straight to the patch.
						if (profileAccount.DiscordName != string.Empty)
						{
							try
							{
								var discordUser = await Http.GetFromJsonAsync<DiscordUser>("Discord/users/" + profileAccount.DiscordName);
							}
							catch (Exception ex)
							{
								await JSRuntime.InvokeVoidAsync("alert", "Discord name is not valid. Ensure you have joined the CALVIFEN Discord server and you are using your unique Discord ID and not your Discord display name. Profile changes not saved and registration not accepted.");
								return;
							}
						}
						// Sends the whole edited profileAccount, so every field on it is sent, not
						// only the two compared above.
						var accountResult = await Http.PatchAsJsonAsync("account", profileAccount);
						if (!accountResult.IsSuccessStatusCode)
						{
							await JSRuntime.InvokeVoidAsync("alert", "There was an error updating your profile. Unable to complete registration.");
							return;
						}
						// Reloads the saved account and refreshes the cache, so later steps use
						// the server's copy. The cache also holds the new values for the next
						// visit.
						profileAccount = await Http.GetFromJsonAsync<Account>("/Account/me");
                        if (profileAccount != null)
                        {
                            await cacheService.SetCacheItemAsync<Account>("/Account/me", profileAccount, TimeSpan.FromMinutes(10));
                        }
                        else
                        {
                            profileAccount = new Account();
                        }

                    }
                    // The game account is sent as a one-item list on every registration, whether
                    // or not its name was edited.
                    if (userGameAccount != null)
                    {
                        var gameAccountResult = await Http.PatchAsJsonAsync<List<UserGameAccount>>("UserGameAccounts", new List<UserGameAccount> { userGameAccount });
                        if (!gameAccountResult.IsSuccessStatusCode)
                        {
                            await JSRuntime.InvokeVoidAsync("alert", "There was an error updating your game account. Unable to complete registration.");
                            return;
                        }
                    }
					// Accepting an invite uses the account Id of the profile reloaded above.
					// Because the branch below then sees userTeam as set or newTeamName as empty,
					// it posts a plain registration.
					if (teamid != Guid.Empty){
						var teamResult = await Http.PostAsync($"/team/{teamid}/members/{profileAccount.Id}/acceptinvite", null);
						if (!teamResult.IsSuccessStatusCode)
						{
							await JSRuntime.InvokeVoidAsync("alert", "There was an error accepting the team invite.");
							return;
						}
						// The result of the delete is not checked, so a failed notification delete
						// does not stop registration.
						if (notificationid != Guid.Empty)
						{
							var notificationResult = await Http.DeleteAsync($"/Notification/{notificationid}");
						}
					}
                    // When a new team is created, no EventRegistration is posted from this page: the API records it with the team.
                    // This else-branch is the only path that posts one. A user who already has a
                    // team, or who accepted an invite above, takes that path.
                    if (userTeam == null && !string.IsNullOrEmpty(newTeamName))
                    {
						//create a team
                        var newTeam = new Team { Name = newTeamName, Event = theEvent, TeamOwner = profileAccount };
                        var teamCreateResult = await Http.PostAsJsonAsync("/Team", newTeam);
						if (!teamCreateResult.IsSuccessStatusCode)
						{
							var msg = await teamCreateResult.Content.ReadAsStringAsync();
							await JSRuntime.InvokeVoidAsync("alert", "There was an error creating the team. Registration was not successful. " + msg);
							return;
						}
                        
                    }
                    else
                    {
						//create an event registration
                        var eventRegistration = new EventRegistration();
						// The registration carries the full event and account objects, and its
						// timestamp is the local time of the machine running this component.
						eventRegistration.Event = theEvent;
						eventRegistration.Account = profileAccount;
						eventRegistration.RegistrationDateTime = DateTime.Now;
                        var result = await Http.PostAsJsonAsync("/EventRegistration", eventRegistration);
                        if (!result.IsSuccessStatusCode)
                        {
                            var msg = await result.Content.ReadAsStringAsync();
                            await JSRuntime.InvokeVoidAsync("alert", "There was an error registering for this event. " + msg);
                            return;
                        }
                    }
                    // Shown only after every step above succeeded; navigation then goes to the
                    // confirmation page for this event.
                    await JSRuntime.InvokeVoidAsync("alert", "You have been registered for the " + theEvent.Name + " event");
					NavigationManager.NavigateTo($"/Registered?eventid={theEvent.Id}", false, false);
                }
				else
				{
					await JSRuntime.InvokeVoidAsync("alert", "You must agree to the rules to register for this event.");
				}
			}
			catch (Exception ex)
			{
				await JSRuntime.InvokeVoidAsync("alert", "There was an error registering for this event. Please try again later. " + ex.Message);
			}

        }
        /// <summary>
        /// If both eventid and teamid are empty there is nothing to sign up for, so the user is
        /// sent home.
        /// </summary>
        private async Task GetEventDetails()
        {
            if (eventid == Guid.Empty && teamid == Guid.Empty)
            {
                NavigationManager.NavigateTo("/", false, false);
                return;
            }
            // An invite link may carry only teamid, so the event is looked up through the team. A
            // failure here only raises an alert, and eventid keeps its current value.
            if (eventid == Guid.Empty)
            {
                //get the event id from the team
                try
                {
                    var team = await Http.GetFromJsonAsync<Team>($"/Team/{teamid}");
                    if (team != null)
                    {
                        // Writing into the bound query property means the later event lookup and
                        // the login return URL both use the derived Id.
                        eventid = team.Event.Id;
                    }
                }
                catch (Exception ex)
                {
                    await JSRuntime.InvokeVoidAsync("alert", "There was an error getting event details for the team. " + ex.Message);
                }
            }
            try
            {
                // A failed lookup raises an alert and leaves theEvent as it was, which is the
                // empty Event on first load.
                var evt = await Http.GetFromJsonAsync<Event>($"/Event/{eventid}");
                theEvent = evt ?? new Event();
            }
            catch (Exception ex)
            {
                await JSRuntime.InvokeVoidAsync("alert", "There was an error getting event details. " + ex.Message);
            }
        }


		/// <summary>
		/// Loads everything the page needs in this order: user id, account, event, game account,
		/// eligibility. The order matters because the game-account lookup needs both the account Id
		/// and the event's game account type.
		/// </summary>
		private async Task GetProfileData()
        {
            var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();

            // The claim is only read while userid is still empty, so later parameter changes reuse
            // the id found the first time.
            if (authState != null && authState.User.Identity != null && authState.User.Identity.IsAuthenticated && userid == Guid.Empty)
            {
				var userClaims = authState.User;
				if (userClaims != null)
				{
					// The "jti" claim value is parsed as the user's Guid.
					var nameIdentifier = userClaims.Claims.FirstOrDefault(c => c.Type == "jti");
					if (nameIdentifier != null)
					{
						userid = new Guid(nameIdentifier.Value);
					}
				}
			}
			// The return URL is URL-encoded so that its own "?" and "&" stay inside the returnurl
			// value. For example, "/register?eventid=X&teamid=Y" reaches the login page as one
			// encoded parameter.
			if (userid == Guid.Empty)
			{
				string returnUrl = $"/register?eventid={eventid}";
				if (teamid != Guid.Empty) { returnUrl += $"&teamid={teamid}"; }
                returnUrl = HttpUtility.UrlEncode(returnUrl);
                NavigationManager.NavigateTo("login?returnurl=" + returnUrl, false, false);
				return;
			}

            try
            {
                // Cache first with a 10-minute lifetime; a null API result becomes an empty
                // Account, which the final check below sends home.
                profileAccount = await cacheService.GetCacheItemAsync<Account>("/Account/me");
                if (profileAccount == null)
                {
                    profileAccount = await Http.GetFromJsonAsync<Account>("/Account/me");
                    if (profileAccount != null)
                    {
                        await cacheService.SetCacheItemAsync<Account>("/Account/me", profileAccount, TimeSpan.FromMinutes(10));
                    }
                    else
                    {
                        profileAccount = new Account();
                    }
                }
                await GetEventDetails();
                // Without a game account type, userGameAccount stays null and CanUserRegister
                // reports a missing gamertag.
                if (theEvent != null && theEvent.GameAccountType != null)
                {
                    try
                    {
                        userGameAccount = await Http.GetFromJsonAsync<UserGameAccount>($"/UserGameAccounts/user/{profileAccount.Id}/gameaccounttype/{theEvent.GameAccountType.Id}");
                    }
                    catch (HttpRequestException ex)
                    {
                        // A 404 means the user has no account for this game yet, so a blank one
                        // linked to this profile and type is made, and RegisterUser's patch saves
                        // it. Other HTTP errors are caught and leave userGameAccount null.
                        if (ex.StatusCode == HttpStatusCode.NotFound)
                        {
                            userGameAccount = new UserGameAccount { Account = profileAccount, GameAccountType = theEvent.GameAccountType, GameAccountName = string.Empty };
                        }
                    }
                }
                // The first eligibility check runs with alerts off, so the page only shows the
                // reasons inline instead of popping up dialogs on load.
                canUserRegister = await CanUserRegister(false, true);
                StateHasChanged();
            }
            catch (Exception ex)
            {
                await JSRuntime.InvokeVoidAsync("alert", "There was an error getting your profile data. " + ex.Message);
            }
			// Reached after loading, including after the catch above. It sends the user home when
			// no real account was loaded, for example when the API returned null and an empty
			// Account stood in.
			if (profileAccount == null || profileAccount.Id == Guid.Empty)
			{
                NavigationManager.NavigateTo("/", false, false);
            }
        }

    }
}
