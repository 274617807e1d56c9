/*
 * Renders one bracket match as two stacked boxes, top for team A and bottom for team B, showing
 * teams and scores read-only or letting the user pick teams and type scores. OnParametersSetAsync
 * finds this match in the parent's TeamAssignments and Results lists by event id, round and match
 * number. It copies the position-0 and position-1 teams and both scores into private fields and
 * chooses winner or loser styling. In edit mode, the inputs write those fields and call
 * teamAChanged, teamBChanged or teamScoreChanged, which change the parent's lists in place and
 * raise the matching callback. BuildRenderTree only reads the private fields.
 */
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using static System.Net.Mime.MediaTypeNames;

namespace Kick_Events.Shared
{
    /// <summary>
    /// This component represents a matchup between two teams.
    /// </summary>
    public class LeagueMatchup : ComponentBase
    {
        /// <summary>
        /// Used only to show a browser alert when the same team is picked for both positions.
        /// </summary>
        [Inject] private IJSRuntime jsr { get; set; }
        /// <summary>
        /// TheEvent, Round and Match together form the key every lookup filters on; TheEvent must
        /// be non-null because OnParametersSetAsync reads its Id unconditionally.
        /// </summary>
        [Parameter] public Event TheEvent { get; set; }
        [Parameter] public int Round { get; set; }
        [Parameter] public int Match { get; set; }
        /// <summary>
        /// Switches the team cells between select and number inputs and read-only text, links and
        /// icons.
        /// </summary>
        [Parameter] public bool EditMode { get; set; }

        /// <summary>
        /// List owned by the parent and changed in place here; an entry with Position 0 is the top
        /// box (team A) and Position 1 the bottom box (team B).
        /// </summary>
        [Parameter] public List<TeamAssignment> TeamAssignments { get; set; }
        [Parameter] public EventCallback<List<TeamAssignment>> TeamAssignmentsChanged { get; set; }

        /// <summary>
        /// Supplies the select options in edit mode, so it must be non-null whenever EditMode is
        /// true; it is also where a picked id is resolved to a Team.
        /// </summary>
        [Parameter] public List<Team> EventTeams { get; set; }

        /// <summary>
        /// Holds at most one relevant LeaderboardResult per event, round and match as far as this
        /// component is concerned; teamScoreChanged updates the first match found or appends a new
        /// one.
        /// </summary>
        [Parameter] public List<LeaderboardResult> Results { get; set; }

        [Parameter] public EventCallback<List<LeaderboardResult>> ResultsChanged { get; set; }


        /// <summary>
        /// Start as blank Team objects so the read-only name and profile link have something to
        /// read before an assignment is found.
        /// </summary>
        private Team teamA = new Team();
        private Team teamB = new Team();

        /// <summary>
        /// Bound to the team selects; Guid.Empty is the value of the "Select a team" option and
        /// means no team is chosen.
        /// </summary>
        private Guid TeamAId = Guid.Empty;
        private Guid TeamBId = Guid.Empty;

        /// <summary>
        /// Nullable so an empty input stays distinct from a score of zero; they stay null until a
        /// stored result is loaded or the user types a value.
        /// </summary>
        private int? teamAScore;
        private int? teamBScore;
        
        /// <summary>
        /// Bootstrap background classes: green for the winner, grey for the loser, a tie and a
        /// match with no result.
        /// </summary>
        private string winnerBoxStyle = "bg-success";
        private string loserBoxStyle = "bg-secondary";

        /// <summary>
        /// Bootstrap Icons classes: a check mark for the winner and a cross for the loser.
        /// </summary>
        private string winnerIconStyle = "bi bi-check-lg";
        private string loserIconStyle = "bi bi-x-lg";

        /// <summary>
        /// Chosen in OnParametersSetAsync and spliced into each box's class list.
        /// </summary>
        private string teamABoxStyle = string.Empty;
        private string teamBBoxStyle = string.Empty;

        /// <summary>
        /// Stay empty, so no icon shows, until a result with a clear winner is loaded.
        /// </summary>
        private string teamAIconStyle = string.Empty;
        private string teamBIconStyle = string.Empty;

        /// <summary>
        /// Set at the start of OnParametersSetAsync and used only in console log lines.
        /// </summary>
        private string detailString = string.Empty;

