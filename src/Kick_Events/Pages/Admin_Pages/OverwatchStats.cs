/*
 * Shows an admin table of Overwatch competitive divisions for the players registered to an event
 * of the game whose name contains "overwatch". On initialization it finds that game, takes the
 * first event from that game's event list and fetches the event's registrations. It then queries
 * the stats endpoint once per gamer tag and appends one result per registration to a list.
 * BuildRenderTree draws one row per entry. Until the list holds an entry, the page shows a loading
 * heading, and the list is filled only during initialization.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using KickEventsDataTier.DTO;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using static KickEventsDataTier.Models.OverwatchStats;

namespace Kick_Events.Pages.Admin_Pages
{
    [Route("/Admin/OverwatchStats")]
    public class OverwatchStats : ComponentBase
    {
        [Inject]
        private HttpClient Http { get; set; } = default!;

        [Inject]
        private IJSRuntime jsr { get; set; } = default!;

        /// <summary>
        /// Filled only by OnInitializedAsync, in registration order. A non-empty count is what
        /// switches the view from the loading heading to the table.
        /// </summary>
        List<OverwatchStatsResult> overwatchStats = new List<OverwatchStatsResult>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<br>\r\n<br>\r\n<br>\r\n<br>\r\n<br>\r\n");
            builder.AddMarkupContent(1, "<h3>Overwatch Stats</h3>");
            if (overwatchStats.Count > 0)
            {
                builder.OpenElement(2, "table");
                builder.AddMarkupContent(3, "<thead><tr><th>Player</th>\r\n                <th>Tank Division</th>\r\n                <th>Damage Division</th>\r\n                <th>Support Division</th></tr></thead>");
                // Every row reuses sequence numbers 4 to 15, which the renderer allows inside a
                // loop. Rows are therefore matched by position rather than by player.
                foreach (var stat in overwatchStats)
                {
                    builder.OpenElement(4, "tr");
                    builder.OpenElement(5, "td");
                    // The null-conditional chains leave a cell empty, instead of throwing, when
                    // the response lacks the summary, platform or role.
                    builder.AddContent(6, stat.summary?.username);
                    builder.CloseElement();
                    builder.AddMarkupContent(7, "\r\n                ");
                    builder.OpenElement(8, "td");
                    builder.AddContent(9, stat.summary?.competitive?.pc?.tank?.division);
                    builder.CloseElement();
                    builder.AddMarkupContent(10, "\r\n                ");
                    builder.OpenElement(11, "td");
                    builder.AddContent(12, stat.summary?.competitive?.pc?.damage?.division);
                    builder.CloseElement();
                    builder.AddMarkupContent(13, "\r\n                ");
                    builder.OpenElement(14, "td");
                    builder.AddContent(15, stat.summary?.competitive?.pc?.support?.division);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(16, "<h1>LOADING...</h1>");
            }
        }

        protected override async Task OnInitializedAsync()
        {

            // Runs once on init; a failed GET of the games, events or registrations throws here and
            // leaves the list empty.
            var games = await Http.GetFromJsonAsync<List<Game>>("game");

            if (games != null)
            {
                // Case-insensitive substring match. When several games match, List.Find returns
                // the first one in response order.
                Game? overwatch = games.Find(g => g.Name.ToLower().Contains("overwatch"));
                if (overwatch != default)
                {
                    string overwatchId = overwatch.Id.ToString();

                    var activeEvents = await Http.GetFromJsonAsync<List<Event>>($"event/completed/1/game/" + overwatchId);

                    if (activeEvents != null && activeEvents.Count > 0)
                    {
                        // In reality you should collect all live events but for simplicity we will assume just one active event
                        List<EventRegistrationDTO> eventRegistrations = await Http.GetFromJsonAsync<List<EventRegistrationDTO>>($"eventregistration/event/" + activeEvents.First().Id);

                        if (eventRegistrations != null)
                        {
                            foreach (EventRegistrationDTO reg in eventRegistrations)
                            {
                                // Registrations without a gamer tag skip the stats call. Their
                                // label reads like "name ()" because the tag part is empty.
                                if (string.IsNullOrEmpty(reg.GamerTag))
                                {
                                    var unknownResult = new OverwatchStatsResult();

                                    unknownResult.summary = new Summary();
                                    unknownResult.summary.username = $"{reg.PlatformUsername} ({reg.GamerTag})";

                                    overwatchStats.Add(unknownResult);
                                }
                                else
                                {
                                    // The "#" in the tag would start a URL fragment, so it is
                                    // swapped for "-". For example, "Player#1234" is requested as
                                    // GameStats/Overwatch/Player-1234.
                                    var response = await Http.GetAsync($"GameStats/Overwatch/" + reg.GamerTag.Replace("#", "-"));
                                    // A refused lookup, such as not found, leaves the player with an empty row.
                                    var result = response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<OverwatchStatsResult>() : null;

                                    // A null result and a missing summary are both replaced with
                                    // empty objects, so every registration still gets a row that
                                    // carries its name.
                                    if (result == null)
                                    {
                                        result = new OverwatchStatsResult();
                                    }

                                    if (result.summary == null)
                                    {
                                        result.summary = new Summary();
                                    }

                                    // The label is overwritten with the platform name plus the
                                    // tag, so any username returned by the stats service is not
                                    // shown.
                                    result.summary.username = $"{reg.PlatformUsername} ({reg.GamerTag})";

                                    overwatchStats.Add(result);


                                }
                            }
                        }
                        // Requests a render after all lookups finish. The framework also renders
                        // once the returned task completes.
                        StateHasChanged();
                    }
                }
            }


        }
    }
}
