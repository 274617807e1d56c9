/*
 * Shows the competitors registered for one event, chosen by the eventId query value: a table of
 * individual players, or a table of teams with a status marker per team. OnParametersSetAsync
 * starts LoadData without awaiting it, so BuildRenderTree first draws a placeholder table while
 * the event, the team lists and the registrations arrive over HTTP. LoadData fills the shared
 * fields theEvent, teams, eventRegistrations and titleText, then records the loaded id and calls
 * StateHasChanged to redraw. The event type's AllowTeams flag picks which table BuildRenderTree
 * draws. Row buttons call the navigation helpers to open player or team profile pages.
 */
using KickEventsDataTier.DTO;
using KickEventsDataTier;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Kick_Events.Shared;
using Microsoft.JSInterop;
using KickEventsDataTier.Enum;
using KickEventsDataTier.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Kick_Events.Pages.Main_Pages;

[Route("/Registered")]
public class Registered : ComponentBase
{
    /// <summary>
    /// Bound from the "eventId" query string value. A change to it is what makes
    /// OnParametersSetAsync load again.
    /// </summary>
    [Parameter]
    [SupplyParameterFromQuery(Name = "eventId")]
    public Guid eventId { get; set; }

    [Inject] private IJSRuntime jsr { get; set; }
    [Inject] private HttpClient Http { get; set; }
    /// <summary>
    /// Bound from a query value of the same name. When true, LoadData skips the 20-hour narrowing
    /// and lists every team for the event.
    /// </summary>
    [Parameter, SupplyParameterFromQuery] public bool showAll { get; set; }
    [Inject]
    private NavigationManager NavigationManager { get; set; }

    /// <summary>
    /// Stays null until the event request returns. While it or its EventType is null,
    /// BuildRenderTree takes the placeholder branch.
    /// </summary>
    private KickEventsDataTier.Models.Event theEvent;
    /// <summary>
    /// Filled only for events whose type allows teams. It may be the full team list or a subset
    /// narrowed by LoadData.
    /// </summary>
    private List<Team> teams;
    /// <summary>
    /// Used in both modes: as the rows of the individual table, and as the source of confirmation
    /// state for the team markers.
    /// </summary>
    private List<EventRegistrationDTO> eventRegistrations;
    /// <summary>
    /// Joined with " Competitors" in the page heading. LoadData switches it to "Event" only when a
    /// bracket event's team list is narrowed.
    /// </summary>
    private string titleText = "Registered";

    /// <summary>
    /// Null until a load finishes. Comparing it with eventId tells OnParametersSetAsync whether the
    /// data on screen belongs to the current query.
    /// </summary>
    Guid? loadedEventId;