        /// <summary>
        /// The sequence numbers are fixed per call site so the renderer can match frames between
        /// renders. The option loops reuse the same numbers for every team, which is allowed
        /// because they sit inside a loop.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The style block hides the browser's spin arrows on number inputs, so the score boxes
            // show only the typed digits.
            builder.AddMarkupContent(0, "<style>\r\n\tinput[type=number]::-webkit-inner-spin-button,\r\n\tinput[type=number]::-webkit-outer-spin-button {\r\n\t\t-webkit-appearance: none;\r\n\t\t-moz-appearance: none;\r\n\t\tappearance: none;\r\n\t\tmargin: 0;\r\n\t}\r\n</style>\r\n\r\n\r\n");

            // team A box
            builder.OpenElement(1, "div");
            // teamABoxStyle is spliced into the outer class list, so the winner or loser
            // background covers the whole top box, header included.
            builder.AddAttribute(2, "class", "col-11 " + teamABoxStyle + " mt-5 rounded-top");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "ps-3 bg-dark bg-gradient rounded-top border-dark border-bottom");
            builder.AddMarkupContent(5, "\r\n\t\tMatch ");
            builder.AddContent(6, Match);
            builder.CloseElement();
            builder.AddMarkupContent(7, "\r\n\r\n\t");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "row");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "col-2 border-end border-dark text-center");
            builder.OpenElement(12, "p");
            builder.AddAttribute(13, "class", "px-2 pt-3");
            // Edit mode shows an input. Otherwise a score is printed only when one exists, so a
            // match without a result shows an empty score cell rather than 0.
            if (EditMode)
            {
                builder.OpenComponent<InputNumber<int?>>(14);
                builder.AddAttribute(15, "class", "form-control");
                builder.AddAttribute(16, "placeholder", "0");
                builder.AddAttribute(17, "Value", teamAScore);
                // The handler stores the new value and then calls teamScoreChanged, which persists
                // nothing until both scores are present.
                builder.AddAttribute(18, "ValueChanged", EventCallback.Factory.Create<int?>(this, value =>
                {
                    teamAScore = value;
                    teamScoreChanged();
                }));
                // Input components need a cascading EditContext from an enclosing form and this
                // expression to identify the bound field.
                builder.AddAttribute(19, "ValueExpression", (Expression<Func<int?>>)(() => teamAScore));
                builder.CloseComponent();
            }
            else if (teamAScore.HasValue)
            {
                builder.OpenElement(20, "span");
                builder.AddAttribute(21, "style", "font-size: 16px;");
                builder.AddContent(22, teamAScore.Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(23, "\r\n\r\n\t\t\r\n\t\t");

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "col-8 text-start");
            builder.OpenElement(26, "p");
            builder.AddAttribute(27, "class", "px-2 pt-3");
            if (EditMode)
            {
                // InputSelect<Guid> parses the selected option's value string back into a Guid
                // before ValueChanged runs.
                builder.OpenComponent<InputSelect<Guid>>(28);
                builder.AddAttribute(29, "class", "form-select");
                builder.AddAttribute(30, "Value", TeamAId);
                builder.AddAttribute(31, "ValueChanged", EventCallback.Factory.Create<Guid>(this, value =>
                {
                    TeamAId = value;
                    teamAChanged();
                }));
                builder.AddAttribute(32, "ValueExpression", (Expression<Func<Guid>>)(() => TeamAId));
                // The first option carries Guid.Empty; choosing it sends teamAChanged down its
                // removal branch.
                builder.AddAttribute(33, "ChildContent", (RenderFragment)(optionBuilder =>
                {
                    optionBuilder.OpenElement(34, "option");
                    optionBuilder.AddAttribute(35, "value", Guid.Empty);
                    optionBuilder.AddContent(36, "Select a team");
                    optionBuilder.CloseElement();
                    foreach (var team in EventTeams)
                    {
                        optionBuilder.OpenElement(37, "option");
                        optionBuilder.AddAttribute(38, "value", team.Id);
                        optionBuilder.AddContent(39, team.Name);
                        optionBuilder.CloseElement();
                    }
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(40, "a");
                builder.AddAttribute(41, "style", "font-size: 16px;");
                // The read-only link uses whatever teamA holds, so a blank Team still renders a
                // link, with that Team's Id.
                builder.AddAttribute(42, "href", "/TeamProfile?teamid=" + teamA.Id.ToString());
                builder.AddContent(43, teamA.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(44, "\r\n\r\n\t\t\r\n\t\t");

            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "col-1 text-center");
            builder.OpenElement(47, "p");
            builder.AddAttribute(48, "class", "px-2 pt-3");
            // Result icons appear only outside edit mode; teamAIconStyle is empty unless a result
            // with a clear winner was loaded.
            if (!EditMode)
            {
                builder.OpenElement(49, "i");
                builder.AddAttribute(50, "class", teamAIconStyle);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(51, "\r\n\r\n\r\n");

            // team B box
            builder.OpenElement(52, "div");
            // The bottom box has no match header; its top border separates it from team A's box
            // above.
            builder.AddAttribute(53, "class", "col-11 " + teamBBoxStyle + " border-top border-dark rounded-bottom mb-4");
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "row");

            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "col-2 border-end border-dark text-center");
            builder.OpenElement(58, "p");
            builder.AddAttribute(59, "class", "px-2 pt-3");
            if (EditMode)
            {
                builder.OpenComponent<InputNumber<int?>>(60);
                builder.AddAttribute(61, "class", "form-control");
                builder.AddAttribute(62, "placeholder", "0");
                builder.AddAttribute(63, "Value", teamBScore);
                builder.AddAttribute(64, "ValueChanged", EventCallback.Factory.Create<int?>(this, value =>
                {
                    teamBScore = value;
                    teamScoreChanged();
                }));
                builder.AddAttribute(65, "ValueExpression", (Expression<Func<int?>>)(() => teamBScore));
                builder.CloseComponent();
            }
            else if (teamBScore.HasValue)
            {
                builder.OpenElement(66, "span");
                builder.AddAttribute(67, "style", "font-size: 16px;");
                builder.AddContent(68, teamBScore.Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(69, "\r\n\r\n\t\t\r\n\t\t");

            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "col-8 text-start");
            builder.OpenElement(72, "p");
            builder.AddAttribute(73, "class", "px-2 pt-3");
            if (EditMode)
            {
                builder.OpenComponent<InputSelect<Guid>>(74);
                builder.AddAttribute(75, "class", "form-select");
                builder.AddAttribute(76, "Value", TeamBId);
                builder.AddAttribute(77, "ValueChanged", EventCallback.Factory.Create<Guid>(this, value =>
                {
                    TeamBId = value;
                    teamBChanged();
                }));
                builder.AddAttribute(78, "ValueExpression", (Expression<Func<Guid>>)(() => TeamBId));
                builder.AddAttribute(79, "ChildContent", (RenderFragment)(optionBuilder =>
                {
                    optionBuilder.OpenElement(80, "option");
                    optionBuilder.AddAttribute(81, "value", Guid.Empty);
                    optionBuilder.AddContent(82, "Select a team");
                    optionBuilder.CloseElement();
                    foreach (var team in EventTeams)
                    {
                        optionBuilder.OpenElement(83, "option");
                        optionBuilder.AddAttribute(84, "value", team.Id);
                        optionBuilder.AddContent(85, team.Name);
                        optionBuilder.CloseElement();
                    }
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(86, "a");
                builder.AddAttribute(87, "style", "font-size: 16px;");
                // Mirrors team A's link, using the position-1 team.
                builder.AddAttribute(88, "href", "/TeamProfile?teamid=" + teamB.Id.ToString());
                builder.AddContent(89, teamB.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(90, "\r\n\r\n\t\t\r\n\t\t");

            builder.OpenElement(91, "div");
            builder.AddAttribute(92, "class", "col-1 text-center");
            builder.OpenElement(93, "p");
            builder.AddAttribute(94, "class", "px-2 pt-3");
            if (!EditMode)
            {
                builder.OpenElement(95, "i");
                builder.AddAttribute(96, "class", teamBIconStyle);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Runs each time the parent passes parameters. Both boxes are reset to the loser style
        /// first, so a match with no result renders both grey. The lookups below then overwrite
        /// teams, scores and styles where data exists.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // Built before the lookup below, so the team names are those held from the previous
            // parameter set, which are blank on the first.
            detailString = $"Event: {TheEvent.Id}, Round: {Round}, Match:{Match}, Team A: {teamA.Name}, Team B: {teamB.Name}";
            teamABoxStyle = loserBoxStyle;
            teamBBoxStyle = loserBoxStyle;

            System.Console.WriteLine($"Looking up match for " + detailString);
            if (TeamAssignments != null)
            {
                // Deferred query; Count and each Where below enumerate TeamAssignments again.
                var matches = TeamAssignments.Where(x => x.Event.Id == TheEvent.Id && x.Round == Round && x.Match == Match);

                // When nothing matches this key, teamA, teamB and their ids keep the values they
                // already held.
                if (matches.Count() > 0)
                {
                    // A missing position falls back to a blank Team. The select id is copied from
                    // the team, so the select shows the stored assignment.
                    var teamAAssignments = matches.Where(x => x.Position == 0).FirstOrDefault();
                    teamA = teamAAssignments == null ? new Team() : teamAAssignments.Team;
                    TeamAId = teamA.Id;
                    var teamBAssignments = matches.Where(x => x.Position == 1).FirstOrDefault();
                    teamB = teamBAssignments == null ? new Team() : teamBAssignments.Team;
                    TeamBId = teamB.Id;
                }
            }
            else
            {
                System.Console.WriteLine($"TeamAssignments for " + detailString);
            }

            if (Results != null)
            {
                // Takes the first result for this event, round and match; any others are ignored.
                var result = Results.Where(x => x.Event.Id == TheEvent.Id && x.Round == Round && x.Match == Match).FirstOrDefault();
                if (result != null)
                {
                    teamAScore = result.TeamAScore;
                    teamBScore = result.TeamBScore;
                    System.Console.WriteLine($"Match result for {detailString} is {teamA.Name}: {teamAScore} -  {teamB.Name}: {teamBScore}");
                    // Comparisons between nullable ints are false when either side is null, so a
                    // missing score reaches the tie branch. For example, 3 to 1 gives A the green
                    // box and check, and B the grey box and cross.
                    if(teamAScore > teamBScore)
                    {
                        teamABoxStyle = winnerBoxStyle;
                        teamAIconStyle = winnerIconStyle;
                        teamBBoxStyle = loserBoxStyle;
                        teamBIconStyle = loserIconStyle;
                    }
                    else if (teamBScore > teamAScore)
                    {
                        teamABoxStyle = loserBoxStyle;
                        teamAIconStyle = loserIconStyle;
                        teamBBoxStyle = winnerBoxStyle;
                        teamBIconStyle = winnerIconStyle;
                    }
                    else
                    {
                        // tie
                        teamABoxStyle = loserBoxStyle;
                        // On a tie, only the box styles are set; the icon styles keep whatever
                        // they already held.
                        teamBBoxStyle = loserBoxStyle;
                    }
                }
                else
                {
                    System.Console.WriteLine($"No match results for " + detailString);
                }
            }
            else
            {
                System.Console.WriteLine($"No results for " + detailString);
            }

            // Queues a render so the styles and values chosen above appear.
            StateHasChanged();
        }

        /// <summary>
        /// Handles a team A pick in three cases. Guid.Empty removes the position-0 assignment. A
        /// pick equal to team B's is rejected. Any other pick updates the existing position-0
        /// assignment, or adds one if there is none. In every case the parent is notified at the
        /// end.
        /// </summary>
        private void teamAChanged()
        {
            System.Console.WriteLine($"Team A changed for " + detailString);
            if(TeamAId == Guid.Empty)
            {
                // RemoveAll deletes every position-0 entry for this match, including duplicates;
                // teamA itself is left as it was.
                TeamAssignments.RemoveAll(x => x.Event.Id == TheEvent.Id && x.Round == Round && x.Match == Match && x.Position == 0);
                System.Console.WriteLine($"Removed all team assignments for event, round and position 0.  " + detailString);
            }
            else if(TeamAId == TeamBId && TeamAId != Guid.Empty)
            {
                // Resets the select to "Select a team"; the stored assignment list is not touched,
                // but the callback below still fires.
                TeamAId = Guid.Empty;
                teamA = new Team();
                // Not awaited, so the method finishes and notifies the parent without waiting for
                // the alert to close.
                jsr.InvokeVoidAsync("alert", "You cannot select the same team for both positions.");
            }
            else
            {
                // Resolves the picked id against EventTeams; the stored assignment then points at
                // this same Team object.
                teamA = EventTeams.Where(x => x.Id == TeamAId).FirstOrDefault();
                // Looks up an existing position-0 entry so a change of team updates it instead of
                // adding a second entry.
                var TeamAssignment = TeamAssignments.Where(x => x.Event.Id == TheEvent.Id && x.Round == Round && x.Match == Match && x.Position == 0).FirstOrDefault();
                if (TeamAssignment == null)
                {
                    System.Console.WriteLine($"No existing assignment for the event, round, match for top position. Adding. " + detailString);
                    TeamAssignment = new TeamAssignment();
                    TeamAssignment.Event = TheEvent;
                    TeamAssignment.Round = Round;
                    TeamAssignment.Match = Match;
                    TeamAssignment.Team = teamA;
                    TeamAssignment.Position = 0;
                    TeamAssignments.Add(TeamAssignment);
                }
                else
                {
                    TeamAssignment.Team = teamA;
                    System.Console.WriteLine($"Existing assignment for the event, round, match for top position. Updating to " + teamA.Name + ". " + detailString);
                }
            }
            // Passes the same list instance the parent supplied; the call is not awaited.
            TeamAssignmentsChanged.InvokeAsync(TeamAssignments);
        }

        /// <summary>
        /// Mirrors teamAChanged for position 1, but the clearing case returns early after raising
        /// its own callback.
        /// </summary>
        private void teamBChanged()
        {
            System.Console.WriteLine($"Team B changed for " + detailString);
            // Clearing team B returns early, so TeamAssignmentsChanged is raised here for this
            // removal.
            if (TeamBId == Guid.Empty)
            {
                System.Console.WriteLine($"Removed all team assignments for event, round and position 1.  " + detailString);
                TeamAssignments.RemoveAll(x => x.Event.Id == TheEvent.Id && x.Round == Round && x.Match == Match && x.Position == 1);
                TeamAssignmentsChanged.InvokeAsync(TeamAssignments);
                return;
            }

            // Picking team A's id for team B clears team B's select and alerts, leaving the
            // assignment list unchanged.
            if (TeamAId == TeamBId && TeamBId != Guid.Empty)
            {
                TeamBId = Guid.Empty;
                teamB = new Team();
                jsr.InvokeVoidAsync("alert", "You cannot select the same team for both positions.");
            }
            else
            {
                // Resolves the picked id against EventTeams; the new or updated position-1
                // assignment stores this Team.
                teamB = EventTeams.Where(x => x.Id == TeamBId).FirstOrDefault();
                var TeamAssignment = TeamAssignments.Where(x => x.Event.Id == TheEvent.Id && x.Round == Round && x.Match == Match && x.Position == 1).FirstOrDefault();
                if (TeamAssignment == null)
                {
                    System.Console.WriteLine($"No existing assignment for the event, round, match for top position. Adding. " + detailString);
                    TeamAssignment = new TeamAssignment();
                    TeamAssignment.Event = TheEvent;
                    TeamAssignment.Round = Round;
                    TeamAssignment.Match = Match;
                    TeamAssignment.Team = teamB;
                    TeamAssignment.Position = 1;
                    TeamAssignments.Add(TeamAssignment);
                }
                else
                {
                    TeamAssignment.Team = teamB;
                    System.Console.WriteLine($"Existing assignment for the event, round, match for top position. Updating to " + teamB.Name + ". " + detailString);
                }
            }
            // Raised for both the duplicate and the assign cases; the clearing case raised it
            // before returning.
            TeamAssignmentsChanged.InvokeAsync(TeamAssignments);
        }

        /// <summary>
        /// Writes a result only when both scores are filled in. After one box is typed, the value
        /// lives only in this component until the other box gets a value.
        /// </summary>
        private void teamScoreChanged()
        {
            if(!teamAScore.HasValue || !teamBScore.HasValue)
            {
                System.Console.WriteLine($"To update scores, you must provide values for both teams. " + detailString);
                return;
            }

            // Results must be non-null here, since it is searched and appended to without a check.
            var result = Results.Where(x => x.Event.Id == TheEvent.Id && x.Round == Round && x.Match == Match).FirstOrDefault();
            if (result != null)
            {
                System.Console.WriteLine($"Updating match result for " + detailString);
                // An existing result keeps its TeamA, TeamB and ApprovedDateTime; only the two
                // scores change.
                result.TeamAScore = teamAScore.Value;
                result.TeamBScore = teamBScore.Value;
            }
            else
            {
                System.Console.WriteLine($"Creating match result for " + detailString);
                result = new LeaderboardResult();
                result.Event = TheEvent;
                result.Round = Round;
                result.Match = Match;
                // A new result captures the teamA and teamB objects held at this moment and stamps
                // ApprovedDateTime with local server time.
                result.TeamA = teamA;
                result.TeamB = teamB;
                result.ApprovedDateTime = DateTime.Now;
                result.TeamAScore = teamAScore.Value;
                result.TeamBScore = teamBScore.Value;
                Results.Add(result);
            }
            // Passes the same list instance to the parent; the call is not awaited.
            ResultsChanged.InvokeAsync(Results);
        }
    }
}
