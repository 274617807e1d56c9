/*
 * Renders a watch-party page that embeds a main Kick player and one player per competitor account,
 * filling the competitor list from query parameters when the component initializes.
 * OnInitializedAsync takes one of three loading paths: a team event (the current round's team
 * assignments, then each team's active members), a single event (approved registrations), or a
 * team id alone (that team's members). Each path keeps only Kick accounts and stores them in the
 * competitors field, which BuildRenderTree reads to emit one column per account. Any exception
 * during loading is shown in a browser alert rather than rethrown.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using KickEventsDataTier.Models;

using Microsoft.JSInterop;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components.Web;

namespace Kick_Events.Pages.Main_Pages
{

    [Route("/Watch")]
    public class Watch : ComponentBase
    {

        /// <summary>
        /// Guid.Empty means no event was given; when set, it takes precedence over TeamId in
        /// OnInitializedAsync.
        /// </summary>
        [SupplyParameterFromQuery, Parameter]
        public Guid EventId { get; set; } = Guid.Empty;

        /// <summary>
        /// Read only when EventId is empty, to pick the team whose members are shown.
        /// </summary>
        [SupplyParameterFromQuery, Parameter]
        public Guid TeamId { get; set; } = Guid.Empty;


        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            //Page title
            builder.OpenComponent<PageTitle>(0);
            // The PageTitle child content becomes the browser tab title.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "CALVIFEN | Watch")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n\r\n\r\n");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "container-fluid");
            builder.AddMarkupContent(6, "<br><br><br><br>\r\n\t");
            builder.AddMarkupContent(7,
                "<div class=\"row heading tiny-margin text-center justify-content-center\">" +
                "<div class=\"col-md-auto\"><h1 class>Event Watch Party</h1></div>" +
                "</div>\r\n\r\n\r\n\t");

            //Main stream
            builder.AddMarkupContent(8,
                "<div class=\"row px-5 mx-5\">" +
                "<div class=\"col-lg-12 d-flex justify-content-center ratio ratio-16x9\">" +
                "<iframe class=\"watch-competitor rounded\" src=\"" + Configuration["KickPlayerURL"] + "belrovo\" frameborder=\"0\" scrolling=\"no\" allowfullscreen=\"true\"></iframe>" +
                "</div></div>\r\n\r\n\t");

            //Competitor streams
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "row mt-5");
            // Blazor renders while OnInitializedAsync is still awaiting, when competitors is null,
            // so the empty-list fallback lets the first render produce an empty row instead of
            // throwing.
            foreach (var competitor in competitors ?? new List<Account>())
            {
                // The sequence numbers stay the same on every iteration, as the render tree diff
                // expects one fixed number per source position.
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "col-md-4");
                builder.AddAttribute(13, "style", "min-width: 350px;");

                builder.OpenElement(14, "h2");
                builder.AddAttribute(15, "class", " mt-5 ms-2");
                builder.AddAttribute(16, "style", "font-size: 30px;");
                builder.AddContent(17, competitor.PlatformUsername);
                builder.CloseElement();
                builder.AddMarkupContent(18, "\r\n\r\n\t\t\t\t");

                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "ratio ratio-16x9");
                builder.OpenElement(21, "iframe");
                builder.AddAttribute(22, "class", "watch-competitor rounded");
                // The configured prefix is joined to the username with no separator, so
                // KickPlayerURL must already end with whatever the player path needs before the
                // channel name.
                builder.AddAttribute(23, "src", Configuration["KickPlayerURL"] + competitor.PlatformUsername);
                builder.AddAttribute(24, "frameborder", "0");
                builder.AddAttribute(25, "scrolling", "no");
                builder.AddAttribute(26, "allowfullscreen", "true");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {

            try
			{
				//Event info required
				if(EventId == Guid.Empty && TeamId == Guid.Empty)
                    NavigationManager.NavigateTo($"/", false, false);

                //Event info
                if (EventId != Guid.Empty)
				{

                    // A null event or a missing EventType sends the flow to the single-event
                    // branch below.
                    var evnt = await Http.GetFromJsonAsync<KickEventsDataTier.Models.Event>($"Event/{EventId}");
					if(evnt != null && evnt.EventType != null && evnt.EventType.AllowTeams)
					{
                        //Team Event!
                        var config = await Http.GetFromJsonAsync<LiveEventConfig>($"LiveEventConfig/Event/{EventId}");
                        if (config != null)
					    {
							// Only the current round's assignments are shown.
							var round = config.CurrentRound;
						    var assignments = await Http.GetFromJsonAsync<List<TeamAssignment>>($"TeamAssignment/Event/{EventId}/Round/{round}");
						    if(assignments != null)
						    {
                                foreach(var assignment in assignments)
								{
									// Each team is requested in turn, so competitors are grouped
									// by team order and sorted by username only within each team.
									var members = await Http.GetFromJsonAsync<List<TeamMember>>($"team/{assignment.Team.Id}/members/active");
                                    if (members != null)
									{
									    // Null accounts are filtered out first, so the `?? new()`
									    // fallback is never used.
									    var accounts = members.Where(x => x.Account != null && x.Account.StreamingPlatform == KickEventsDataTier.Enum.StreamingPlatformEnum.Kick && (x.AcceptedInvite))
                                            .OrderBy(x => x.Account.PlatformUsername)
                                            .Select(x => x.Account ?? new()).ToList();
                                        if (accounts != null && accounts.Count > 0)
									    {
                                            // The list is created only when an account is found,
                                            // so if no team yields a Kick account it stays null
                                            // and the render uses its empty fallback.
                                            if (competitors == null)
                                                competitors = new List<Account>();

                                            competitors.AddRange(accounts);
                                        }
									}
								}
								return;
						    }
                        }
					}
                    else
					{
                        //single Event!

                        var evntRegistration = new List<EventRegistration>();
                        // A null response is replaced with an empty list, so competitors ends up
                        // empty rather than null.
                        var evntRegistrations = await Http.GetFromJsonAsync<List<EventRegistration>>($"EventRegistration/EventWithAccount/{EventId}");
                        if (evntRegistrations != null)
                        {
                            evntRegistration = evntRegistrations;
                        }

                        // Only approved registrations with Kick accounts are kept, ordered by
                        // username.
                        competitors = evntRegistration.Where(x => x.Account != null && x.Account.StreamingPlatform == KickEventsDataTier.Enum.StreamingPlatformEnum.Kick && x.IsApproved)
                            .OrderBy(x => x.Account?.PlatformUsername)
                            .Select(x => x.Account)
                            .Where(account => account != null).ToList();
						return;
					}


				}
                else
				{
                    var teamMembers = new List<TeamMember>();
                    // This path asks for all members, unlike the team-event path, which asks for
                    // active members; an accepted invite is still required below.
                    var teamMembersList = await Http.GetFromJsonAsync<List<TeamMember>>($"team/{TeamId}/members/all");
                    if(teamMembersList != null)
                    {
                        teamMembers = teamMembersList;
                    }
                    competitors = teamMembers.Where(x => x.Account != null && x.Account.StreamingPlatform == KickEventsDataTier.Enum.StreamingPlatformEnum.Kick && x.AcceptedInvite)
                        .OrderBy(x => x.Account?.PlatformUsername)
                            .Select(x => x.Account)
                            .Where(account => account != null).ToList();
                }

			}
			catch (Exception ex)
			{
                // Accounts added before a failure stay in competitors, so the page can still show
                // a partial list after the alert.
                await jsr.InvokeVoidAsync("alert", $"There was a problem loading data'.  Error: {ex.Message}");

			}


        }


        [Inject]
        IJSRuntime jsr { get; set; }

        [Inject]
        private HttpClient Http { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        /// <summary>
        /// Supplies KickPlayerURL, the prefix for every player iframe source.
        /// </summary>
        [Inject]
        private IConfiguration Configuration { get; set; }



        /// <summary>
        /// Null until a loading path assigns it.
        /// </summary>
        private List<KickEventsDataTier.Models.Account>? competitors = null;
    }
}
