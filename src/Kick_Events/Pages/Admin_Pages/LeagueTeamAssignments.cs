/*
 * Builds the admin page's markup by hand with a RenderTreeBuilder. It renders a title, an event
 * panel once the event has loaded, a bracket grid and two tables of action buttons. The bracket
 * has one header cell and one column of LeagueMatchup editors per round, sized from rounds and
 * GetMatchesForRound. Those values are set by the data-loading half of this class, so the grid
 * fills in when that code calls StateHasChanged. Every button row is built by AddControlRow and
 * wired to one of the class's action methods. The Discord rows sit inside an Admin-only
 * AuthorizeView and all read the same disableDiscordSetup flag.
 */
using Kick_Events.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Kick_Events.Pages.Admin_Pages
{
    public partial class LeagueTeamAssignment
    {
        private const string RowStyle = "color: #fff; border-block-color: #000; font-size: 18px; background-color: #555;";
        private const string PrimaryButtonClass = "btn btn-primary px-4 mx-2 my-1 rounded-5 col-auto";
        private const string RedButtonClass = "btn btn-red px-4 mx-2 my-1 rounded-5 col-auto";

        /// <summary>
        /// Each call site uses its own fixed sequence number so Blazor's diff can match elements
        /// between renders. Inside the loops the same numbers repeat on every pass, so those
        /// elements are matched by position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, "CALVIFEN | League Team Assignment")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "<br><br><br><br>");

            // theEvent stays null until the event has loaded, so the first render has no
            // EventPanel.
            if (theEvent != null)
            {
                builder.OpenComponent<EventPanel>(4);
                builder.AddAttribute(5, "Event", theEvent);
                builder.CloseComponent();
            }

            builder.AddMarkupContent(6, "<div class=\"container-fluid\"><div class=\"row medium-margin justify-content-center\"><div id=\"games\" class=\"col-md-12\"><a href=\"games\"></a><div class=\"row heading tiny-margin\"><div class=\"col-md-auto\"><h1 class=\" slide-down\">League Team Assignment</h1></div></div></div></div></div>");

            // Bracket: one column per round
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "container-fluid col-12 bg-black");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "row");
            // rounds is 0 before the data arrives, so both loops emit nothing. With 8 teams rounds
            // is 3, which gives the headers Round 1, Round 2 and Round 3.
            for (int round = 1; round <= rounds; round++)
            {
                builder.OpenElement(11, "div");
                // col-3 takes a quarter of a Bootstrap row, so a bracket with more than four
                // rounds wraps onto a new line.
                builder.AddAttribute(12, "class", "col-3 bg-secondary border-end border-dark border-2 text-center");
                builder.OpenElement(13, "p");
                builder.AddContent(14, "Round ");
                builder.AddContent(15, round);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "row align-items-center");
            for (int round = 1; round <= rounds; round++)
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "col-3 bg-black d-flex flex-column justify-content-center");
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "col-12");
                // The match count halves each round. With 8 teams, rounds 1 to 3 get 4, 2 and 1
                // editors.
                for (int match = 1; match <= GetMatchesForRound(round); match++)
                {
                    // Every matchup gets references to the page's team, assignment and result
                    // lists, plus its own round and match number.
                    builder.OpenComponent<LeagueMatchup>(22);
                    builder.AddAttribute(23, "TheEvent", theEvent);
                    builder.AddAttribute(24, "Round", round);
                    builder.AddAttribute(25, "Match", match);
                    builder.AddAttribute(26, "EditMode", true);
                    builder.AddAttribute(27, "TeamAssignments", teamAssignments);
                    builder.AddAttribute(28, "EventTeams", teams);
                    builder.AddAttribute(29, "Results", matchResults);
                    builder.CloseComponent();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();

            // Control panels
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "container-fluid mt-5");
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "row");

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "col-4 offset-2");
            builder.AddMarkupContent(36, SectionHeading("Scorreboard Controls"));
            builder.OpenElement(37, "table");
            builder.AddAttribute(38, "class", "table table-dark table-hover");
            // Both tables share one header builder. Only the font size differs: 16px here and 20px
            // in the Discord table.
            builder.AddMarkupContent(39, TableHeader("16px"));
            builder.OpenElement(40, "tbody");
            builder.AddAttribute(41, "class", "table-group-divider");
            // Passing null for disabled leaves these three buttons with no disabled attribute at
            // all.
            AddControlRow(builder, 42, "Randomly select qualified teams for round 1.", PrimaryButtonClass, SelectRound1Teams, "Assign", null);
            AddControlRow(builder, 43, "Delete all team assignments for this event.", RedButtonClass, DeleteAllTeamAssignments, "Delete", null);
            AddControlRow(builder, 44, "Save all leage team assignment changes.", PrimaryButtonClass, Save, "Save All", null);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "col-4");
            builder.AddMarkupContent(47, SectionHeading("Discord Controls"));
            builder.OpenElement(48, "table");
            builder.AddAttribute(49, "class", "table table-dark table-hover");
            builder.AddMarkupContent(50, TableHeader("20px"));
            builder.OpenElement(51, "tbody");
            builder.AddAttribute(52, "class", "table-group-divider");
            // With Roles set to Admin and no NotAuthorized content, users of the other roles
            // allowed on this page see the table header but no Discord rows.
            builder.OpenComponent<AuthorizeView>(53);
            builder.AddAttribute(54, "Roles", "Admin");
            // The authentication state argument is not used; the fragment only writes the four
            // rows into the child builder.
            builder.AddAttribute(55, "ChildContent", (RenderFragment<AuthenticationState>)(context => adminBuilder =>
            {
                // All four rows read disableDiscordSetup, so while any Discord action runs, every
                // Discord button is disabled.
                AddControlRow(adminBuilder, 56, "Setup Discord For Event", PrimaryButtonClass, SetupDiscord, "Setup", disableDiscordSetup);
                AddControlRow(adminBuilder, 57, "Reset Discord", RedButtonClass, RemoveTournamentSetup, "Reset", disableDiscordSetup);
                AddControlRow(adminBuilder, 58, "Clear Competitors Only", RedButtonClass, ClearCompetitors, "Clear Competitors", disableDiscordSetup);
                AddControlRow(adminBuilder, 59, "Clear Team VCs Only", RedButtonClass, ClearTeamVCs, "Delete VC", disableDiscordSetup);
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(60, "<br>");
            // The notes are inserted as raw markup. This is how the <b> text and the <br/> breaks
            // made from server replies render as HTML rather than literal text.
            builder.AddContent(61, (MarkupString)discordSetupNotes);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(62, "<br><br><br><br>");
        }

        /// <summary>
        /// OpenRegion gives the row its own sequence-number scope, so the inner numbers 0 to 12
        /// don't clash with the caller's. Each call still needs a distinct outer sequence (42–44,
        /// 56–59). EventCallback.Factory.Create with this as receiver makes the component re-render
        /// after onClick returns. A null disabled omits the attribute. False is also rendered
        /// without it, and true adds it.
        /// </summary>
        private void AddControlRow(RenderTreeBuilder builder, int sequence, string description, string buttonClass, Action onClick, string label, bool? disabled)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "tr");
            builder.AddAttribute(1, "class", "align-middle");
            builder.AddAttribute(2, "style", RowStyle);
            builder.OpenElement(3, "td");
            builder.AddContent(4, description);
            builder.CloseElement();
            builder.OpenElement(5, "td");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "row justify-content-start");
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "class", buttonClass);
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            if (disabled.HasValue)
            {
                builder.AddAttribute(11, "disabled", disabled.Value);
            }
            builder.AddContent(12, label);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds the heading by string concatenation with no HTML encoding. The callers pass only
        /// literal titles.
        /// </summary>
        private static string SectionHeading(string title)
        {
            return "<div id=\"games\" class=\"col-md-12\"><a href=\"games\"></a><div class=\"row heading tiny-margin text-center justify-content-center\"><div class=\"col-md-auto\"><h1 class=\" slide-down\" style=\"font-size:25px;\">"
                + title + "</h1></div></div></div>";
        }

        /// <summary>
        /// Returns the two-column Action / Controls header shared by both tables. Only the font
        /// size is supplied.
        /// </summary>
        private static string TableHeader(string fontSize)
        {
            return "<thead style=\"color: #fff; font-size: " + fontSize + "; background-color: #333;\"><tr><th scope=\"col\">Action</th><th scope=\"col\">Controls</th></tr></thead>";
        }
    }
}
