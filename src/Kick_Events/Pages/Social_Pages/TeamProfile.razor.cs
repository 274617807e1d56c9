/*
 * Shows a team's profile page for the team id in the query string. It fetches the team, its active
 * members and its event's registrations over HTTP, keeps them in fields, and builds the markup by
 * hand with RenderTreeBuilder. Members are split into a "Team Members" list and a "Ringers" list,
 * each drawn as an accordion section whose rows show a registration status worked out from the
 * fetched registrations. Users in the Admin role also get Confirm and Unconfirm buttons, which
 * post to the server and then reload all the team data. The loadedTeamid field stops the lifecycle
 * hooks from fetching the same team twice.
 */
using KickEventsDataTier.DTO;
using KickEventsDataTier.Enum;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Net.Http.Json;

namespace Kick_Events.Pages.Social_Pages
{
    /// <summary>
    /// The page is reached as /TeamProfile?teamid=..., and SupplyParameterFromQuery binds the
    /// teamid value from that URL.
    /// </summary>
    [Route("/TeamProfile")]
    public class TeamProfile : ComponentBase
    {
        /// <summary>
        /// Holds the teamid of the last load that finished without an exception, and is null before
        /// any load. Both lifecycle hooks compare it with teamid, so a new query value triggers a
        /// new fetch and an unchanged one does not.
        /// </summary>
        private Guid? loadedTeamid;
        
        [Inject]
        private HttpClient Http { get; set; }