    /// <summary>
    /// The sequence numbers passed to the builder are fixed literals tied to each position in the
    /// code. Loop rows reuse the same numbers on every pass. Blazor diffs renders by these numbers,
    /// so a new element needs its own unused literal, not a computed value. Each OpenElement must
    /// be matched by a CloseElement in the same branch, or the tree will be malformed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Null while the event is loading. In that case the legend's text and tooltip end with an
        // empty value after "Required team size is: ".
        int? requiredTeamSize = theEvent?.EventType?.MinNumberOfPlayersPerTeam;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "container");
        builder.AddMarkupContent(2, "<br><br><br><br>\r\n\r\n\t");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "row heading tiny-margin text-center justify-content-center");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "col-md-auto text-center justify-content-center");
        builder.OpenElement(7, "h1");
        builder.AddAttribute(8, "class", "slide-down");
        builder.AddContent(9, titleText);
        builder.AddContent(10, " Competitors");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(11, "\r\n\r\n\t");
        // Gets theEvent even while it is still null, so the panel is drawn during loading as well.
        builder.OpenComponent<EventPanel>(12);
        builder.AddComponentParameter(13, "Event", theEvent);
        builder.AddComponentParameter(14, "ShowRegisterButton", true);
        builder.CloseComponent();
        builder.AddMarkupContent(15, "\r\n\r\n\t");
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "col-10 offset-1 mt-5");

        // Legend for the team status icons.
        builder.OpenElement(18, "p");
        builder.AddAttribute(19, "class", "text-start mb-3");
        builder.OpenElement(20, "i");
        builder.AddAttribute(21, "class", "bi bi-x-circle-fill");
        builder.AddAttribute(22, "style", "color: #ff0000;");
        builder.AddAttribute(23, "title", "Not enough members for event (Ringers do not count). Required team size is: " + requiredTeamSize);
        builder.CloseElement();
        builder.AddContent(24, " = Not enough Team Members for event (Ringers do not count). Required team size is: ");
        builder.AddContent(25, requiredTeamSize);
        builder.AddMarkupContent(26, ".\r\n\t\t\t<br>\r\n\t\t\t<i class=\"bi bi-x-circle-fill\" style=\"color: yellow;\" title=\"Team meets the size requirements, however not all team members have confirmed their attendance.\"></i> = Team meets the size requirements, however not all team members have confirmed their attendance.\r\n\t\t\t<br>\r\n\t\t\t<i class=\"bi bi-check-circle-fill\" style=\"color: #46b531;\" title=\"Confirmed Team\"></i> = Confirmed and eligible team.\r\n\t\t");
        builder.CloseElement();
        builder.AddMarkupContent(27, "\r\n\r\n\t\t\r\n\t\t");

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "accordion mb-5");
        builder.AddAttribute(30, "id", "accordionExample");

        // Only a loaded event with a loaded type reaches either real table. A missing type falls
        // through to the placeholder, just as a missing event does.
        if (theEvent != null && theEvent.EventType != null && !theEvent.EventType.AllowTeams)
        {
            // Individual competitors
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "accordion-item");
            builder.AddMarkupContent(33, "<h2 class=\"accordion-header\" id=\"headingOne\"><button class=\"accordion-button\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#collapseOne\" aria-expanded=\"true\" aria-controls=\"collapseOne\">\r\n\t\t\t\t\t\t\tRegistered Competitors\r\n\t\t\t\t\t\t</button></h2>\r\n\r\n\t\t\t\t\t");
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "id", "collapseOne");
            builder.AddAttribute(36, "class", "accordion-collapse collapse show");
            builder.AddAttribute(37, "aria-labelledby", "headingOne");
            builder.AddAttribute(38, "data-bs-parent", "#accordionExample");
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "accordion-body");
            builder.OpenElement(41, "table");
            builder.AddAttribute(42, "class", "table table-dark table-hover");
            builder.AddMarkupContent(43, "<thead style=\"color: #fff; font-size: 16px; background-color: #333;\"><tr><th scope=\"col\">Logo</th>\r\n\t\t\t\t\t\t\t\t\t\t<th scope=\"col\">Name</th>\r\n\t\t\t\t\t\t\t\t\t\t<th scope=\"col\">Gamertag</th>\r\n\t\t\t\t\t\t\t\t\t\t<th scope=\"col\">Profile</th></tr></thead>\r\n\r\n\t\t\t\t\t\t\t\t\r\n\t\t\t\t\t\t\t\t");
            builder.OpenElement(44, "tbody");
            builder.AddAttribute(45, "class", "table-group-divider");

            // A null or empty registration list leaves the tbody with no rows, but the header is
            // still drawn.
            if (eventRegistrations != null && eventRegistrations.Count > 0)
            {
                foreach (var registration in eventRegistrations)
                {
                    builder.OpenElement(46, "tr");
                    builder.AddAttribute(47, "style", "color: #fff; border-block-color: #000; font-size: 14px; background-color: #555;");

                    builder.OpenElement(48, "td");
                    // The cell is emitted even when there is no picture, so the columns stay
                    // aligned.
                    if (!string.IsNullOrEmpty(registration.ProfilePicURL))
                    {
                        builder.OpenElement(49, "img");
                        builder.AddAttribute(50, "src", registration.ProfilePicURL);
                        builder.AddAttribute(51, "style", "height:20px");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(52, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t");

                    builder.OpenElement(53, "td");
                    // The check mark appears only for confirmed registrations. Unconfirmed rows
                    // show just the platform icon and name.
                    if (registration.IsConfirmed)
                    {
                        builder.AddMarkupContent(54, "<i class=\"bi bi-check-circle-fill\" style=\"color: #46b531;\" title=\"Confirmed\"></i>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t");
                        builder.AddMarkupContent(55, "<span>&nbsp;</span>");
                    }
                    builder.OpenElement(56, "img");
                    builder.AddAttribute(57, "src", Utils.GetStreamingPlatformIcon(registration.StreamingPlatform));
                    builder.AddAttribute(58, "style", "height:12px;");
                    builder.CloseElement();
                    builder.AddContent(59, "  ");
                    builder.AddContent(60, registration.PlatformUsername);
                    builder.CloseElement();
                    builder.AddMarkupContent(61, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t");

                    builder.OpenElement(62, "td");
                    builder.AddContent(63, registration.GamerTag);
                    builder.CloseElement();
                    builder.AddMarkupContent(64, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t");

                    builder.OpenElement(65, "td");
                    builder.AddAttribute(66, "class", "d-flex text-center justify-content-center");
                    builder.OpenElement(67, "button");
                    builder.AddAttribute(68, "class", "btn btn-primary px-4 mx-1 my-1 rounded-5 col-auto");
                    // Each foreach pass has its own registration variable, so each button's lambda
                    // navigates with the AccountId of its own row.
                    builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadProfile(registration.AccountId)));
                    builder.AddContent(70, "Profile");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (theEvent != null && theEvent.EventType != null && theEvent.EventType.AllowTeams)
        {
            // Teams
            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "accordion-item");
            builder.AddMarkupContent(73, "<h2 class=\"accordion-header\" id=\"headingOne\"><button class=\"accordion-button\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#collapseOne\" aria-expanded=\"true\" aria-controls=\"collapseOne\">\r\n\t\t\t\t\t\t\tTeams Registered\r\n\t\t\t\t\t\t</button></h2>\r\n\t\t\t\t\t");
            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "id", "collapseOne");
            builder.AddAttribute(76, "class", "accordion-collapse collapse show");
            builder.AddAttribute(77, "aria-labelledby", "headingOne");
            builder.AddAttribute(78, "data-bs-parent", "#accordionExample");
            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "accordion-body");
            builder.OpenElement(81, "table");
            builder.AddAttribute(82, "class", "table table-dark table-hover");
            builder.AddMarkupContent(83, "<thead style=\"color: #fff; font-size: 16px; background-color: #333;\"><tr><th scope=\"col\">Team Name</th>\r\n\t\t\t\t\t\t\t\t\t\t<th scope=\"col\">Captain</th>\r\n\t\t\t\t\t\t\t\t\t\t<th scope=\"col\" class=\"text-center\">Members</th>\r\n\t\t\t\t\t\t\t\t\t\t<th scope=\"col\" class=\"text-center\">Team Profile</th></tr></thead>\r\n\r\n\t\t\t\t\t\t\t\t\r\n\t\t\t\t\t\t\t\t");
            builder.OpenElement(84, "tbody");
            builder.AddAttribute(85, "class", "table-group-divider");

            if (teams != null && teams.Count > 0)
            {
                foreach (var team in teams)
                {
                    builder.OpenElement(86, "tr");
                    builder.AddAttribute(87, "class", "align-middle");
                    builder.AddAttribute(88, "style", "color: #fff; border-block-color: #000; font-size: 14px; background-color: #555;");

                    builder.OpenElement(89, "td");

                    // Members that count towards the team size (ringers excluded).
                    IEnumerable<TeamMember> countingMembers = team.Members?.Where(x => x.AcceptedInvite && (x.TeamMemberType == TeamMemberTypeEnum.Normal || x.TeamMemberType == TeamMemberTypeEnum.Captain));
                    // countingMembers is a lazy query over Members, so these three lines each
                    // enumerate it again. All three are null when Members is null.
                    int? memberCount = countingMembers?.Count();
                    // All returns true for an empty sequence. A team with no accepted normal or
                    // captain members has allConfirmed true and confirmedCount 0. With
                    // requiredSize 5, it gets the second red marker.
                    bool? allConfirmed = countingMembers?.All(x => eventRegistrations.Any(y => y.AccountId == x.AccountId && y.IsConfirmed));
                    int? confirmedCount = countingMembers?.Count(x => eventRegistrations.Any(y => y.AccountId == x.AccountId && y.IsConfirmed));
                    int requiredSize = theEvent.EventType.MinNumberOfPlayersPerTeam;

                    // The markers are checked in order, and the first match wins. Worked example
                    // with requiredSize 5. If 5 or more counting members are all confirmed, the team
                    // gets green. If 3 are all confirmed, the next branch gives red. If 5 or more
                    // members are not all confirmed, the team gets yellow. If 3 members have 2
                    // confirmed, the last branch gives red. When Members is null, all three nullable
                    // values are null and the lifted comparisons are false, so no marker is drawn.
                    if (allConfirmed == true && confirmedCount >= requiredSize)
                    {
                        builder.AddMarkupContent(90, "<i class=\"bi bi-check-circle-fill\" style=\"color: #46b531;\" title=\"Confirmed Team\"></i>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t");
                        builder.AddMarkupContent(91, "<span>&nbsp;</span>");
                    }
                    else if (allConfirmed == true && confirmedCount < requiredSize)
                    {
                        builder.OpenElement(92, "i");
                        builder.AddAttribute(93, "class", "bi bi-x-circle-fill");
                        builder.AddAttribute(94, "style", "color:red");
                        builder.AddAttribute(95, "title", "All existing team members have confirmed but the team does not have enough members (ringers do not count). Required team size is: " + requiredSize);
                        builder.CloseElement();
                        builder.AddMarkupContent(96, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t");
                        builder.AddMarkupContent(97, "<span>&nbsp;</span>");
                    }
                    else if (allConfirmed == false && confirmedCount < memberCount && memberCount >= requiredSize)
                    {
                        builder.AddMarkupContent(98, "<i class=\"bi bi-x-circle-fill\" style=\"color: yellow;\" title=\"Team meets the size requirements, however not all team members have confirmed their attendance.\"></i>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t");
                        builder.AddMarkupContent(99, "<span>&nbsp;</span>");
                    }
                    else if (memberCount < requiredSize)
                    {
                        builder.OpenElement(100, "i");
                        builder.AddAttribute(101, "class", "bi bi-x-circle-fill");
                        builder.AddAttribute(102, "style", "color: #ff0000;");
                        builder.AddAttribute(103, "title", "Not enough members for event (ringers do not count). Required team size is: " + requiredSize);
                        builder.CloseElement();
                        builder.AddMarkupContent(104, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t");
                        builder.AddMarkupContent(105, "<span>&nbsp;</span>");
                    }

                    builder.AddContent(106, team.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(107, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t");

                    builder.OpenElement(108, "td");
                    // The captain cell is left empty when there is no owner or the owner's Id is
                    // the Guid default.
                    if (team != null && team.TeamOwner != null && team.TeamOwner.Id != Guid.Empty)
                    {
                        builder.OpenElement(109, "a");
                        builder.AddAttribute(110, "style", "color: #FFF;");
                        builder.AddAttribute(111, "href", "/Profile?userid=" + team.TeamOwner.Id);
                        builder.AddAttribute(112, "class", "d-flex align-items-center");
                        builder.OpenElement(113, "img");
                        builder.AddAttribute(114, "src", Utils.GetStreamingPlatformIcon(team.TeamOwner.StreamingPlatform));
                        builder.AddAttribute(115, "style", "height:15px;");
                        builder.CloseElement();
                        builder.AddContent(116, " ");
                        builder.AddContent(117, team.TeamOwner.PlatformUsername);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(118, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t");

                    builder.OpenElement(119, "td");
                    builder.AddAttribute(120, "class", "text-center");
                    // This counts every accepted member, ringers included, so it can differ from
                    // the marker's count. For example, 4 normal members and 1 accepted ringer show
                    // 5 here, while the marker logic counts 4.
                    builder.AddContent(121, team?.Members?.Count(x => x.AcceptedInvite));
                    builder.CloseElement();
                    builder.AddMarkupContent(122, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t");

                    builder.OpenElement(123, "td");
                    builder.AddAttribute(124, "class", "d-flex text-center justify-content-center");
                    if (team != null)
                    {
                        builder.OpenElement(125, "button");
                        builder.AddAttribute(126, "class", "btn btn-primary px-4 mx-1 my-1 rounded-5 col-auto");
                        // Captures this pass's team, so each row's button opens its own team's
                        // profile.
                        builder.AddAttribute(127, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToTeamProfile(team.Id)));
                        builder.AddContent(128, "Profile");
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // Loading placeholder
            builder.OpenElement(129, "div");
            builder.AddAttribute(130, "class", "accordion-item");
            builder.AddMarkupContent(131, "<h2 class=\"accordion-header\" id=\"headingOne\"><button class=\"accordion-button\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#collapseOne\" aria-expanded=\"true\" aria-controls=\"collapseOne\"><span class=\"text-white card-title placeholder col-5\"></span></button></h2>\r\n\t\t\t\t\t");
            builder.OpenElement(132, "div");
            builder.AddAttribute(133, "id", "collapseOne");
            builder.AddAttribute(134, "class", "accordion-collapse collapse show");
            builder.AddAttribute(135, "aria-labelledby", "headingOne");
            builder.AddAttribute(136, "data-bs-parent", "#accordionExample");
            builder.OpenElement(137, "div");
            builder.AddAttribute(138, "class", "accordion-body");
            builder.OpenElement(139, "table");
            builder.AddAttribute(140, "class", "table table-dark table-hover");
            builder.AddMarkupContent(141, "<thead style=\"color: #fff; font-size: 16px; background-color: #333;\"><tr><th scope=\"col placeholder-glow\"><span class=\"text-white card-title placeholder col-12\"></span></th>\r\n\r\n\t\t\t\t\t\t\t\t\t\t<th scope=\"col placeholder-glow\"><span class=\"text-white card-title placeholder col-12\"></span></th>\r\n\r\n\t\t\t\t\t\t\t\t\t\t<th scope=\"col placeholder-glow\" class=\"text-center\"><span class=\"text-white card-title placeholder col-12\"></span></th>\r\n\r\n\t\t\t\t\t\t\t\t\t\t<th scope=\"col placeholder-glow\" class=\"text-center\"><span class=\"text-white card-title placeholder col-12\"></span></th></tr></thead>\r\n\r\n\t\t\t\t\t\t\t\t\r\n\t\t\t\t\t\t\t\t");
            builder.OpenElement(142, "tbody");
            builder.AddAttribute(143, "class", "table-group-divider");
            // Ten fixed placeholder rows stand in for data while loading. They all reuse sequence
            // number 144, as loop output does.
            for (int row = 0; row < 10; row++)
            {
                builder.AddMarkupContent(144, "<tr class=\"align-middle\" style=\"color: #fff; border-block-color: #000; font-size: 14px; background-color: #555;\"><td class=\"placeholder-glow\"><span class=\"text-white card-title placeholder col-12\"></span></td>\r\n\r\n\t\t\t\t\t\t\t\t\t\t\t<td class=\"placeholder-glow\"><span class=\"text-white card-title placeholder col-12\"></span></td>\r\n\r\n\t\t\t\t\t\t\t\t\t\t\t<td class=\"placeholder-glow\"><span class=\"text-white card-title placeholder col-12\"></span></td>\r\n\r\n\t\t\t\t\t\t\t\t\t\t\t<td class=\"placeholder-glow\"><span class=\"text-white card-title placeholder col-12\"></span></td></tr>");
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        // Closes the page with spacing below the table, after the three CloseElement calls end the
        // accordion, column and container divs.
        builder.AddMarkupContent(145, "\r\n\r\n\r\n\r\n<br>\r\n<br>\r\n<br>\r\n<br>\r\n<br>");
    }

    /// <summary>
    /// LoadData is started without awaiting it, so this method returns at once and the placeholder
    /// table renders first. loadedEventId is set only after every fetch has finished. Until then,
    /// and whenever the eventId query changes, each parameter set starts the load again.
    /// </summary>
    protected override Task OnParametersSetAsync()
    {
        // Guid? against Guid is a lifted comparison. A null loadedEventId never equals eventId, so
        // the first parameter set always loads.
        if (loadedEventId != eventId)
            LoadData();

        return base.OnParametersSetAsync();
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
    }

    /// <summary>
    /// This method is async void, so the framework never awaits it. Only the StateHasChanged at the
    /// end makes the loaded data appear. OnParametersSetAsync does not observe an exception thrown
    /// here, so a failed request is caught and shown as an alert.
    /// </summary>
    private async void LoadData()
    {
        try
        {
            // Each load starts from the page's own heading; only a narrowed bracket list changes it.
            titleText = "Registered";
            // GetFromJsonAsync throws on a non-success status, which lands in the catch. A null
            // result here comes from a successful response whose body deserializes to null.
            theEvent = await Http.GetFromJsonAsync<Event>($"event/{eventId}");
            if (theEvent == null)
            {
                // This returns before loadedEventId is set, so the page keeps showing the loading
                // placeholder. A later parameter set will try the load again.
                await jsr.InvokeVoidAsync("alert", new object[1] { "Event not found." });
                return;
            }
            // Events whose type does not allow teams skip all team requests. Their page is built
            // from eventRegistrations alone.
            if (theEvent != null && theEvent.EventType != null)
            {
                if (theEvent.EventType.AllowTeams)
                {
                    if (theEvent.EventType.EventStyle == EventStyleEnum.Brackets)
                    {
                        List<TeamAssignment> teamAssignments = new List<TeamAssignment>();
                        //if show all isn't active, only show teams when it's 20 hours before the event.
                        if (!showAll)
                        {
                            // True when the start is less than 20 hours from now by the local
                            // clock, including events already started. For example, a start 10
                            // hours away narrows the list, while one 30 hours away shows all
                            // teams.
                            if (theEvent.StartDateTime < DateTime.Now.AddHours(20))
                            {
                                // The two requests run one after the other. Both must succeed
                                // before the list is narrowed.
                                teamAssignments = await Http.GetFromJsonAsync<List<TeamAssignment>>($"TeamAssignment/event/{eventId}");
                                teams = await Http.GetFromJsonAsync<List<Team>>($"Team/event/{eventId}");

                                // Keeps only teams that have an assignment pointing at them. If
                                // either request returns null, the list is left as fetched.
                                if (teams != null && teamAssignments != null)
                                    teams = teams.Where(x => teamAssignments.Any(y => y.Team.Id == x.Id)).ToList();

                                titleText = "Event";
                            }
                            else
                            {
                                // Too early to narrow, so every registered team is listed and the
                                // heading keeps its default text.
                                teams = await Http.GetFromJsonAsync<List<Team>>($"Team/event/{eventId}");
                            }

                        }
                        else
                        {
                            teams = await Http.GetFromJsonAsync<List<Team>>($"Team/event/{eventId}");
                        }
                    }
                    else
                    {
                        if (!showAll)
                        {
                            //if show all isn't active, only show teams when it's 20 hours before the event.
                            if (theEvent.StartDateTime < DateTime.Now.AddHours(20))
                            {


                                // The qualified list is fetched alongside the full list. The full
                                // list supplies the Team objects that are displayed, and the
                                // qualified list decides which of them stay.
                                List<Team> qualifiedTeams = await Http.GetFromJsonAsync<List<Team>>($"Team/event/{eventId}/qualified");
                                teams = await Http.GetFromJsonAsync<List<Team>>($"Team/event/{eventId}");

                                if (qualifiedTeams != null)
                                {
                                    // Keeps the earliest-created qualified teams, up to the event
                                    // type's team limit. For example, with NumberOfTeams 8 and 12
                                    // qualified teams, the 8 with the oldest CreatedDateTime
                                    // remain. A limit of zero or less leaves none.
                                    qualifiedTeams = qualifiedTeams.OrderBy(x => x.CreatedDateTime).Take(theEvent.EventType.NumberOfTeams).ToList();
                                }

                                // Matches by Id, so the order of the full list is kept, not the
                                // creation order used above. If either list is null, the full list
                                // is left as fetched.
                                if (teams != null && qualifiedTeams != null)
                                    teams = teams.Where(x => qualifiedTeams.Any(y => y.Id == x.Id)).ToList();
                            }
                            else
                            {
                                teams = await Http.GetFromJsonAsync<List<Team>>($"Team/event/{eventId}");
                            }

                        }
                        else
                        {
                            teams = await Http.GetFromJsonAsync<List<Team>>($"Team/event/{eventId}");
                        }
                    }
                }

            }


            // Registrations are fetched for both solo and team events. The team markers use them to
            // decide confirmation, so they must be present before loadedEventId is set.
            eventRegistrations = await Http.GetFromJsonAsync<List<EventRegistrationDTO>>($"EventRegistration/event/{eventId}");
            // Set only after every request succeeded. An exception leaves it unchanged, so the
            // next parameter set tries again.
            loadedEventId = eventId;
            // Needed because nothing awaits this method. Without it the fetched data would not be
            // drawn until some other render.
            StateHasChanged();
        }
        catch (Exception ex)
        {
            // Appends the exception text to the alert. The fields already assigned before the
            // failure keep their new values.
            await jsr.InvokeVoidAsync("alert", new object[1] { "Unable to load the event's competitors. " + ex.Message });
        }
    }

    /// <summary>
    /// Not referenced by this page's render tree. The path has no leading slash, so
    /// NavigationManager resolves it against the app's base URI.
    /// </summary>
    public void Register(Guid eventId)
    {
        NavigationManager.NavigateTo($"Register?eventid={eventId}");
    }

    private void LoadProfile(Guid id)
    {
        // Called from the Profile button in the individual table with the registration's
        // AccountId.
        NavigationManager.NavigateTo($"/Profile?userid={id}");
    }

    private void NavigateToTeamProfile(Guid id)
    {
        // Called from the team table's Profile button with the team's Id.
        NavigationManager.NavigateTo($"/TeamProfile?teamid={id}");
    }
}
