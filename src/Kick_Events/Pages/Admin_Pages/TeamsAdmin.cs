using KickEventsDataTier.Models;
using KickEventsDataTier.DTO;
using Kick_Events.Services;
using Kick_Events.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Text.Json;


namespace Kick_Events.Pages.Admin_Pages
{
    /// <summary>
    /// Blazor component that provides an interface for efficiently managing team accounts.
    /// This component presents an interface for team registration, profile
    /// management, logo uploads, and team-event associations with built-in validation.
    /// </summary>
    [Authorize(Roles = "Admin,Caster,Gamemaster")]
    [Route("/Admin/Teams")]
    public class TeamsAdmin : ComponentBase
    {
        /// <summary>
        /// Gets or sets the cache service for storing and retrieving cached data.
        /// This property is injected by the dependency injection container and
        /// provides caching capabilities for performance optimization.
        /// </summary>
        [Inject] private CacheService cacheService { get; set; } = null!;

        /// <summary>
        /// Gets or sets the application configuration for accessing settings and API endpoints.
        /// This property is injected by the dependency injection container and provides
        /// access to configuration values such as API base addresses.
        /// </summary>
        [Inject] private IConfiguration Configuration { get; set; } = null!;

        /// <summary>
        /// Gets or sets the custom authentication state provider for managing user authentication.
        /// This property is injected by the dependency injection container and provides
        /// access to authentication state and user information.
        /// </summary>
        [Inject] private CustomAuthenticationStateProvider authStateProvider { get; set; } = null!;

        /// <summary>
        /// Gets or sets the HTTP client for making API requests to the backend service.
        /// This property is injected by the dependency injection container and is used
        /// for all API communications including CRUD operations.
        /// </summary>
        [Inject] private HttpClient Http { get; set; } = null!;

        /// <summary>
        /// Gets or sets the JavaScript runtime for interacting with browser APIs.
        /// This property is injected by the dependency injection container and is used
        /// for user confirmations and notification display.
        /// </summary>
        [Inject] private IJSRuntime jsr { get; set; } = null!;

        /// <summary>
        /// Gets or sets the navigation manager for handling client-side navigation.
        /// This property is injected by the dependency injection container.
        /// </summary>
        [Inject] private NavigationManager NavigationManager { get; set; } = null!;

        /// <summary>
        /// Represents the current team instance used for editing, adding, or viewing team details.
        /// </summary>
        /// <remarks>This property holds the team data bound to the form inputs. It is used to display and
        /// modify team information before saving changes via the OnSave method.</remarks>
        private Team team = new Team();

        /// <summary>
        /// Gets or sets the list of teams loaded from the backend.
        /// This collection is populated during component initialization and
        /// refreshed after CRUD operations to reflect current data.
        /// </summary>
        private List<Team> teams = new List<Team>();

        /// <summary>
        /// Gets or sets the list of accounts that can be selected as team owners.
        /// </summary>
        private List<Account> accounts = new List<Account>();

        /// <summary>
        /// Gets or sets the list of available events for team assignment.
        /// This collection is populated during component initialization and provides
        /// the available events that teams can be associated with during registration.
        /// </summary>
        private List<Event> events = new List<Event>();

        /// <summary>
        /// Gets or sets the file upload information for team logo uploads.
        /// This property maintains the file data and metadata for logo uploads
        /// during team creation and editing operations.
        /// </summary>
        private FileUploadDTO upload = new FileUploadDTO();

        /// <summary>
        /// Gets or sets the name of the selected team owner.
        /// </summary>
        private string ownerName = string.Empty;

        /// <summary>
        /// Gets or sets the text displayed on the form submission button.
        /// This property changes dynamically based on whether the form is used
        /// for adding a new team or editing an existing one.
        /// </summary>
        private string addEditButtonText = "Add Team";

        /// <summary>
        /// Gets or sets the header text displayed above the form.
        /// This property changes dynamically based on whether the form is used
        /// for adding a new team or editing an existing one.
        /// </summary>
        private string addEditHeaderText = "ADD";

        /// <summary>
        /// Gets or sets the JWT authentication token for API requests.
        /// </summary>
        private String bearer = string.Empty; 

        /// <summary>
        /// Indicates whether the current view is in edit mode.
        /// </summary>
        /// <remarks>This field tracks if the UI is currently displaying or allowing edits. It is used to
        /// toggle between normal display and editable states in the user interface.</remarks>
        private bool isEdit = false;

