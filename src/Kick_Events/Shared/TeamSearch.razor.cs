using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq.Expressions;
using System.Net.Http.Json;

namespace Kick_Events.Shared
{
    /// <summary>
    /// Type-ahead box for teams. It fetches from the server once the text is long enough, then
    /// narrows that result locally on later keystrokes.
    /// </summary>
    public class TeamSearch : ComponentBase
    {
        /// <summary>
        /// CSS isolation scope attribute for every rendered element. The "No results" markup
        /// repeats this literal, so change both together.
        /// </summary>
        private const string ScopeAttribute = "b-q6f5c6o9b4";
        /// <summary>
        /// Null hides the dropdown. An empty list shows "No results".
        /// </summary>
        private List<Team>? filteredTeams;
        /// <summary>
        /// Server result for lastFilterFromDB. While it is null, or the input no longer starts
        /// with that text, the next long enough input queries the server again.
        /// </summary>
        private List<Team>? lastTeamListFromDB;
        private string? lastFilterFromDB;
        private string? filter;
        [Inject]
        private HttpClient Http { get; set; }

        /// <summary>
        /// Gets or sets the placeholder text for the input field.
        /// </summary>
        [Parameter]
        public string Placeholder { get; set; }

        /// <summary>
        /// Gets or sets the team name value of the search box.
        /// </summary>
        [Parameter]
        public string Value { get; set; }

        /// <summary>
        /// / Would you like to do something when the value changes?
        /// </summary>
        [Parameter]
        public EventCallback<string> ValueChanged { get; set; }

        /// <summary>
        /// Gets the TeamId associated with the team search.
        /// This allows you to set the initial value of the teamId when binding via @bind-Value:teamId
        /// Example: 
        /// // default value usage
        /// <TeamSearch @bind-Value="player.Team.Name" Placeholder="Team Name" @bind-TeamId="player.TeamId" TextBoxClass="@InputClass" />
        /// OR
        /// // with using a different variable for the TeamId - without having to use the teamChanged event.
        /// <TeamSearch @bind-Value="player.Team.Name" Placeholder="Team Name" @bind-TeamId="preselectedTeamGuid" TextBoxClass="@InputClass" />
        /// </summary>
        [Parameter]
        public Guid TeamId { get; set; }

        /// <summary>
        /// Gets or sets the id of the team.
        /// Would you like to do something when the teamId changes?
        /// </summary>
        [Parameter]
        public EventCallback<Guid> TeamIdChanged { get; set; }

        /// <summary>
        /// Gets or sets the CSS class to be applied to the text box.
        /// </summary>
        [Parameter]
        public string TextBoxClass { get; set; }

        /// <summary>
        /// Renders the search box and the list of matching teams.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "autocomplete");
            builder.AddAttribute(2, ScopeAttribute);
            builder.OpenComponent<InputText>(3);
            builder.AddComponentParameter(4, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleInput));
            builder.AddComponentParameter(5, "class", TextBoxClass);
            builder.AddComponentParameter(6, "placeholder", Placeholder);
            builder.AddComponentParameter(7, "Value", Value);
            // Plain assignment with no notification. The parent hears of changes only through
            // HandleInput and SelectItem.
            builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, (string newValue) => { Value = newValue; }));
            builder.AddComponentParameter(9, "ValueExpression", (Expression<Func<string>>)(() => Value));
            builder.CloseComponent();
            if (filteredTeams != null)
            {
                builder.OpenElement(10, "ul");
                builder.AddAttribute(11, "class", "options");
                builder.AddAttribute(12, ScopeAttribute);
                if (filteredTeams.Any())
                {
                    foreach (var team in filteredTeams)
                    {
                        builder.OpenElement(13, "li");
                        builder.AddAttribute(14, "class", "option");
                        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectItem(team)));
                        builder.AddAttribute(16, ScopeAttribute);
                        builder.OpenElement(17, "span");
                        builder.AddAttribute(18, "class", "option-text");
                        builder.AddAttribute(19, ScopeAttribute);
                        builder.AddContent(20, team.Name);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
                else
                {
                    builder.AddMarkupContent(21, "<li class=\"disabled option\" b-q6f5c6o9b4>No results</li>");
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Handles the input event and filters the team list based on the input value.
        /// </summary>
        /// <param name="e">The change event args.</param>
        private async Task HandleInput(ChangeEventArgs e)
        {
            // The parent sees every keystroke before filtering or any server request.
            await ValueChanged.InvokeAsync(e.Value.ToString());
            filter = e.Value?.ToString();
            // Blank or whitespace-only input closes the list and forgets the server result.
            if (string.IsNullOrEmpty(filter) || string.IsNullOrWhiteSpace(filter))
            {
                filteredTeams = null;
                lastTeamListFromDB = null;
            }
            else if (filter?.Length > 3 && (lastTeamListFromDB == null || !filter.StartsWith(lastFilterFromDB)))
            {
                // Only with more than 3 characters and no stored result for the start of this
                // text, so one request per search.
                lastTeamListFromDB = await Http.GetFromJsonAsync<List<Team>>("Team/TeamFilter/" + filter);
                lastFilterFromDB = filter;
                filteredTeams = lastTeamListFromDB;
            }
            else
            {
                // Case-insensitive prefix match on the stored teams. With 1–3 characters and
                // nothing stored, the list stays null.
                filteredTeams = lastTeamListFromDB?.Where(x => x.Name.ToLower().StartsWith(filter?.ToLower() ?? "")).ToList();
            }
        }

        /// <summary>
        /// Selects an item from the filtered team list and updates the value and teamId properties.
        /// </summary>
        /// <param name="team">The selected team.</param>
        private async void SelectItem(Team team)
        {
            // Value is a plain property here, so ValueChanged is raised explicitly.
            Value = team.Name;
            await ValueChanged.InvokeAsync(Value);
            TeamId = team.Id;
            await TeamIdChanged.InvokeAsync(TeamId);
            // Closes the dropdown after a pick and drops the server result, so the next search
            // asks the server again.
            filteredTeams = null;
            lastTeamListFromDB = null;
        }
    }
}
