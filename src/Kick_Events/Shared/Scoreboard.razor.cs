/*
 * Shows a scoreboard that keeps itself up to date: it downloads a JSON list of players, sorts them
 * by score, puts the top three on a podium and lists everyone else in a table. OnInitialized
 * starts a 30-second timer and fetches once at once. Each timer tick calls GetData again, which
 * replaces the four placement fields and asks for a render through InvokeAsync. BuildRenderTree
 * only reads those fields, except for placement, which it advances as it writes the table rows.
 */
using Kick_Events.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Data;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Kick_Events.Shared
{
    public class Scoreboard : ComponentBase, IDisposable
    {
        private const string PortraitStyle = "border-radius: 50%; width: 140px; height: 140px; object-fit: cover;";

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        /// <summary>
        /// Raises Elapsed on a thread-pool thread, not the renderer's thread. It keeps firing every
        /// interval until Dispose.
        /// </summary>
        private System.Timers.Timer refreshTimer = new System.Timers.Timer();

        /// <summary>
        /// These start as empty items, so before the first fetch completes, the podium shows
        /// glowing placeholders.
        /// </summary>
        ScoreBoardItem firstPlaceItem = new ScoreBoardItem();
        ScoreBoardItem secondPlaceItem = new ScoreBoardItem();
        ScoreBoardItem thirdPlaceItem = new ScoreBoardItem();
        List<ScoreBoardItem> restOfPlacement = new List<ScoreBoardItem>();

        /// <summary>
        /// The number shown in the Place column of the next table row. It starts at 4 because
        /// places 1 to 3 are on the podium.
        /// </summary>
        int placement = 4;

        /// <summary>
        /// Renders the heading, the podium for the top three players and a table for everyone else.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<br><br><br><br>");
            builder.AddMarkupContent(1,
                "<div class=\"container-fluid\"><div class=\"row medium-margin justify-content-center\">" +
                "<div id=\"games\" class=\"col-md-12\"><a href=\"games\"></a>" +
                "<div class=\"row heading tiny-margin\">" +
                "<div class=\"col-md-auto\"><h1 class=\" slide-down\">TAKEDOWN <span class=\"colored-takedown\">TOURNAMENT</span></h1></div>" +
                "<div class=\"col\"><hr class=\" extend hr-takedown\"></div></div></div></div></div>");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row mt-3");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "d-flex justify-content-center");
            builder.AddMarkupContent(6,
                "<p class>1st</p><img style=\"" + PortraitStyle + "\" src=\"images/1st.jpg\" alt=\"Image 1\">");
            builder.OpenElement(7, "div");
            // The two branches use separate sequence ranges: 8 to 13 for the placeholder and 14 to
            // 29 for the player. Blazor's diff therefore treats them as different content when a
            // name arrives. The next free number after them is 31.
            if (string.IsNullOrEmpty(firstPlaceItem.PlayerName))
            {
                builder.AddAttribute(8, "class", "col-6-md-3 placeholder-glow");
                AddPlaceholderDetails(builder, 9, firstPlaceItem);
            }
            else
            {
                builder.AddAttribute(14, "class", "col-6-md-3");
                AddPlayerDetails(builder, 15, firstPlaceItem);
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "row mt-5");
            // AddRunnerUp uses up to 26 sequence numbers, so the call at 40 covers 40 to 65 and
            // the call at 70 covers 70 to 95. Neither overlaps the other or the table starting at
            // 100.
            AddRunnerUp(builder, 40, "2nd", secondPlaceItem);
            AddRunnerUp(builder, 70, "3rd", thirdPlaceItem);
            builder.CloseElement();

            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "container-fluid col-lg-10 mt-5");
            builder.OpenElement(102, "table");
            builder.AddAttribute(103, "class", "table table-hover");
            builder.AddMarkupContent(104,
                "<thead style=\"color: #FFF; font-size: 25px;\"><tr>" +
                "<th scope=\"col\">Place</th>" +
                "<th scope=\"col\">Name</th>" +
                "<th scope=\"col\">Score</th>" +
                "<th scope=\"col\">Kills</th>" +
                "<th scope=\"col\">Exfils</th></tr></thead>");
            builder.OpenElement(105, "tbody");
            builder.AddAttribute(106, "class", "table-group-divider");
            // Every row reuses sequences 107 to 119 and has no key, so rows are matched by
            // position when the list changes.
            foreach (ScoreBoardItem player in restOfPlacement)
            {
                builder.OpenElement(107, "tr");
                builder.AddAttribute(108, "style", "color: #999; border-block-color: #FFF; font-size: 18px;");
                builder.OpenElement(109, "th");
                builder.AddAttribute(110, "scope", "row");
                // Written before placement++, so with three players in restOfPlacement and
                // placement at 4, the rows read 4, 5 and 6.
                builder.AddContent(111, placement);
                builder.CloseElement();
                AddCell(builder, 112, player.PlayerName);
                AddCell(builder, 114, player.Score);
                AddCell(builder, 116, player.Kills);
                AddCell(builder, 118, player.Exfils);
                builder.CloseElement();
                placement++;
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(120, "<br><br><br><br><br>");
        }

        /// <summary>
        /// Adds the podium column for the second or third placed player.
        /// </summary>
        private static void AddRunnerUp(RenderTreeBuilder builder, int sequence, string label, ScoreBoardItem item)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "col-md-6 d-flex justify-content-center my-5");
            builder.AddMarkupContent(sequence + 2,
                "<p class>" + label + "</p><img class style=\"" + PortraitStyle + "\" src=\"images/3rd.jpg\" alt=\"Image 1\">");
            builder.OpenElement(sequence + 3, "div");
            // An empty name means this place has no player yet, as with the new ScoreBoardItem
            // that GetData uses when fewer than three players come back.
            if (string.IsNullOrEmpty(item.PlayerName))
            {
                builder.AddAttribute(sequence + 4, "class", "placeholder-glow");
                AddPlaceholderDetails(builder, sequence + 5, item);
            }
            else
            {
                // The player branch starts at sequence + 10, after the placeholder's range of
                // sequence + 4 to sequence + 9, so the two branches never share numbers.
                builder.AddAttribute(sequence + 10, "class");
                AddPlayerDetails(builder, sequence + 11, item);
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Adds the loading placeholders shown while a place has no player yet.
        /// </summary>
        private static void AddPlaceholderDetails(RenderTreeBuilder builder, int sequence, ScoreBoardItem item)
        {
            builder.OpenElement(sequence, "h2");
            builder.AddAttribute(sequence + 1, "class", "placeholder ms-3");
            builder.AddAttribute(sequence + 2, "style", "width:150px;");
            builder.AddContent(sequence + 3, item.PlayerName);
            builder.CloseElement();
            builder.AddMarkupContent(sequence + 4,
                "<h5 class=\"ms-3\">Score: <span class=\"placeholder\" style=\"width:20px\"></span></h5>" +
                "<h5 class=\"ms-3\">Kills: <span class=\"placeholder\" style=\"width:20px\"></span></h5>" +
                "<h5 class=\"ms-3\">Exfils: <span class=\"placeholder\" style=\"width:20px\"></span></h5>");
        }

        /// <summary>
        /// Adds the name, score, kills and exfils of a placed player.
        /// </summary>
        private static void AddPlayerDetails(RenderTreeBuilder builder, int sequence, ScoreBoardItem item)
        {
            // Each AddScoreLine takes four numbers, hence the steps of 4 from sequence + 3. The
            // whole block spans sequence to sequence + 14.
            builder.OpenElement(sequence, "h2");
            builder.AddAttribute(sequence + 1, "class", "scoreboard-name ms-3");
            builder.AddContent(sequence + 2, item.PlayerName);
            builder.CloseElement();
            AddScoreLine(builder, sequence + 3, "Score: ", item.Score);
            AddScoreLine(builder, sequence + 7, "Kills: ", item.Kills);
            AddScoreLine(builder, sequence + 11, "Exfils: ", item.Exfils);
        }

        private static void AddScoreLine(RenderTreeBuilder builder, int sequence, string label, object? value)
        {
            builder.OpenElement(sequence, "h5");
            builder.AddAttribute(sequence + 1, "class", "scoreboard-score ms-3");
            builder.AddContent(sequence + 2, label);
            builder.AddContent(sequence + 3, value);
            builder.CloseElement();
        }

        private static void AddCell(RenderTreeBuilder builder, int sequence, object? content)
        {
            builder.OpenElement(sequence, "td");
            builder.AddContent(sequence + 1, content);
            builder.CloseElement();
        }

        private async void GetData()
        {
            // Sets the table numbering back to 4 before the new standings are rendered.
            placement = 4;
            try
            {
                using HttpClient client = new HttpClient();
                string scoreboardJson = await client.GetStringAsync("https://script.googleusercontent.com/macros/echo?user_content_key=YOUR_USER_CONTENT_KEY&lib=YOUR_LIBRARY_ID");

                List<ScoreBoardItem> players = new List<ScoreBoardItem>();

                // An empty response leaves players as an empty list. All three podium places then
                // become empty items, and the table has no rows.
                if (!String.IsNullOrEmpty(scoreboardJson))
                {
                    players = JsonSerializer.Deserialize<List<ScoreBoardItem>>(scoreboardJson);

                }

                // Score is held as text and parsed here. For scores "12", "30", "7" and "5", first
                // place is 30, second 12, third 7, and 5 goes to the table at place 4. A score
                // that is not an integer makes Parse throw, which skips every assignment below and
                // leaves the previous standings on screen.
                players = players.OrderByDescending(x => Int32.Parse(x.Score)).ToList();

                // FirstOrDefault gives null when there are too few players, so ?? puts an empty
                // item in its place. That empty item brings back the placeholders.
                firstPlaceItem = players.FirstOrDefault() ?? new ScoreBoardItem();

                secondPlaceItem = players.Skip(1).FirstOrDefault() ?? new ScoreBoardItem();

                thirdPlaceItem = players.Skip(2).FirstOrDefault() ?? new ScoreBoardItem();

                // Everyone after the top three, still in descending score order.
                restOfPlacement = players.Skip(3).ToList();

                // Required because the update comes from a timer callback or after an await, not from
                // a UI event that would render on its own; InvokeAsync runs it on the renderer's
                // dispatcher.
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                // Any failure in the fetch, parse or render request ends up here. GetData is async
                // void, so an exception that got past this catch could not be awaited by a caller.
                Console.WriteLine("Unable to refresh the scoreboard: " + ex.Message);
            }
        }

        /// <summary>
        /// Ignores its arguments. Each tick starts a new fetch without waiting for the previous one
        /// to finish.
        /// </summary>
        private void RefreshTimerElapsed(Object o, EventArgs e)
        {
            GetData();
        }

        protected override async void OnInitialized()
        {
            //refresh data every 30 seconds.
            refreshTimer.Interval = 30000; //30 seconds - interval is in milliseconds - 30000 milliseconds = 30 seconds

            refreshTimer.Elapsed += RefreshTimerElapsed;

            // The timer starts before the first fetch, so the first tick comes about 30 seconds
            // after initialization, whatever the first fetch does.
            refreshTimer.Start();

            // Fetches once right away so the board does not stay on placeholders for the first 30
            // seconds.
            GetData();

        }

        /// <summary>
        /// Stops the refresh timer when the component goes away.
        /// </summary>
        public void Dispose()
        {
            // Disposing the timer stops further Elapsed ticks from calling GetData after the
            // component is gone.
            refreshTimer.Dispose();
        }

        private void NavigateToTR()
        {
            NavigationManager.NavigateTo("TakedownRules");
        }

        private void NavigateToCR()
        {
            NavigationManager.NavigateTo("ClashRules");
        }

        private void NavigateToWSR()
        {
            NavigationManager.NavigateTo("WesternRules");
        }

        private void NavigateToMCR()
        {
            NavigationManager.NavigateTo("CopsRules");
        }

        private void NavigateToKCR()
        {
            NavigationManager.NavigateTo("ConfirmedRules");
        }

        private void NavigateToLLR()
        {
            NavigationManager.NavigateTo("LegionRules");
        }
    }
}