        [Inject]
        private IJSRuntime JSR { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        /// <summary>
        /// Stays Guid.Empty when the query value is missing or cannot be parsed, and GetTeamData
        /// skips loading in that case.
        /// </summary>
        [SupplyParameterFromQuery, Parameter]
        public Guid teamid { get; set; }

        /// <summary>
        /// Starts as an empty Team rather than null, so the first render, before any data arrives,
        /// draws the default picture and no name or captain block.
        /// </summary>
        private Team TeamInfo = new Team();

        /// <summary>
        /// Holds the captain and normal members, and TeamRingers holds the substitutes. GetTeamData
        /// replaces both lists only when the members request returns at least one member.
        /// </summary>
        private List<TeamMember> TeamMembers = new List<TeamMember>();
        private List<TeamMember> TeamRingers = new List<TeamMember>();

        /// <summary>
        /// Stays null until a team with data has loaded, and the row code shows no status icons
        /// while it is null. After a found team loads, it is at least an empty list, so every
        /// non-ringer without a registration then gets the red "Not Registered" icon.
        /// </summary>
        private List<EventRegistrationDTO>? eventRegistrations;

        /// <summary>
        /// The markup is built by hand, so every Open call needs its matching Close in the same
        /// order. The four Close calls at the end close the container, the row, the column and the
        /// centred wrapper that are opened first.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container");
            builder.AddMarkupContent(2, "<br><br><br><br><br>");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "row medium-margin justify-content-center");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "col-md-10");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "justify-content-center text-center");

            // Uses the default picture when the team has no owner or the owner's picture URL is
            // null or empty, and the owner's own picture otherwise.
            if (TeamInfo?.TeamOwner == null || string.IsNullOrEmpty(TeamInfo?.TeamOwner.ProfilePicURL))
            {
                builder.AddMarkupContent(9, "<img style=\"border-radius: 50%; width: 140px; height: 140px; object-fit: cover;\" src=\"images/DefaultProfile.png\">");
            }
            else
            {
                builder.OpenElement(10, "img");
                builder.AddAttribute(11, "style", "border-radius: 50%; width: 140px; height: 140px; object-fit: cover;");
                builder.AddAttribute(12, "src", TeamInfo?.TeamOwner.ProfilePicURL);
                builder.CloseElement();
            }

            builder.AddMarkupContent(13, "<br><br>");
            builder.OpenElement(14, "h2");
            builder.AddAttribute(15, "style", "font-size: 25px;");
            builder.AddContent(16, TeamInfo?.Name);
            builder.CloseElement();

            if (!string.IsNullOrEmpty(TeamInfo?.Description))
            {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "row mb-5 mt-4");
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "col-6 mx-auto d-block");
                builder.AddContent(21, TeamInfo?.Description);
                builder.CloseElement();
                builder.CloseElement();
            }

            // The captain field, profile button and watch link are drawn only when an owner is
            // present. This keeps the direct TeamOwner accesses below from running on a team
            // without one.
            if (TeamInfo?.TeamOwner != null)
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "row");
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "col-4 offset-4 mt-3");
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class");
                builder.AddMarkupContent(28, "<label class=\"form-label\">Team Captain</label>");
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "input-group");
                builder.OpenElement(31, "input");
                builder.AddAttribute(32, "class", "form-control bg-dark text-light border-0");
                builder.AddAttribute(33, "style", "text-align: center;");
                builder.AddAttribute(34, "type", "text");
                builder.AddAttribute(35, "value", TeamInfo.TeamOwner.PlatformUsername);
                builder.AddAttribute(36, "disabled");
                builder.AddAttribute(37, "readonly");
                builder.CloseElement();
                builder.OpenElement(38, "button");
                // The lambda reads TeamInfo when the button is clicked, not when it is rendered,
                // so it uses whichever team is loaded at that moment.
                builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToProfile(TeamInfo.TeamOwner.Id)));
                builder.AddAttribute(40, "class", "btn btn-secondary");
                builder.AddAttribute(41, "type", "button");
                builder.AddMarkupContent(42, "<i class=\"bi bi-person\"></i>");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(43, "a");
                builder.AddAttribute(44, "class", "mt-3");
                builder.AddAttribute(45, "style", "color: #46b531;");
                // The link is built by appending the captain's platform username to the string
                // that GetStreamingPlatformURL returns for the captain's platform. Member rows
                // build their links the same way.
                builder.AddAttribute(46, "href", Utils.GetStreamingPlatformURL(TeamInfo.TeamOwner.StreamingPlatform) + TeamInfo.TeamOwner.PlatformUsername);
                builder.AddAttribute(47, "target", "_blank");
                builder.AddContent(48, "Watch ");
                builder.AddContent(49, TeamInfo.TeamOwner.PlatformUsername);
                builder.AddContent(50, " Live");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.AddMarkupContent(51, "<br><br>");

            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "accordion");
            builder.AddAttribute(54, "id", "accordionExample");

            // A region gives the helper its own sequence-number space, which is why the helper can
            // start again at 0 without clashing with the numbers used in this method. Both calls
            // share sequence 14 inside their rows, and the regions keep those apart too.
            builder.OpenRegion(55);
            RenderMemberAccordionItem(builder, "collapseOne", "Team Members", true, TeamMembers, false);
            builder.CloseRegion();

            builder.OpenRegion(56);
            RenderMemberAccordionItem(builder, "collapseTwo", "Ringers", false, TeamRingers, true);
            builder.CloseRegion();

            builder.CloseElement();

            builder.AddMarkupContent(57, "<br><br>");

            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "row justify-content-center text-center");
            builder.OpenElement(60, "button");
            builder.AddAttribute(61, "class", "btn btn-primary px-3 mx-3 my-3 rounded-5 col-auto");
            builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToTeamWatchParty));
            builder.AddContent(63, "Team Watch Party");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Draws one collapsible Bootstrap accordion section holding a member table. The collapseId
        /// value links the header button to its body, so each call needs its own id. Because
        /// data-bs-parent points at #accordionExample, opening one section closes the other.
        /// </summary>
        private void RenderMemberAccordionItem(RenderTreeBuilder builder, string collapseId, string title, bool expanded, List<TeamMember> members, bool isRinger)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "accordion-item");
            // The expanded flag sets both the "collapsed" class and the aria-expanded value, so
            // these two always agree with the "show" class on the body below.
            builder.AddMarkupContent(2, $"<h2 class=\"accordion-header\"><button class=\"accordion-button{(expanded ? "" : " collapsed")}\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#{collapseId}\" aria-expanded=\"{(expanded ? "true" : "false")}\" aria-controls=\"{collapseId}\">{title}</button></h2>");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "id", collapseId);
            builder.AddAttribute(5, "class", expanded ? "accordion-collapse collapse show" : "accordion-collapse collapse");
            builder.AddAttribute(6, "data-bs-parent", "#accordionExample");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "accordion-body");
            builder.OpenElement(9, "table");
            builder.AddAttribute(10, "class", "table table-dark table-hover mt-3");
            builder.AddMarkupContent(11, "<thead style=\"color: #fff; font-size: 20px; background-color: #333;\"><tr><th scope=\"col\">Name</th><th scope=\"col\" class=\"text-center\">Watch</th><th scope=\"col\" class=\"text-center\">Action</th></tr></thead>");
            builder.OpenElement(12, "tbody");
            builder.AddAttribute(13, "class", "table-group-divider");

            foreach (TeamMember member in members)
            {
                // A member with no Account is skipped, because RenderMemberRow reads its streaming
                // platform, username and id.
                if (member.Account != null)
                {
                    builder.OpenRegion(14);
                    RenderMemberRow(builder, member, isRinger);
                    builder.CloseRegion();
                }
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Draws one table row with three cells: the status and name, a watch link, and the action
        /// buttons. The status comes from the first registration whose AccountId matches the
        /// member's AccountId.
        /// </summary>
        private void RenderMemberRow(RenderTreeBuilder builder, TeamMember member, bool isRinger)
        {
            // When eventRegistrations is null, or when no registration matches, registration is
            // null. With duplicate registrations for one account, only the first in the list is
            // used.
            EventRegistrationDTO? registration = eventRegistrations?.FirstOrDefault(x => x.AccountId == member.AccountId);

            builder.OpenElement(0, "tr");
            builder.AddAttribute(1, "class", "align-middle");
            builder.AddAttribute(2, "style", "color: #fff; border-block-color: #000; font-size: 18px; background-color: #555;");

            builder.OpenElement(3, "td");
            // A confirmed registration shows a green check. Ringers get a fixed tooltip, while
            // team members get the confirmation date and time in theirs when it is known.
            if (eventRegistrations != null && registration != null && registration.IsConfirmed)
            {
                if (isRinger)
                {
                    builder.AddMarkupContent(4, "<i class=\"bi bi-check-circle-fill\" style=\"color: #46b531;\" title=\"Confirmed Ringer\"></i>");
                }
                else
                {
                    string confirmedAt = string.Empty;
                    if (registration.UserConfirmationDateTime.HasValue)
                    {
                        confirmedAt = registration.UserConfirmationDateTime.Value.ToShortDateString() + " " + registration.UserConfirmationDateTime.Value.ToShortTimeString();
                    }
                    builder.OpenElement(5, "i");
                    builder.AddAttribute(6, "class", "bi bi-check-circle-fill");
                    builder.AddAttribute(7, "style", "color: #46b531;");
                    builder.AddAttribute(8, "title", "Confirmed Team Member " + confirmedAt + " ");
                    builder.CloseElement();
                }
                builder.AddMarkupContent(9, "<span>&nbsp;</span>");
            }
            // The red X appears only for non-ringers with no registration at all, once
            // registrations have loaded. For example, a registered but unconfirmed member, or a
            // ringer with no registration, shows only the platform icon and name.
            if (!isRinger && eventRegistrations != null && registration == null)
            {
                builder.AddMarkupContent(10, "<i class=\"bi bi-x-circle-fill\" style=\"color: #ff0000;\" title=\"Not Registered\"></i>");
                builder.AddMarkupContent(11, "<span>&nbsp;</span>");
            }
            builder.OpenElement(12, "img");
            builder.AddAttribute(13, "src", Utils.GetStreamingPlatformIcon(member.Account.StreamingPlatform));
            builder.AddAttribute(14, "style", "height:15px;");
            builder.CloseElement();
            builder.AddContent(15, " ");
            builder.AddContent(16, member.Account.PlatformUsername);
            builder.CloseElement();

            builder.OpenElement(17, "td");
            builder.AddAttribute(18, "class", "text-center");
            builder.OpenElement(19, "a");
            builder.AddAttribute(20, "style", "color: #46b531;");
            builder.AddAttribute(21, "href", Utils.GetStreamingPlatformURL(member.Account.StreamingPlatform) + member.Account.PlatformUsername);
            builder.AddAttribute(22, "target", "_blank");
            builder.AddContent(23, "Watch Live");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(24, "td");
            builder.AddAttribute(25, "class", "d-flex text-center justify-content-center");
            builder.OpenElement(26, "button");
            builder.AddAttribute(27, "type", "button");
            builder.AddAttribute(28, "class", "btn btn-primary px-3 mx-1 my-1 rounded-5 col-auto");
            // The lambda captures this row's member, so each Profile button goes to its own
            // member's profile page.
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToProfile(member.Account.Id)));
            builder.AddContent(30, "Profile");
            builder.CloseElement();

            // AuthorizeView draws the Authorized fragment only for users in the Admin role. The
            // fragment has its own builder, so its sequence numbers start from 0.
            builder.OpenComponent<AuthorizeView>(31);
            builder.AddComponentParameter(32, "Roles", "Admin");
            builder.AddAttribute(33, "Authorized", (RenderFragment<AuthenticationState>)(context => adminBuilder =>
            {
                // No admin button is drawn for a member without a registration. A registered
                // member gets exactly one button: Unconfirm when the registration is confirmed,
                // and Confirm when it is not.
                if (eventRegistrations != null && registration != null)
                {
                    if (registration.IsConfirmed)
                    {
                        adminBuilder.OpenElement(0, "button");
                        adminBuilder.AddAttribute(1, "type", "button");
                        adminBuilder.AddAttribute(2, "class", "btn btn-red px-3 mx-1 my-1 rounded-5 col-auto");
                        adminBuilder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UnConfirm(registration.Id)));
                        adminBuilder.AddContent(4, "Unconfirm");
                        adminBuilder.CloseElement();
                    }
                    else
                    {
                        adminBuilder.OpenElement(5, "button");
                        adminBuilder.AddAttribute(6, "type", "button");
                        adminBuilder.AddAttribute(7, "class", "btn btn-primary px-3 mx-1 my-1 rounded-5 col-auto");
                        adminBuilder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Confirm(registration.Id)));
                        adminBuilder.AddContent(9, "Confirm");
                        adminBuilder.CloseElement();
                    }
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// The first render runs OnInitializedAsync and then OnParametersSetAsync. The loadedTeamid
        /// check stops the second one from fetching again once the first has succeeded, and loads
        /// again when the teamid query changes.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (loadedTeamid != teamid)
            {
                await GetTeamData();
            }
        }

        /// <summary>
        /// Blazor binds the query parameters before this runs, so teamid already holds the value
        /// from the URL here.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            if (loadedTeamid != teamid)
            {
                await GetTeamData();
            }
        }
        /// <summary>
        /// Loads the team, then its active members, then the event's registrations, in that order,
        /// because the registrations request needs the event id from the team. It does nothing
        /// while teamid is the empty Guid, so loadedTeamid is not set and both lifecycle hooks will
        /// try again. A failure on any request shows an alert and leaves loadedTeamid unchanged.
        /// </summary>
        private async Task GetTeamData()
        {
            if (teamid != Guid.Empty)
            {
                try
                {
                    Team? teamInfo = await Http.GetFromJsonAsync<Team>($"Team/{teamid}");
                    if(teamInfo == null)
                    {
                        // A team that is not found resets to an empty Team so the page renders
                        // with no name or captain. loadedTeamid is still set, so there is no retry
                        // on later parameter sets.
                        TeamInfo = new Team();
                        await JSR.InvokeVoidAsync("alert", @"Team was not found.");
                    }
                    else
                    {
                        TeamInfo = teamInfo;

                        List<TeamMember>? members = await Http.GetFromJsonAsync<List<TeamMember>>($"Team/{teamid}/members/active");
                        // The lists are replaced only when at least one active member comes back.
                        if (members != null && members.Count > 0)
                        {
                            // A member whose type is Captain or Normal goes into the main list,
                            // and a Substitute goes into the ringers list. A member of any other
                            // type appears in neither list.
                            TeamMembers = members.Where(x => x.TeamMemberType == TeamMemberTypeEnum.Captain || x.TeamMemberType == TeamMemberTypeEnum.Normal).ToList();

                            TeamRingers = members.Where(x => x.TeamMemberType == TeamMemberTypeEnum.Substitute).ToList();
                        }

                        if (teamInfo.Event != null)
                        {
                            // Fetches every registration for the team's event. Rows then match
                            // their member against this list by account id.
                            eventRegistrations = await Http.GetFromJsonAsync<List<EventRegistrationDTO>>($"EventRegistration/event/{teamInfo.Event.Id}");
                        }

                        // A team with no event, or a null response, gives an empty list instead of
                        // null. This turns on the "Not Registered" markers for all members.
                        if (eventRegistrations == null)
                        {
                            eventRegistrations = new List<EventRegistrationDTO>();
                        }
                    }
                    // This line is reached for both a found and a not-found team, but not when a
                    // request throws. So an exception leaves the old value, and the next parameter
                    // set tries again.
                    loadedTeamid = teamid;
                }
                catch (Exception e)
                {
                    await JSR.InvokeVoidAsync("alert", @"There was an issue loading the team data. Please try again later.");
                    Console.WriteLine(e.Message);
                }
            }
        }
        /// <summary>
        /// Passes the current teamid as the TeamId query value of the watch page.
        /// </summary>
        private void NavigateToTeamWatchParty()
        {
            NavigationManager.NavigateTo($"/watch?TeamId={teamid}");
        }

        private void NavigateToProfile(Guid userId)
        {
            NavigationManager.NavigateTo($"/profile?UserId={userId}");
        }

        /// <summary>
        /// Posts an empty body to the confirm endpoint for this registration id. The click callback
        /// wraps a void method, so the automatic re-render after the click happens at the first
        /// await, before the reload finishes. The explicit StateHasChanged after GetTeamData is
        /// what shows the updated status.
        /// </summary>
        private async void Confirm(Guid id)
        {
            try
            {
                HttpResponseMessage response = await Http.PostAsync($"/EventRegistration/{id}/confirm", null);
                if (response.IsSuccessStatusCode)
                {
                    // GetTeamData does not check loadedTeamid, so it always fetches the team,
                    // members and registrations again here, which picks up the new confirmed
                    // state.
                    await GetTeamData();
                    StateHasChanged();
                }
                else
                {
                    await JSR.InvokeVoidAsync("alert", @"Unable to complete confirmation.");
                }
            }
            catch (Exception e)
            {
                await JSR.InvokeVoidAsync("alert", @"Unable to complete confirmation.");
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Mirrors Confirm but posts to the unconfirm endpoint, reloads all team data on success,
        /// and shows an alert on a failed status or an exception.
        /// </summary>
        private async void UnConfirm(Guid id)
        {
            try
            {
                HttpResponseMessage response = await Http.PostAsync($"/EventRegistration/{id}/unconfirm", null);
                if (response.IsSuccessStatusCode)
                {
                    await GetTeamData();
                    StateHasChanged();
                }
                else
                {
                    await JSR.InvokeVoidAsync("alert", @"Unable to complete unconfirmation.");
                }
            }
            catch (Exception e)
            {
                await JSR.InvokeVoidAsync("alert", @"Unable to complete unconfirmation.");
                Console.WriteLine(e.Message);
            }
        }
    }
}