        /// <summary>
        /// Indicates whether to display all teams instead of only teams for upcoming events.
        /// </summary>
        private bool showAllTeams = false;

        /// <summary>
        /// Builds the page: the list of teams on the left and the add/edit form on the right.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Teams | Admin")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n<br>\n<br>\n<br>\n");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "container-fluid");
            builder.AddMarkupContent(6, "<div class=\"row heading tiny-margin\"><div class=\"col-md-auto\"><h1 class=\" slide-down\">TEAMS ADMIN <span class=\"colored\">PANEL</span></h1></div>\n<div class=\"col\"><hr class=\" extend hr-base\"></div></div>\n");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "row");

            // teams list
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "col-8");
            builder.AddAttribute(11, "style", "background-color: #000;");
            builder.AddMarkupContent(12, "<div class=\"row heading tiny-margin justify-content-center pt-3\"><div class=\"col-md-auto\"><h1 style=\"font-size: 20px;\" class=\" slide-down\">TEAMS <span class=\"colored\">LIST</span></h1></div></div>\n");

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "col-12");
            builder.AddMarkupContent(15, "\nShow All: ");
            builder.OpenComponent<InputCheckbox>(16);
            builder.AddAttribute(17, "Value", showAllTeams);
            // A new value is stored before the reload so RefreshTeamsList reads the new filter.
            builder.AddAttribute(18, "ValueChanged", EventCallback.Factory.Create<bool>(this, async value =>
            {
                showAllTeams = value;
                await RefreshTeamsList();
            }));
            builder.AddAttribute(19, "ValueExpression", (Expression<Func<bool>>)(() => showAllTeams));
            builder.CloseComponent();
            builder.AddMarkupContent(20, "<br>\n");

            builder.OpenElement(21, "table");
            builder.AddAttribute(22, "class", "table table-dark table-hover");
            builder.AddMarkupContent(23, "<thead style=\"color: #fff; font-size: 20px; background-color: #333;\"><tr><th scope=\"col\">Team Name</th>\n<th scope=\"col\">Logo</th>\n<th scope=\"col\">Owner</th>\n<th scope=\"col\">Event</th>\n<th scope=\"col\">Controls</th></tr></thead>\n");
            builder.OpenElement(24, "tbody");
            builder.AddAttribute(25, "class", "table-group-divider");
            foreach (Team t in teams)
            {
                builder.OpenElement(26, "tr");
                builder.AddAttribute(27, "class", "align-middle");
                builder.AddAttribute(28, "style", "color: #fff; border-block-color: #000; font-size: 18px; background-color: #555;");

                builder.OpenElement(29, "td");
                builder.AddContent(30, t.Name);
                builder.CloseElement();
                builder.AddMarkupContent(31, "\n");

                builder.OpenElement(32, "td");
                if (!string.IsNullOrEmpty(t.TeamLogoURL))
                {
                    builder.OpenElement(33, "img");
                    builder.AddAttribute(34, "src", t.TeamLogoURL);
                    builder.AddAttribute(35, "style", "height:50px");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(36, "\n");

                builder.OpenElement(37, "td");
                // The owner's username and the event's name are read without null checks, so the
                // list expects every team from the API to carry both.
                builder.AddContent(38, t.TeamOwner.PlatformUsername);
                builder.CloseElement();
                builder.AddMarkupContent(39, "\n");

                builder.OpenElement(40, "td");
                builder.AddContent(41, t.Event.Name);
                builder.CloseElement();
                builder.AddMarkupContent(42, "\n");

                builder.OpenElement(43, "td");
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "row justify-content-start");
                builder.OpenElement(46, "button");
                builder.AddAttribute(47, "class", "button-takedown");
                // Edit and Delete capture the loop variable t, so each button acts on its own
                // row's team.
                builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEdit(t)));
                builder.AddContent(49, "Edit");
                builder.CloseElement();
                builder.AddMarkupContent(50, "\n");
                builder.OpenElement(51, "button");
                builder.AddAttribute(52, "class", "button-clash");
                builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDelete(t)));
                builder.AddContent(54, "Delete");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(55, "\n");

            // add / edit form
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "col-4");
            builder.AddAttribute(58, "style", "background-color: #222;");
            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "row heading tiny-margin justify-content-center pt-3");
            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "col-md-auto");
            builder.OpenElement(63, "h1");
            builder.AddAttribute(64, "style", "font-size: 20px;");
            builder.AddAttribute(65, "class", " slide-down");
            builder.AddContent(66, addEditHeaderText);
            builder.AddContent(67, " ");
            builder.AddMarkupContent(68, "<span class=\"colored\">TEAM</span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(69, "\n");

            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "row justify-content-start ps-3 pb-5");
            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "col-12 py-1 px-3");
            builder.AddAttribute(74, "style", "background-color: #171717;");
            builder.OpenComponent<EditForm>(75);
            builder.AddAttribute(76, "Model", team);
            // OnSave only runs when DataAnnotationsValidator finds the team model valid.
            builder.AddAttribute(77, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, OnSave));
            builder.AddAttribute(78, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenComponent<DataAnnotationsValidator>(79);
                form.CloseComponent();
                form.AddMarkupContent(80, "\n");
                form.OpenComponent<ValidationSummary>(81);
                form.CloseComponent();
                form.AddMarkupContent(82, "\n");

                // team name
                form.OpenElement(83, "div");
                form.AddAttribute(84, "class", "row justify-content-start pt-3");
                form.AddMarkupContent(85, "<div class=\"col-2 pt-1\"><p>Team Name:</p></div>\n");
                form.OpenElement(86, "div");
                form.AddAttribute(87, "class", "col-10");
                form.OpenComponent<InputText>(88);
                form.AddAttribute(89, "type", "text");
                form.AddAttribute(90, "class", "form-control");
                form.AddAttribute(91, "id", "");
                form.AddAttribute(92, "placeholder", "Team Name");
                form.AddAttribute(93, "Value", team.Name);
                form.AddAttribute(94, "ValueChanged", EventCallback.Factory.Create<string>(this, value => team.Name = value));
                form.AddAttribute(95, "ValueExpression", (Expression<Func<string>>)(() => team.Name));
                form.CloseComponent();
                form.AddMarkupContent(96, "\n<br>");
                form.CloseElement();
                form.CloseElement();
                form.AddMarkupContent(97, "\n<br>\n");

                // description
                form.OpenElement(98, "div");
                form.AddAttribute(99, "class", "row justify-content-start");
                form.AddMarkupContent(100, "<div class=\"col-2 pt-1\"><p>Description:</p></div>\n");
                form.OpenElement(101, "div");
                form.AddAttribute(102, "class", "col-10");
                form.OpenComponent<InputTextArea>(103);
                form.AddAttribute(104, "type", "text");
                form.AddAttribute(105, "class", "form-control");
                form.AddAttribute(106, "id", "");
                form.AddAttribute(107, "placeholder", "Team Description");
                form.AddAttribute(108, "Value", team.Description);
                form.AddAttribute(109, "ValueChanged", EventCallback.Factory.Create<string>(this, value => team.Description = value));
                form.AddAttribute(110, "ValueExpression", (Expression<Func<string>>)(() => team.Description));
                form.CloseComponent();
                form.AddMarkupContent(111, "\n<br>");
                form.CloseElement();
                form.CloseElement();
                form.AddMarkupContent(112, "\n");

                // logo
                form.OpenElement(113, "div");
                form.AddAttribute(114, "class", "row justify-content-start");
                form.AddMarkupContent(115, "<div class=\"col-2 pt-1\"><p>Logo:</p></div>\n");
                form.OpenElement(116, "div");
                form.AddAttribute(117, "class", "col-10");
                form.OpenComponent<InputFile>(118);
                form.AddAttribute(119, "type", "text");
                form.AddAttribute(120, "class", "form-control");
                form.AddAttribute(121, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, LoadFile));
                form.CloseComponent();
                form.AddMarkupContent(122, "\n<br>");
                form.CloseElement();
                form.CloseElement();
                form.AddMarkupContent(123, "\n<br>\n");

                // owner
                form.OpenElement(124, "div");
                form.AddAttribute(125, "class", "row justify-content-start");
                form.AddMarkupContent(126, "<div class=\"col-2 pt-1\"><p>Owner:</p></div>\n");
                form.OpenElement(127, "div");
                form.AddAttribute(128, "class", "col-10");
                form.OpenComponent<AccountSearch>(129);
                form.AddAttribute(130, "TextBoxClass", "form-control");
                // The owner field writes straight into team.TeamOwner, so TeamOwner must never be
                // null while the form is shown.
                form.AddAttribute(131, "Value", team.TeamOwner.PlatformUsername);
                form.AddAttribute(132, "ValueChanged", EventCallback.Factory.Create<string>(this, value => team.TeamOwner.PlatformUsername = value));
                form.AddAttribute(133, "AccountId", team.TeamOwner.Id);
                form.AddAttribute(134, "AccountIdChanged", EventCallback.Factory.Create<Guid>(this, value => team.TeamOwner.Id = value));
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();
                form.AddMarkupContent(135, "\n<br>\n");

                // event
                form.OpenElement(136, "div");
                form.AddAttribute(137, "class", "row justify-content-start");
                form.AddMarkupContent(138, "<div class=\"col-2 pt-1\"><p>Event:</p></div>\n");
                form.OpenElement(139, "div");
                form.AddAttribute(140, "class", "col-10");
                form.OpenElement(141, "select");
                form.AddAttribute(142, "class", "form-select");
                // Event?.Id allows a null event, which renders the placeholder option as selected.
                form.AddAttribute(143, "value", team.Event?.Id);
                form.AddAttribute(144, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnEventChanged));
                form.OpenElement(145, "option");
                form.AddAttribute(146, "value");
                form.AddContent(147, "Select an event");
                form.CloseElement();
                foreach (Event e in events)
                {
                    form.OpenElement(148, "option");
                    form.AddAttribute(149, "value", e.Id);
                    form.AddContent(150, e.StartDateTime.ToShortDateString());
                    form.AddContent(151, " - ");
                    form.AddContent(152, e.Name);
                    form.CloseElement();
                }
                form.CloseElement();
                form.AddMarkupContent(153, "\n<br>");
                form.CloseElement();
                form.CloseElement();
                form.AddMarkupContent(154, "\n<br>\n");

                // buttons
                form.OpenElement(155, "div");
                form.AddAttribute(156, "class", "row justify-content-center");
                form.OpenElement(157, "button");
                form.AddAttribute(158, "class", "button");
                form.AddContent(159, addEditButtonText);
                form.CloseElement();
                if (isEdit)
                {
                    form.OpenElement(160, "button");
                    // A type of "button" keeps Cancel from submitting the form; the main button
                    // has no type and so submits.
                    form.AddAttribute(161, "type", "button");
                    form.AddAttribute(162, "class", "button");
                    form.AddAttribute(163, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
                    form.AddContent(164, "Cancel");
                    form.CloseElement();
                }
                form.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Handles the edit action for a specific team by preparing the component state for
        /// editing.
        /// </summary>
        /// <remarks>This method sets the component into edit mode and updates the display text to
        /// guide the user through editing the selected team's information. It is typically called in response to a user
        /// initiating an edit operation.</remarks>
        /// <param name="team">The team instance to be edited. This parameter identifies the team whose details will be displayed for
        /// editing.</param>
        private void OnEdit(Team team)
        {
            isEdit = true;
            // The form binds to the very object held in the teams list, so typing edits the row
            // shown on the left at once; Cancel does not undo those changes, only a refresh from
            // the API does.
            this.team = team;
            addEditButtonText = "Update Team";
            addEditHeaderText = "EDIT";
        }

        /// <summary>
        /// Cancels the current edit operation and resets the form to its default state.
        /// This method clears all editing state, resets the team to a new instance,
        /// and restores the form to its initial "add new team" configuration.
        /// </summary>
        private void CancelEdit()
        {
            isEdit = false;
            addEditButtonText = "Add Team";
            addEditHeaderText = "ADD";
            // A new owner Account is created along with the team because the owner field binds to
            // team.TeamOwner.PlatformUsername and team.TeamOwner.Id, which would fail on a null
            // owner.
            team = new Team();
            team.TeamOwner = new Account();
            upload = new FileUploadDTO();
        }

        /// <summary>
        /// Handles the deletion of a team by prompting the user to confirm the action,
        /// sending a delete request to the backend service, and updating the UI accordingly.
        /// </summary>
        /// <remarks>This method asynchronously performs the deletion operation and refreshes the teams
        /// list upon successful deletion. It also provides user feedback via confirmation prompts and alerts for
        /// failure scenarios.</remarks>
        /// <param name="team">The team instance to be deleted. Cannot be null.</param>
        private async void OnDelete(Team team)
        {
            //provide an option to cancel just in case they clicked the button accidentally
            if (!await jsr.InvokeAsync<bool>("confirm", $"Are you sure you want to delete the Team '{team.Name}'?"))
            {
                return;
            }

            // The deleted team becomes the form model only briefly; CancelEdit clears it again
            // after a successful delete.
            this.team = team; //not really necessary, this.team should equal Team already, but just in case

            try
            {
                HttpResponseMessage response = await Http.DeleteAsync($"team/{team.Id}");
                if (response.IsSuccessStatusCode)
                {
                    // Clearing the form matters here because the deleted team could be the one
                    // being edited.
                    CancelEdit();
                    await RefreshTeamsList();
                }
                else
                {
                    // The reason phrase and response body are both shown so that server-side
                    // refusals reach the user.
                    await jsr.InvokeVoidAsync("alert", "There was a problem deleting the team.  Error: " + response.ReasonPhrase + ", " + await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception ex)
            {
                await jsr.InvokeVoidAsync("alert", "There was a problem deleting the team. " + ex.Message);
            }
        }

        /// <summary>
        /// Called when the component is initialized and performs asynchronous setup by refreshing the event and
        /// team lists.
        /// </summary>
        /// <remarks>This method ensures that the data required for displaying and managing events and
        /// teams is loaded before the component is rendered. It should not be called directly; instead, rely on
        /// the component's lifecycle to invoke it automatically during initialization.</remarks>
        /// <returns>A task that represents the asynchronous operation.</returns>
        protected override async Task OnInitializedAsync()
        {
            // The starting team needs an owner object before the first render, for the same
            // binding reason as in CancelEdit.
            team.TeamOwner = new Account();
            // Events load before teams so the event drop-down is filled when the list appears;
            // each refresh already catches its own errors, so a failed event load does not stop
            // the team load.
            await RefreshEventList();
            await RefreshTeamsList();
        }

        /// <summary>
        /// Saves the current team data asynchronously by sending it to the backend API and updating the local team
        /// list.
        /// </summary>
        /// <remarks>This method performs an asynchronous HTTP PATCH (edit) or POST (add) request to the backend.
        /// On success, it uploads the logo if one was chosen, refreshes the team list and clears the current team model.
        /// If the request fails, an alert is displayed with error details. Exceptions are caught and reported to the user via an
        /// alert.</remarks>
        /// <returns>A task that represents the asynchronous save operation. The task result contains no value.</returns>
        private async Task OnSave()
        {
            try
            {
                // A team without a chosen owner keeps its empty Guid and skips the lookup.
                if (team.TeamOwner != null && team.TeamOwner.Id != Guid.Empty)
                {
                    try
                    {
                        // The owner picked in the search box only carries an id and a username, so
                        // the full account is fetched by id before the team is sent. If this
                        // lookup fails, the alert is shown and the save still goes ahead with the
                        // partial owner.
                        team.TeamOwner = await Http.GetFromJsonAsync<Account>($"account/{team.TeamOwner.Id}");
                    }
                    catch (Exception ex)
                    {
                        await jsr.InvokeVoidAsync("alert", "There was a problem getting the information for the team owner account. " + ex.Message);
                    }
                }

                if (isEdit)
                {
                    // Edit mode sends the whole team with PATCH to "team"; the id travels inside
                    // the body, not the route.
                    HttpResponseMessage response = await Http.PatchAsJsonAsync<Team>($"team", team);
                    if (response.IsSuccessStatusCode)
                    {
                        // The logo is only posted after the team itself is saved, so a failed team
                        // save never leaves an orphan upload. Without a chosen file, upload.Name
                        // stays empty and this step is skipped.
                        if (!string.IsNullOrEmpty(upload.Name) && (upload.FileData.Length > 0))
                        {
                            HttpResponseMessage fileUploadResponse = await Http.PostAsJsonAsync<FileUploadDTO>($"file", upload);
                            if (!fileUploadResponse.IsSuccessStatusCode)
                            {
                                // A failed logo upload is only reported; the team is already saved
                                // with the new TeamLogoURL, and the form still resets below.
                                await jsr.InvokeVoidAsync("alert", "There was a problem uploading the file: '" + upload.Name + "'.  Error: " + fileUploadResponse.ReasonPhrase + ", " + await fileUploadResponse.Content.ReadAsStringAsync());
                            }
                        }

                        // CancelEdit runs before the refresh so the edit form returns to add mode
                        // and is no longer bound to a team object that the new list will replace.
                        CancelEdit();
                        await RefreshTeamsList();
                    }
                    else
                    {
                        Console.WriteLine("Error: " + response.ReasonPhrase);
                        await jsr.InvokeVoidAsync("alert", "There was a problem editing the team.  Error: " + response.ReasonPhrase + ", " + await response.Content.ReadAsStringAsync());
                    }
                }
                else
                {
                    // Add mode posts to the same "team" route as the edit; only the HTTP method
                    // tells the two apart.
                    HttpResponseMessage response = await Http.PostAsJsonAsync<Team>($"team", team);
                    if (response.IsSuccessStatusCode)
                    {
                        if (!string.IsNullOrEmpty(upload.Name) && (upload.FileData.Length > 0))
                        {
                            HttpResponseMessage fileUploadResponse = await Http.PostAsJsonAsync<FileUploadDTO>($"file", upload);
                            if (!fileUploadResponse.IsSuccessStatusCode)
                            {
                                await jsr.InvokeVoidAsync("alert", "There was a problem uploading the file: '" + upload.Name + "'.  Error: " + fileUploadResponse.ReasonPhrase + ", " + await fileUploadResponse.Content.ReadAsStringAsync());
                            }
                        }

                        // After an add, team is replaced with a new TeamOwner, as in CancelEdit,
                        // since the owner field binds to team.TeamOwner on the next render; the
                        // next logo gets an upload, and so a file id, of its own.
                        team = new Team { TeamOwner = new Account() };
                        upload = new FileUploadDTO();
                        await RefreshTeamsList();
                    }
                    else
                    {
                        Console.WriteLine("Error: " + response.ReasonPhrase);
                        await jsr.InvokeVoidAsync("alert", "There was a problem adding the team.  Error: " + response.ReasonPhrase + ", " + await response.Content.ReadAsStringAsync());
                    }
                }
            }
            catch (Exception ex)
            {
                // Any network or serialization failure in either branch lands here, so the form
                // keeps what the user typed.
                await jsr.InvokeVoidAsync("alert", "There was a problem saving the team. " + ex.Message);
            }
        }

        /// <summary>
        /// Loads the selected image file into memory and updates the team logo URL asynchronously.
        /// </summary>
        /// <remarks>This method reads the contents of the provided browser file into a memory stream
        /// and stores the resulting bytes in the upload model. The team's logo URL is updated to reference the
        /// uploaded image. All exceptions encountered during the file read operation are handled internally and
        /// reported to the user via an alert.</remarks>
        /// <param name="e">The event arguments containing the browser file to be uploaded as the team logo. The file must be valid and
        /// accessible for reading.</param>
        private async void LoadFile(InputFileChangeEventArgs e)
        {
            // This handler is async void, so the form keeps running while the file is still being
            // read; a save clicked before the copy finishes sends the team without the new bytes.
            try
            {
                var ms = new MemoryStream();
                // Reading is capped at 512000 bytes; a larger logo makes OpenReadStream throw, the
                // catch shows an alert, and upload keeps the earlier file's name and data.
                await e.File.OpenReadStream(512000).CopyToAsync(ms);
                var f = ms.ToArray();
                upload.Name = e.File.Name;
                upload.FileData = f;
                team.TeamLogoURL = $"{Configuration["APIBaseAddress"]}/uploads/images/{upload.Id}{Path.GetExtension(e.File.Name)}";
            }
            catch (Exception ex)
            {
                await jsr.InvokeVoidAsync("alert", "There was a problem reading the file: '" + e.File.Name + "'. " + ex.Message);
            }
        }

        /// <summary>
        /// Retrieves the teams from the API, either all of them or only those for upcoming events,
        /// and updates the local teams list sorted by name.
        /// </summary>
        /// <remarks>If the teams list cannot be retrieved, an alert is displayed to the user.</remarks>
        /// <returns>A task that represents the asynchronous operation.</returns>
        private async Task RefreshTeamsList()
        {
            try
            {
                List<Team>? allTeams;

                // The checkbox chooses between the full list and only teams of upcoming events; it
                // is re-read on every refresh, so adds, edits and deletes keep the current filter.
                if (showAllTeams)
                {
                    allTeams = await Http.GetFromJsonAsync<List<Team>>("team");
                }
                else
                {
                    allTeams = await Http.GetFromJsonAsync<List<Team>>("team/upcomingevents");
                }

                

                // A null body leaves the previous list on screen instead of clearing it.
                if (allTeams != null)
                {
                    teams = allTeams
                            .OrderBy(x => x.Name)
                            .ToList();
                }

                // StateHasChanged is called here because this method also runs from handlers that
                // are async void, where Blazor does not re-render after the awaits on its own.
                StateHasChanged();

            }
            catch (Exception ex)
            {
                await jsr.InvokeVoidAsync("alert", "There was a problem getting the teams. " + ex.Message);
            }
        }

        /// <summary>
        /// Asynchronously retrieves the upcoming events available to teams, using the cache when possible,
        /// and updates the events collection.
        /// </summary>
        /// <remarks>If an error occurs during retrieval, an alert is displayed to the user and the
        /// events collection remains unchanged.</remarks>
        /// <returns>A task that represents the asynchronous operation.</returns>
        private async Task RefreshEventList()
        {
            try
            {
                // Events come from the cache under the same key as the API route, so the key and
                // the URL must change together. A cached list lasts 10 minutes, so new events may
                // not appear in the drop-down until then.
                List<Event>? allEvents = await cacheService.GetCacheItemAsync<List<Event>>("Event/upcoming/team");
                if (allEvents == null)
                {
                    allEvents = await Http.GetFromJsonAsync<List<Event>>("Event/upcoming/team");

                    // A null API result is not cached, so the next load tries the API again.
                    if (allEvents != null)
                    {
                        await cacheService.SetCacheItemAsync<List<Event>>("Event/upcoming/team", allEvents, TimeSpan.FromMinutes(10));
                    }
                }
                if (allEvents != null)
                {
                    // Events are sorted by name while each option shows its start date first, so
                    // the drop-down is not in date order.
                    events = allEvents
                            .OrderBy(x => x.Name)
                            .ToList();
                }

                StateHasChanged();
            }
            catch (Exception ex)
            {
                await jsr.InvokeVoidAsync("alert", "There was a problem getting the events. " + ex.Message);
            }
        }

        /// <summary>
        /// Handles changes to the team owner selection and updates the team's owner accordingly.
        /// </summary>
        /// <remarks>If the selected value is a non-empty account id, the team's owner is
        /// updated. If the value is empty, an alert is displayed and the team's owner remains unchanged.
        /// This method triggers a UI state update after processing.</remarks>
        /// <param name="e">The event data containing the new value for the team owner, expected to be a valid GUID string.</param>
        private void OnOwnerChanged(ChangeEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Value?.ToString()))
            {
                // Guid.Parse throws on text that is not a Guid, and nothing here catches it.
                Guid accountId = Guid.Parse(e.Value?.ToString() ?? Guid.Empty.ToString());
                if(accountId != Guid.Empty)
                {
                    // FirstOrDefault returns null when the id is not in accounts, which leaves the
                    // team without an owner.
                    team.TeamOwner = accounts.FirstOrDefault(g => g.Id == accountId);
                }
                else
                {
                    // The alert call is not awaited, so StateHasChanged runs without waiting for
                    // it to close.
                    jsr.InvokeVoidAsync("alert", "Unable to change owner. Please select a valid account.");
                }
            }
            else
            {
                jsr.InvokeVoidAsync("alert", "Unable to change owner. Please select a valid account.");
            }

            StateHasChanged();
        }

        /// <summary>
        /// Handles a change event by updating the current team's associated event based on the provided value.
        /// </summary>
        /// <remarks>If the supplied value is empty, an alert is
        /// displayed and no change is made to the current team. This method triggers a UI state update after
        /// processing.</remarks>
        /// <param name="e">The event data containing the new value for the team's event. Must be a valid GUID string representing an
        /// existing event.</param>
        private void OnEventChanged(ChangeEventArgs e)
        {
            // The "Select an event" option has an empty value, so picking it lands in the else
            // branch and only shows an alert; the team keeps its earlier event.
            if (!string.IsNullOrEmpty(e.Value?.ToString()))
            {
                Guid eventId = Guid.Parse(e.Value.ToString() ?? Guid.Empty.ToString());
                if (eventId != Guid.Empty)
                {
                    // Only events in the cached upcoming list can be found; an id outside that
                    // list sets the team's event to null.
                    team.Event = events.FirstOrDefault(g => g.Id == eventId);
                }
                else
                {
                    jsr.InvokeVoidAsync("alert", "Unable to change event.");
                }
            }
            else
            {
                jsr.InvokeVoidAsync("alert", "Unable to change event.");
            }

            StateHasChanged();
        }
    }
}
