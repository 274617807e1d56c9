/*
 * Renders the looking-for-group page for the event whose id arrives in the eventId query
 * parameter, as two tables: free agents and open teams. Each table shows five placeholder rows
 * while its list is still null. LoadData gathers all the state the markup reads. It gets the
 * logged-in account and the event from the cache first, then from the API, and caches what it
 * fetched for ten minutes. It then fetches free agents, open teams, the event's teams and the free
 * agents' game accounts, and from those works out isTeamOwner and alreadyInTeam before calling
 * StateHasChanged. Each button handler calls the API, reports the outcome in a browser alert and
 * then calls LoadData again, so the same fields are refreshed in place.
 */
using Blazored.LocalStorage;
using KickEventsDataTier.DTO;
using KickEventsDataTier.Models;
using Kick_Events.Services;
using Kick_Events.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Kick_Events.Pages.Main_Pages
{
    /// <summary>
    /// The page answers at /LFG only for users the authorization system treats as signed in.
    /// LoadData still checks for an account of its own and sends the browser to /login when none is
    /// returned.
    /// </summary>
    [Authorize]
    [Route("/LFG")]
    public class LFG : ComponentBase
    {
        /// <summary>
        /// Bound from the eventId key of the query string. Every event-specific cache key and API
        /// path below is built from this value.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery(Name = "eventId")]

        public Guid eventId { get; set; }




        /// <summary>
        /// Serves three cache keys: "/Account/me" and "event/{id}" are read and written with a
        /// ten-minute lifetime, while "Event/upcoming/3" is only ever read here.
        /// </summary>
        [Inject] private CacheService cacheService { get; set; }
        /// <summary>
        /// Used only to call the browser's alert function, which shows every success and failure
        /// message on this page.
        /// </summary>
        [Inject] private IJSRuntime jsr { get; set; }
        [Inject] private HttpClient Http { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        /// <summary>
        /// Stays null until LoadData finds the event in the upcoming-events cache, the per-event
        /// cache or the API.
        /// </summary>
        private Event theEvent;
        private Account loggedInUser;
        /// <summary>
        /// A null list means not loaded yet, and the render code draws placeholders for it.
        /// LoadData swaps a null response for an empty list, so a loaded but empty result shows no
        /// rows instead of placeholders.
        /// </summary>
        private List<LFGOpenTeam> openTeams;
        private List<LFGFreeAgent> freeAgents;
        /// <summary>
        /// Used only to work out ownedTeam, isTeamOwner and alreadyInTeam; it is never rendered
        /// directly.
        /// </summary>
        private List<Team> teams;
        /// <summary>
        /// Fetched only when there is at least one free agent and the event has a GameAccountType,
        /// which is the same condition the Gamertag cell checks before reading it.
        /// </summary>
        private List<UserGameAccount> userGameAccounts;
        /// <summary>
        /// The first team in the event's team list whose owner is the logged-in user.
        /// InviteFreeAgent takes the target team's Id and Name from it.
        /// </summary>
        private Team ownedTeam;
        /// <summary>
        /// True exactly when ownedTeam was found. It decides between the Invite and Create Team
        /// buttons and whether "Become an Open Team" is shown.
        /// </summary>
        private bool isTeamOwner;
        /// <summary>
        /// True when the user appears in any team's Members for this event. Memberships are counted
        /// whether or not AcceptedInvite is set, so a pending invite also hides Request to Join.
        /// </summary>
        private bool alreadyInTeam;

        /// <summary>
        /// Set to true only at the end of a LoadData run that succeeded. A load that fails or
        /// returns early leaves it false, so the next lifecycle call tries again.
        /// </summary>
        private bool dataIsLoaded = false;

        /// <summary>
        /// The render tree is built by hand. Each sequence number belongs to one fixed position in
        /// this method, and the numbers inside loops repeat for every row, which lets Blazor's
        /// diffing match rows between renders. Every OpenElement or OpenComponent must be matched
        /// by a Close call in the same order, or the tree nests wrongly.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container-fluid");
            builder.AddMarkupContent(2, "<br><br><br>\r\n\r\n\t\r\n\t");
            builder.AddMarkupContent(3, "<div class=\"row heading tiny-margin\"><div class=\"col-md-auto text-center\"><h1 class=\"mt-3\">Find Free Agents & Teams</h1></div></div>\r\n\r\n\t");

            // Event summary
            builder.OpenComponent<EventPanel>(4);
            // EventPanel gets theEvent, which is null on the first render and set after LoadData
            // finishes.
            builder.AddComponentParameter(5, "Event", theEvent);
            builder.CloseComponent();
            builder.AddMarkupContent(6, "\r\n\t<br>\r\n\r\n\t\r\n\t");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "row");

            // Free agents column
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "col-xl-6 pt-3 text-center justify-content-center");
            builder.AddAttribute(11, "style", "background: linear-gradient(rgba(0, 0, 0, 0.2), rgba(0, 0, 0, 0.2));");
            builder.AddMarkupContent(12, "<div class=\"row heading tiny-margin justify-content-center text-center\"><div class=\"col-md-auto\"><h1 class>Find Free Agents</h1></div></div>\r\n\r\n\t\t\t");

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "accordion mb-5");
            builder.AddAttribute(15, "id", "accordionExample");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "accordion-item");
            builder.AddMarkupContent(18, "<h2 class=\"accordion-header\"><button class=\"accordion-button\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#collapseOne\" aria-expanded=\"false\" aria-controls=\"collapseOne\">Free Agents</button></h2>\r\n\r\n\t\t\t\t\t");
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "id", "collapseOne");
            builder.AddAttribute(21, "class", "accordion-collapse collapse show");
            builder.AddAttribute(22, "data-bs-parent", "#accordionExample");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "accordion-body");
            builder.OpenElement(25, "table");
            builder.AddAttribute(26, "class", "table table-dark table-hover");
            builder.AddMarkupContent(27, "<thead style=\"color: #fff; font-size: 20px; background-color: #333;\"><tr style=\"color: #fff; border-block-color: #000; font-size: 18px; background-color: #555;\"><th scope=\"col\">Player Name</th>\r\n\t\t\t\t\t\t\t\t\t\t<th scope=\"col\">Discord Name</th>\r\n\t\t\t\t\t\t\t\t\t\t<th scope=\"col\">Gamertag</th>\r\n\t\t\t\t\t\t\t\t\t\t<th scope=\"col\">Controls</th></tr></thead>\r\n\r\n\t\t\t\t\t\t\t\t\r\n\t\t\t\t\t\t\t\t");
            builder.OpenElement(28, "tbody");
            builder.AddAttribute(29, "class", "table-group-divider");

            // Checking for null rather than for an empty list tells "not loaded" (placeholders)
            // apart from "loaded with no free agents" (an empty body).
            if (freeAgents != null)
            {
                foreach (var freeAgent in freeAgents)
                {
                    builder.OpenElement(30, "tr");
                    builder.AddAttribute(31, "style", "color: #fff; border-block-color: #000; font-size: 18px; background-color: #555;");

                    builder.OpenElement(32, "td");
                    builder.OpenElement(33, "img");
                    // The icon source comes from Utils.GetStreamingPlatformIcon, based on the free
                    // agent account's StreamingPlatform, and is shown before the platform
                    // username.
                    builder.AddAttribute(34, "src", Utils.GetStreamingPlatformIcon(freeAgent.Account.StreamingPlatform));
                    builder.AddAttribute(35, "style", "height:15px;");
                    builder.CloseElement();
                    builder.AddContent(36, " ");
                    builder.AddContent(37, freeAgent.Account.PlatformUsername);
                    builder.CloseElement();
                    builder.AddMarkupContent(38, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t");

                    builder.OpenElement(39, "td");
                    builder.AddContent(40, freeAgent.Account.DiscordName);
                    builder.CloseElement();
                    builder.AddMarkupContent(41, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t");

                    builder.OpenElement(42, "td");
                    // The Gamertag cell is filled only when the event has a game account type. The
                    // lookup takes the first game account whose Account.Id matches this free
                    // agent, and the ?. leaves the span empty when the agent has no account of
                    // that type.
                    if (theEvent != null && theEvent.GameAccountType != null)
                    {
                        var gameAccount = userGameAccounts.Where(x => x.Account.Id == freeAgent.Account.Id).FirstOrDefault();
                        builder.OpenElement(43, "span");
                        builder.AddContent(44, gameAccount?.GameAccountName);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(45, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t");

                    builder.OpenElement(46, "td");
                    builder.OpenElement(47, "div");
                    builder.AddAttribute(48, "class", "row justify-content-start");

                    // Which buttons a row gets depends on who is viewing it. A team owner looking
                    // at someone else's row sees Invite. Anyone looking at their own row sees
                    // Leave. A user who owns no team, looking at someone else's row, sees Create
                    // Team. An owner viewing their own row therefore sees only Leave.
                    if (loggedInUser != null && isTeamOwner && loggedInUser.Id != freeAgent.Account.Id)
                    {
                        builder.OpenElement(49, "button");
                        builder.AddAttribute(50, "class", "btn btn-primary px-4 mx-1 my-1 rounded-5 col-auto");
                        // The lambda captures freeAgent from the foreach. Since C# 5 each
                        // iteration has its own variable, so every button invites the agent of its
                        // own row.
                        builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => InviteFreeAgent(freeAgent)));
                        builder.AddContent(52, "Invite");
                        builder.CloseElement();
                    }

                    if (loggedInUser != null && loggedInUser.Id == freeAgent.Account.Id)
                    {
                        builder.OpenElement(53, "button");
                        builder.AddAttribute(54, "class", "btn btn-red px-4 mx-1 my-1 rounded-5 col-auto");
                        // Passes the free-agent record's Id, not the account Id. LeaveFreeAgent
                        // deletes by that record id.
                        builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LeaveFreeAgent(freeAgent.Id)));
                        builder.AddContent(56, "Leave");
                        builder.CloseElement();
                    }

                    if (loggedInUser != null && loggedInUser.Id != freeAgent.Account.Id && !isTeamOwner)
                    {
                        builder.OpenElement(57, "button");
                        builder.AddAttribute(58, "class", "btn btn-primary px-4 mx-1 my-1 rounded-5 col-auto");
                        // Create Team does not create anything here; it only navigates to
                        // /teammanagement.
                        builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToManageTeam));
                        builder.AddContent(60, "Create Team");
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else
            {
                // Loading placeholders
                for (int row = 0; row < 5; row++)
                {
                    builder.AddMarkupContent(61, "<tr style=\"color: #fff; border-block-color: #000; font-size: 18px; background-color: #555;\"><td class=\"placeholder-glow\"><span class=\"text-white card-title placeholder col-12\"></span></td>\r\n\t\t\t\t\t\t\t\t\t\t\t\t<td class=\"placeholder-glow\"><span class=\"text-white card-title placeholder col-12\"></span></td>\r\n\t\t\t\t\t\t\t\t\t\t\t\t<td class=\"placeholder-glow\"><span class=\"text-white card-title placeholder col-12\"></span></td>\r\n\t\t\t\t\t\t\t\t\t\t\t\t<td><button class=\"btn btn-secondary px-4 rounded-5 mx-1 my-2 col-lg-auto col-12 placeholder text-secondary\" disabled>------------</button></td></tr>");
                }
            }

            // These six calls close, in order: tbody, table, accordion-body, the collapse div,
            // accordion-item and accordion.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(62, "\r\n\r\n\t\t\t");

            // This button is drawn whatever the user's state; the server's reply to the post
            // decides whether the user is added.
            builder.OpenElement(63, "button");
            builder.AddAttribute(64, "class", "btn btn-primary px-4 mx-1 my-1 rounded-5 col-auto");
            builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BecomeFreeAgent));
            builder.AddContent(66, "Become a Free Agent");
            builder.CloseElement();
            builder.AddMarkupContent(67, "\r\n\r\n\t\t\t");
            builder.AddMarkupContent(68, "<p class=\"mb-3 text-center\">\r\n\t\t\t\tTo invite a free agent to your team, click the invite button next to the free agent's name.\r\n\t\t\t</p>");
            // Closes the free-agents column div opened at sequence 9.
            builder.CloseElement();
            builder.AddMarkupContent(69, "\r\n\r\n\r\n\t\t");

            // Open teams column
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "col-xl-6 pt-3 text-center justify-content-center");
            builder.AddAttribute(72, "style", "background: linear-gradient(rgba(0, 0, 0, 0.2), rgba(0, 0, 0, 0.2));");
            builder.AddMarkupContent(73, "<div class=\"row heading tiny-margin justify-content-center text-center\"><div class=\"col-md-auto\"><h1 class>Open Teams</h1></div></div>\r\n\r\n\t\t\t");

            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "accordion mb-5");
            builder.AddAttribute(76, "id", "accordionExample");
            builder.OpenElement(77, "div");
            builder.AddAttribute(78, "class", "accordion-item");
            builder.AddMarkupContent(79, "<h2 class=\"accordion-header\"><button class=\"accordion-button\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#collapseTwo\" aria-expanded=\"false\" aria-controls=\"collapseTwo\">\r\n\t\t\t\t\t\t\tOpen Teams\r\n\t\t\t\t\t\t</button></h2>\r\n\r\n\t\t\t\t\t");
            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "id", "collapseTwo");
            builder.AddAttribute(82, "class", "accordion-collapse collapse show");
            builder.AddAttribute(83, "data-bs-parent", "#accordionExample");
            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "accordion-body");
            builder.OpenElement(86, "table");
            builder.AddAttribute(87, "class", "table table-dark table-hover");
            builder.AddMarkupContent(88, "<thead style=\"color: #fff; font-size: 20px; background-color: #333;\"><tr style=\"color: #fff; border-block-color: #000; font-size: 18px; background-color: #555;\"><th scope=\"col\">Team Name</th>\r\n\t\t\t\t\t\t\t\t\t\t<th scope=\"col\">Total Members</th>\r\n\t\t\t\t\t\t\t\t\t\t<th scope=\"col\">Captain</th>\r\n\t\t\t\t\t\t\t\t\t\t<th scope=\"col\">Controls</th></tr></thead>\r\n\r\n\t\t\t\t\t\t\t\t\r\n\t\t\t\t\t\t\t\t");
            builder.OpenElement(89, "tbody");
            builder.AddAttribute(90, "class", "table-group-divider");

            // Uses the same null-versus-empty rule as the free-agents table: null draws
            // placeholders, an empty list draws nothing.
            if (openTeams != null)
            {
                foreach (var openTeam in openTeams)
                {
                    builder.OpenElement(91, "tr");
                    builder.AddAttribute(92, "style", "color: #fff; border-block-color: #000; font-size: 18px; background-color: #555;");

                    builder.OpenElement(93, "td");
                    builder.AddContent(94, openTeam.Team.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(95, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t");

                    builder.OpenElement(96, "td");
                    // Counts only members whose AcceptedInvite is true, so pending invitations
                    // don't add to Total Members. For example, three accepted members and one
                    // pending invite shows 3.
                    builder.AddContent(97, openTeam.Team.Members.Count(x => x.AcceptedInvite));
                    builder.CloseElement();
                    builder.AddMarkupContent(98, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t");

                    builder.OpenElement(99, "td");
                    builder.AddContent(100, openTeam.Team.TeamOwner.PlatformUsername);
                    builder.CloseElement();
                    builder.AddMarkupContent(101, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t");

                    builder.OpenElement(102, "td");
                    builder.OpenElement(103, "div");
                    builder.AddAttribute(104, "class", "row justify-content-start");

                    // Hidden when the user is already listed in any team for this event, pending
                    // invites included.
                    if (!alreadyInTeam)
                    {
                        builder.OpenElement(105, "button");
                        builder.AddAttribute(106, "class", "btn btn-primary px-3 mx-1 my-1 rounded-5 col-auto");
                        builder.AddAttribute(107, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ApplyToTeam(openTeam.Team)));
                        builder.AddContent(108, "Request to Join");
                        builder.CloseElement();
                    }

                    // Close Team appears only on the row of the team the user captains. It passes
                    // the open-team record's Id, which CloseTeam puts into the delete path.
                    if (loggedInUser.Id == openTeam.Team.TeamOwner.Id)
                    {
                        builder.OpenElement(109, "button");
                        builder.AddAttribute(110, "class", "btn btn-red px-3 mx-1 my-1 rounded-5 col-auto");
                        builder.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CloseTeam(openTeam.Id)));
                        builder.AddContent(112, "Close Team");
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else
            {
                // Loading placeholders
                for (int row = 0; row < 5; row++)
                {
                    builder.AddMarkupContent(113, "<tr style=\"color: #fff; border-block-color: #000; font-size: 18px; background-color: #555;\"><td class=\"placeholder-glow\"><span class=\"text-white card-title placeholder col-12\"></span></td>\r\n\t\t\t\t\t\t\t\t\t\t\t\t<td class=\"placeholder-glow\"><span class=\"text-white card-title placeholder col-12\"></span></td>\r\n\t\t\t\t\t\t\t\t\t\t\t\t<td class=\"placeholder-glow\"><span class=\"text-white card-title placeholder col-12\"></span></td>\r\n\t\t\t\t\t\t\t\t\t\t\t\t<td><button class=\"btn btn-secondary px-4 rounded-5 mx-1 my-2 col-lg-auto col-12 placeholder text-secondary\" disabled>------------</button></td></tr>");
                }
            }

            // Closes the same six levels as the free-agents table: tbody, table, accordion-body,
            // collapse div, accordion-item and accordion.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Only owners of a team in this event see this button, as decided by isTeamOwner in
            // LoadData.
            if (isTeamOwner)
            {
                builder.OpenElement(114, "button");
                builder.AddAttribute(115, "class", "btn btn-primary px-4 mx-1 my-1 rounded-5 col-auto");
                builder.AddAttribute(116, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BecomeOpenTeam));
                builder.AddContent(117, "Become an Open Team");
                builder.CloseElement();
            }

            builder.AddMarkupContent(118, "<p class=\"mb-3 text-center\">\r\n\t\t\t\tTo request to join a team, click the Request to Join button next to the team's name to send a message to the team captain. I would also message them in Discord for good measure.\r\n\t\t\t</p>");
            // These close the open-teams column, then the row opened at sequence 7, and finally
            // the outer container-fluid div opened at sequence 0.
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(119, "\r\n\t<br><br><br><br>");
            builder.CloseElement();
        }

        /// <summary>
        /// Blazor runs this after OnInitializedAsync on the first render and again whenever
        /// parameters change. The dataIsLoaded guard skips reloading once a load has succeeded.
        /// LoadData is not awaited, so this returns at once and the first render shows placeholders
        /// until LoadData calls StateHasChanged.
        /// </summary>
        protected override Task OnParametersSetAsync()
        {
            Console.WriteLine("OnParametersSetAsync called");
            if (!dataIsLoaded)
            {
                LoadData();
            }
            return base.OnParametersSetAsync();
        }

        /// <summary>
        /// Starts the same guarded load as OnParametersSetAsync without awaiting it, so the
        /// component renders straight away with placeholder rows.
        /// </summary>
        protected override Task OnInitializedAsync()
        {
            Console.WriteLine("OnInitializedAsync called");
            if (!dataIsLoaded)
            {
                LoadData();
            }
            return base.OnInitializedAsync();
        }

        /// <summary>
        /// The order of steps matters. The user comes first because team ownership and membership
        /// compare against loggedInUser.Id. The event must be known before game accounts are
        /// fetched, because their path needs theEvent.GameAccountType.Id. GetFromJsonAsync throws
        /// on a non-success status, and every exception lands in the catch, which shows an alert
        /// and leaves dataIsLoaded false.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                Console.WriteLine("LoadData called");

                // Try to fetch loggedInUser from cache
                Console.WriteLine("Fetching loggedInUser from cache");
                // The cache key is the same text as the API path it stands in for.
                loggedInUser = await cacheService.GetCacheItemAsync<Account>("/Account/me");

                // Fetch from API if not in cache
                if (loggedInUser == null)
                {
                    Console.WriteLine("loggedInUser not in cache, fetching from API");
                    loggedInUser = await Http.GetFromJsonAsync<Account>("/Account/me");

                    // Add to cache if loaded
                    if (loggedInUser != null)
                    {
                        Console.WriteLine("Adding loggedInUser to cache");
                        // Cached for ten minutes, so loads within that window skip the API call
                        // for the account.
                        await cacheService.SetCacheItemAsync("/Account/me", loggedInUser, TimeSpan.FromMinutes(10));
                    }
                }

                // Check if the user is logged in
                if (loggedInUser == null)
                {
                    Console.WriteLine("User is not logged in");
                    // After the alert the browser goes to /login. Returning here leaves every list
                    // null, so the tables keep their placeholders.
                    await jsr.InvokeVoidAsync("alert", "You must be logged in to view this page.");
                    NavigationManager.NavigateTo("/login");
                    return;
                }

                // Try to find the event from the cached event list
                Console.WriteLine("Fetching events from cache");
                // Looks for the event in a cached list of upcoming events first, which saves an
                // API call when that list is present.
                var upcomingEvents = await cacheService.GetCacheItemAsync<List<Event>>("Event/upcoming/3");
                if (upcomingEvents != null)
                {
                    Console.WriteLine("Checking if the event is in the list");
                    // Any followed by Where/FirstOrDefault leaves theEvent unchanged when the id
                    // is not in the list, and the per-event lookup below then takes over.
                    if (upcomingEvents.Any(x => x.Id == eventId))
                    {
                        theEvent = upcomingEvents.Where(x => x.Id == eventId).FirstOrDefault();
                        Console.WriteLine("Event found: " + theEvent?.Name);
                    }
                }

                // Try to fetch from cache if not found in event list (Event List should only pull back upcoming events, so this is a fallback)
                if (theEvent == null)
                {
                    Console.WriteLine("Event not found in upcoming events cache, checking event cache");
                    // The per-event cache key has the same shape as the API path, for example
                    // event/{eventId}, so a hit here skips the request.
                    theEvent = await cacheService.GetCacheItemAsync<Event>($"event/{eventId}");

                    // Fetch from API if not in cache
                    if (theEvent == null)
                    {
                        Console.WriteLine("Fetching event from API");
                        theEvent = await Http.GetFromJsonAsync<Event>($"event/{eventId}");

                        // Show alert if event is not found
                        if (theEvent == null)
                        {
                            Console.WriteLine("Event not found, showing alert");
                            await jsr.InvokeVoidAsync("alert", "Event not found.");
                            // Returns without setting dataIsLoaded, so the lists stay null and
                            // both tables keep their placeholders.
                            return;
                        }

                        // Add to cache if loaded
                        Console.WriteLine("Adding event to cache");
                        // Only events that came from the API are cached here; events found in
                        // either cache are not written back.
                        await cacheService.SetCacheItemAsync($"event/{eventId}", theEvent, TimeSpan.FromMinutes(10));
                    }
                }

                // Fetch from API
                Console.WriteLine("Fetching free agents");
                // Free agents are always fetched from the API and never cached, so each reload
                // after a button press shows current data.
                freeAgents = await Http.GetFromJsonAsync<List<LFGFreeAgent>>($"LFG/FreeAgents/{eventId}");

                // Fallback to an empty list if null is returned
                if (freeAgents == null)
                {
                    Console.WriteLine("No free agents found");
                    freeAgents = new List<LFGFreeAgent>();
                }


                // Fetch from API
                openTeams = await Http.GetFromJsonAsync<List<LFGOpenTeam>>($"LFG/OpenTeams/{eventId}");

                // Fallback to an empty list if null is returned
                if (openTeams == null)
                {
                    Console.WriteLine("No open teams found");
                    openTeams = new List<LFGOpenTeam>();
                }

                // Fetch from API
                Console.WriteLine("Fetching teams for the event");
                // All teams registered for the event, used only to work out ownership and
                // membership below.
                teams = await Http.GetFromJsonAsync<List<Team>>($"Team/Event/{eventId}");

                // Fallback to an empty list if null is returned
                if (teams == null)
                {
                    Console.WriteLine("No teams found for the event");
                    teams = new List<Team>();
                }

                // Determine if the user owns a team in the list of teams
                Console.WriteLine("Checking if user is a team owner");
                // When the user owns more than one team in this event, the first in the API's list
                // order becomes ownedTeam and is the one invites go to.
                ownedTeam = teams.Where(x => x.TeamOwner.Id == loggedInUser.Id).FirstOrDefault();
                if (ownedTeam == null)
                {
                    isTeamOwner = false;
                }
                else
                {
                    isTeamOwner = true;
                }

                Console.WriteLine("Checking if user is already in a team");
                if (teams != null)
                {
                    // Looks inside every team's Members for the user's account id, without
                    // checking AcceptedInvite.
                    alreadyInTeam = teams.Any(x => x.Members.Any(y => y.Account.Id == loggedInUser.Id));
                }

                // Fetch game accounts for free agents (an event may have no game account type)
                if (freeAgents.Count > 0 && theEvent.GameAccountType != null)
                {
                    Console.WriteLine("Fetching user game accounts for free agents");
                    // The ids are joined with commas into one query value. For example, agents
                    // with ids A and B give ?accountids=A,B, so one request covers every listed
                    // agent.
                    var accountIds = string.Join(",", freeAgents.Select(x => x.Account.Id).ToArray());
                    userGameAccounts = await Http.GetFromJsonAsync<List<UserGameAccount>>($"UserGameAccounts/gameaccounttype/{theEvent.GameAccountType.Id}?accountids={accountIds}");
                }

                // Set dataIsLoaded to true after all data is successfully loaded
                dataIsLoaded = true;
                Console.WriteLine("Data loaded successfully");

                // Trigger UI reload now that data is loaded
                StateHasChanged();
            }
            catch (Exception ex)
            {
                // Logs the message and also shows it to the user. Fields filled before the failure
                // keep their new values.
                Console.WriteLine("Exception in LoadData: " + ex.Message);
                await jsr.InvokeVoidAsync("alert", "There was an issue loading the event data. " + ex.Message);
            }
        }

        /// <summary>
        /// Posts an LFGFreeAgent that carries the whole event and account objects, using new empty
        /// objects when either is null. The server's status code decides the outcome, a failure
        /// alert includes the response body, and the page reloads either way.
        /// </summary>
        private async void BecomeFreeAgent()
        {
            Console.WriteLine("BecomeFreeAgent called");

            LFGFreeAgent freeAgent = new LFGFreeAgent() { Event = theEvent ?? new Event(), Account = loggedInUser ?? new Account() };
            var result = await Http.PostAsJsonAsync("LFG/FreeAgent", freeAgent);

            if (result.IsSuccessStatusCode)
            {
                Console.WriteLine("Successfully became a free agent");
                await jsr.InvokeVoidAsync("alert", $"You are now a free agent for this event.");
            }
            else
            {
                Console.WriteLine("Error in BecomeFreeAgent: " + result.ReasonPhrase);
                var content = await result.Content.ReadAsStringAsync();
                await jsr.InvokeVoidAsync("alert", $"Unable to add you as a free agent. " + content);
            }

            LoadData();
        }

        /// <summary>
        /// The id is the free-agent record's own Id, taken from the row's Leave button. It goes
        /// into the DELETE path, and the page reloads whatever the result.
        /// </summary>
        private async void LeaveFreeAgent(Guid id)
        {
            Console.WriteLine("LeaveFreeAgent called");

            var result = await Http.DeleteAsync($"LFG/FreeAgent/{id}");

            if (result.IsSuccessStatusCode)
            {
                Console.WriteLine("Successfully left free agent status");
                await jsr.InvokeVoidAsync("alert", $"You are no longer a free agent for this event.");
            }
            else
            {
                Console.WriteLine("Error in LeaveFreeAgent: " + result.ReasonPhrase);
                var content = await result.Content.ReadAsStringAsync();
                await jsr.InvokeVoidAsync("alert", $"Unable to remove you as a free agent. " + content);
            }

            LoadData();
        }

        /// <summary>
        /// Deletes the open-team listing by its record id. The team itself is not touched, since
        /// only the LFG/OpenTeam resource is addressed, and the page reloads whatever the result.
        /// </summary>
        private async void CloseTeam(Guid id)
        {
            Console.WriteLine("CloseTeam called");

            var result = await Http.DeleteAsync($"LFG/OpenTeam/{id}");

            if (result.IsSuccessStatusCode)
            {
                Console.WriteLine("Successfully closed team");
                await jsr.InvokeVoidAsync("alert", $"Your team is no longer open for recruiting.");
            }
            else
            {
                Console.WriteLine("Error in CloseTeam: " + result.ReasonPhrase);
                var content = await result.Content.ReadAsStringAsync();
                await jsr.InvokeVoidAsync("alert", $"Unable to remove your team as open for recruiting. " + content);
            }

            LoadData();
        }

        /// <summary>
        /// Posts an LFGOpenTeam built from theEvent, or an empty Event when that is null. A failure
        /// alert includes the response body, and the list is reloaded afterwards.
        /// </summary>
        private async void BecomeOpenTeam()
        {
            Console.WriteLine("BecomeOpenTeam called");

            LFGOpenTeam openTeam = new LFGOpenTeam() { Event = theEvent ?? new Event(), Team = new Team() };
            var result = await Http.PostAsJsonAsync("LFG/OpenTeam", openTeam);

            if (result.IsSuccessStatusCode)
            {
                Console.WriteLine("Successfully became an open team");
                await jsr.InvokeVoidAsync("alert", $"Your team is now open for recruiting.");
            }
            else
            {
                Console.WriteLine("Error in BecomeOpenTeam: " + result.ReasonPhrase);
                var content = await result.Content.ReadAsStringAsync();
                await jsr.InvokeVoidAsync("alert", $"Unable to add your team as open for recruiting. " + content);
            }

            LoadData();
        }

        /// <summary>
        /// Works in this order: require team ownership, make sure the agent is not on a team for
        /// this event, add the membership, send the invitation notification, alert the inviter,
        /// reload. The membership is posted before the notification because the notification's
        /// Decline URL points at that membership.
        /// </summary>
        private async void InviteFreeAgent(LFGFreeAgent freeAgent)
        {
            Console.WriteLine("InviteFreeAgent called");

            if (!isTeamOwner)
            {
                Console.WriteLine("User is not a team owner, cannot invite free agent");
                await jsr.InvokeVoidAsync("alert", "You must be a team owner to invite a free agent to your team.");
                return;
            }

            // Check if the free agent is already on a team
            List<Team> joinedTeams;
            try
            {
                // A failed lookup ends the invite with an alert, so no membership is created when
                // the agent's teams can't be checked.
                joinedTeams = await Http.GetFromJsonAsync<List<Team>>($"/Team/joined/{freeAgent.Account.Id}");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception in InviteFreeAgent: " + ex.Message);
                await jsr.InvokeVoidAsync("alert", $"Unable to recruit {freeAgent.Account.PlatformUsername} to team. " + ex.Message);
                return;
            }
            // A null list counts as "on no team". Otherwise the agent is refused if any joined
            // team's Event.Id equals this event's id.
            if (joinedTeams != null && joinedTeams.Any(x => x.Event.Id == theEvent.Id))
            {
                Console.WriteLine("Free agent is already part of a team");
                await jsr.InvokeVoidAsync("alert", $"Unable to recruit {freeAgent.Account.PlatformUsername} to team. The person you are trying to add is already a member of a team for this event.");
                return;
            }

            // Create a new team member object
            TeamMember newTeamMember = new TeamMember();
            newTeamMember.AccountId = freeAgent.Account.Id;
            newTeamMember.TeamId = ownedTeam.Id;

            var result = await Http.PostAsJsonAsync($"team/{ownedTeam.Id}/members", newTeamMember);

            // On failure the alert shows both the reason phrase and the response body, and no
            // notification is sent.
            if (!result.IsSuccessStatusCode)
            {
                Console.WriteLine("Error: " + result.ReasonPhrase);
                var message = await result.Content.ReadAsStringAsync();
                await jsr.InvokeVoidAsync("alert", $"There was a problem adding team member: '{freeAgent.Account.PlatformUsername}'.  Error: {result.ReasonPhrase}, {message}");
                return;
            }

            // The invitee gets two actions. Accept routes to /register?teamid={team id}, and the
            // message says that registration completes the acceptance. Decline sends a DELETE to
            // the team member's declineinvite path.
            await Http.PostAsJsonAsync("notification", new NewNotification()
            {
                Message = $"You have been invited to join the team: '{ownedTeam.Name}'.{Environment.NewLine}{Environment.NewLine}Select an option below to accept or decline the invitation. If you choose to accept the invitation you will be redirected to the event registration page. You must complete the registration to accept the team invite. ",
                ToId = newTeamMember.AccountId,
                ToType = NewNotificationToType.User,
                ActionButton1Text = "Accept",
                ActionButton1Method = NotificationButtonMethodType.Route,
                ActionButton1Url = $"/register?teamid={ownedTeam.Id}",
                ActionButton2Text = "Decline",
                ActionButton2Method = NotificationButtonMethodType.Delete,
                ActionButton2Url = $"team/{ownedTeam.Id}/members/{newTeamMember.AccountId}/declineinvite",
            });

            await jsr.InvokeVoidAsync("alert", $"{freeAgent.Account.PlatformUsername} was sent an invite to join your team.");
            LoadData();
        }

        /// <summary>
        /// Applying creates no membership. It only checks that the user is on no team for this
        /// event and then notifies the team owner, who can open the applicant's profile or go to
        /// team management to send an invite.
        /// </summary>
        private async void ApplyToTeam(Team team)
        {
            // Check if the user is already on a team
            List<Team> joinedTeams;
            try
            {
                // Looks up the applicant's own joined teams, the same check InviteFreeAgent runs
                // for the invitee.
                joinedTeams = await Http.GetFromJsonAsync<List<Team>>($"/Team/joined/{loggedInUser.Id}");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception in ApplyToTeam: " + ex.Message);
                await jsr.InvokeVoidAsync("alert", $"Unable to apply to team. " + ex.Message);
                return;
            }
            // A null list lets the application through. A joined team whose Event.Id matches this
            // event blocks it.
            if (joinedTeams != null && joinedTeams.Any(x => x.Event.Id == theEvent.Id))
            {
                await jsr.InvokeVoidAsync("alert", $"Unable to apply to team. You are already a member of a team for this event.");
                return;
            }

            // Sent to team.TeamOwner.Id, with one button routing to /profile?userid={applicant id}
            // and one routing to /teammanagement.
            await Http.PostAsJsonAsync("notification", new NewNotification()
            {
                Message = $"You have received an application from {loggedInUser.PlatformUsername} to join your team: '{team.Name}'.{Environment.NewLine}{Environment.NewLine}Select an option below to view their profile or to go to your team management page where you can invite the free agent to your team. You may also ignore this request by deleting this notification.",
                ToId = team.TeamOwner.Id,
                ToType = NewNotificationToType.User,
                ActionButton1Text = "Profile",
                ActionButton1Method = NotificationButtonMethodType.Route,
                ActionButton1Url = $"/profile?userid={loggedInUser.Id}",
                ActionButton2Text = "Manage",
                ActionButton2Method = NotificationButtonMethodType.Route,
                ActionButton2Url = $"/teammanagement",
            });

            await jsr.InvokeVoidAsync("alert", $"Your application to join the team: '{team.Name}' has been sent to the team owner.");
            LoadData();
        }

        /// <summary>
        /// Used by the Create Team button, which takes users without a team to the team management
        /// page.
        /// </summary>
        private void NavigateToManageTeam()
        {
            NavigationManager.NavigateTo("/teammanagement");
        }
    }
}
