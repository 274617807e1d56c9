/*
 * Renders a team management page, built by hand with RenderTreeBuilder calls, where a signed-in
 * user lists teams, creates or edits one in a side form, and manages its members.
 * OnInitializedAsync loads the current account and the upcoming events, each from CacheService
 * first and then HTTP, before GetTeamsIManage runs. GetTeamsIManage branches on the account's
 * role: Admin or Scorekeeper accounts get all or upcoming teams plus per-team confirmation times,
 * and everyone else gets only the teams they own. The shared field teamItem is the form's model:
 * Edit points it at the table row's own Team object, and CancelEdit swaps in a new Team, returns
 * to add mode and reloads the list. Save, delete and member actions call the HTTP API, then
 * refresh state and re-render, or report failures with a browser alert through JS interop.
 */
using System.Net.Http.Json;
using KickEventsDataTier.DTO;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.QuickGrid;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;
using Polly;
using System.Data;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components.Forms;
using System.Net.Http;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using KickEventsDataTier.Enum;
using Kick_Events.Shared;
using Kick_Events.Services;

namespace Kick_Events.Pages.Social_Pages
{
	/// <summary>
	/// Authorize makes the router require an authenticated user before the page at /TeamManagement
	/// renders.
	/// </summary>
	[Authorize]
	[Route("/TeamManagement")]
	public class TeamManagement : ComponentBase
	{

		/// <summary>
		/// Holds the current account and the upcoming event list, each keyed by its request path
		/// and kept for ten minutes, so repeat visits can skip those HTTP calls.
		/// </summary>
		[Inject]
		private CacheService cacheService { get; set; }

		[Inject]
		private CustomAuthenticationStateProvider authStateProvider { get; set; }

		[Inject]
		private IConfiguration Configuration { get; set; }

		/// <summary>
		/// All API calls below use relative paths, so they resolve against this client's base
		/// address.
		/// </summary>
		[Inject]
		private HttpClient Http { get; set; }

		/// <summary>
		/// Used here only for the browser's built-in confirm and alert dialogs.
		/// </summary>
		[Inject]
		private IJSRuntime jsr { get; set; }

		[Inject]
		private NavigationManager NavigationManager { get; set; }

		/// <summary>
		/// Rows of the teams table. It is null until the first load finishes, and GetTeamsIManage
		/// replaces it wholesale, sorting and filtering it for managers.
		/// </summary>
		private List<Team>? teams;
		/// <summary>
		/// Choices for the event dropdown and the lookup source for OnEventChanged; a selected Id
		/// that is not found here leaves teamItem.Event null.
		/// </summary>
		private List<Event>? events;

		/// <summary>
		/// Registrations for every event that appears in the loaded teams. The manager branch of
		/// GetTeamsIManage rebuilds it on each load and uses it only to work out teamConfirmations.
		/// </summary>
		private List<EventRegistrationDTO> eventRegistrations = new List<EventRegistrationDTO>();

		/// <summary>
		/// Rows of the members table in edit mode. It is set to the edited team's own Members list,
		/// so it and teamItem.Members are the same object.
		/// </summary>
		private List<TeamMember>? teamMembers;
		/// <summary>
		/// Model bound to the add/edit form. In add mode it is a fresh Team. In edit mode it is the
		/// very Team object from the teams list, so typing in the form changes that table row
		/// before anything is saved.
		/// </summary>
		private Team teamItem = new Team();

		/// <summary>
		/// Signed-in account. Its Role decides the manager view, and its Id hides the member
		/// buttons on the user's own row and drives the Show Only My Teams filter.
		/// </summary>
		private Account? currentUser;

		/// <summary>
		/// The button and header labels switch together with isEdit: OnEdit sets the Edit texts and
		/// CancelEdit restores the Add texts.
		/// </summary>
		private string addEditButtonText = "Add Team";
		private string addEditHeaderText = "Add";
		/// <summary>
		/// When true, OnSave sends a PATCH instead of a POST, and the Cancel button and the members
		/// panel render.
		/// </summary>
		private bool isEdit = false;
		/// <summary>
		/// These are the two manager filters. showAllTeams picks which endpoint is fetched, then
		/// showOnlyMyTeams keeps only teams whose TeamOwner is the current user. Each checkbox
		/// change refetches the list.
		/// </summary>
		private bool showAllTeams = false;
		private bool showOnlyMyTeams = true;

		// Dictionary to store the confirmation timestamps for each team
		private Dictionary<Guid, DateTime> teamConfirmations = new();

		/// <summary>
		/// Writes the page as two columns: the teams table on the left (col-8) and the add/edit
		/// form on the right (col-4), with the members panel appended only in edit mode. The
		/// sequence numbers are fixed per source position so Blazor's diffing can match frames
		/// between renders. Reusing them inside foreach loops is expected, because each iteration
		/// emits the same structure. Every OpenElement must be matched by a CloseElement within the
		/// same branch, or the tree shape breaks.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// A manager is an Admin or a Scorekeeper. GetTeamsIManage uses the same test to choose
			// its branch, so the extra columns and filters appear together with the manager data
			// they display.
			bool isManager = currentUser != null && (currentUser.Role == AccountPermissionRolesEnum.Admin || currentUser.Role == AccountPermissionRolesEnum.Scorekeeper);

			builder.OpenComponent<PageTitle>(0);
			builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, "Teams | Management")));
			builder.CloseComponent();
			builder.AddMarkupContent(3, "\r\n\r\n<br>\r\n<br>\r\n<br>\r\n<br>\r\n<br>\r\n\r\n");

			builder.OpenElement(4, "div");
			builder.AddAttribute(5, "class", "container-fluid");
			builder.AddMarkupContent(6, "<div class=\"row heading tiny-margin\"><div class=\"col-md-auto\"><h1 class=\" slide-down\">Team Management</h1></div></div>\r\n\r\n\t");

			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "class", "row");

			// Teams list
			builder.OpenElement(9, "div");
			builder.AddAttribute(10, "class", "col-8");
			builder.AddAttribute(11, "style", "background-color: #000;");
			builder.AddMarkupContent(12, "<div class=\"row heading tiny-margin justify-content-center pt-3\"><div class=\"col-md-auto\"><h1 style=\"font-size: 20px;\" class=\" slide-down\">Teams List</h1></div></div>");

			// The filter checkboxes render only for managers, since only the manager branch of
			// GetTeamsIManage reads showAllTeams and showOnlyMyTeams.
			if (isManager)
			{
				builder.OpenElement(13, "div");
				builder.AddAttribute(14, "class", "row justify-content-center text-center");

				builder.OpenElement(15, "div");
				builder.AddAttribute(16, "class", "input-group mb-3");
				builder.OpenElement(17, "div");
				builder.AddAttribute(18, "class", "input-group-text bg-dark text-white");
				builder.OpenComponent<InputCheckbox>(19);
				builder.AddComponentParameter(20, "class", "form-check-input mt-0 me-2");
				builder.AddComponentParameter(21, "type", "checkbox");
				builder.AddComponentParameter(22, "aria-label", "Checkbox for following text input");
				builder.AddComponentParameter(23, "Value", showAllTeams);
				// Value, ValueChanged and ValueExpression together do by hand what @bind-Value
				// would do. The callback stores the new value and immediately refetches, so the
				// table follows the filter without a separate button.
				builder.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<bool>(this, async value =>
				{
					showAllTeams = value;
					await GetTeamsIManage();
				}));
				// Input components require ValueExpression and throw at render without it; it
				// identifies the bound field.
				builder.AddComponentParameter(25, "ValueExpression", (Expression<Func<bool>>)(() => showAllTeams));
				builder.CloseComponent();
				builder.AddMarkupContent(26, "Show All Events\r\n\t\t\t\t\t\t");
				builder.CloseElement();
				builder.CloseElement();
				builder.AddMarkupContent(27, "\r\n\r\n\t\t\t\t\t");

				builder.OpenElement(28, "div");
				builder.AddAttribute(29, "class", "input-group mb-3");
				builder.OpenElement(30, "div");
				builder.AddAttribute(31, "class", "input-group-text bg-dark text-white");
				builder.OpenComponent<InputCheckbox>(32);
				builder.AddComponentParameter(33, "class", "form-check-input mt-0 me-2");
				builder.AddComponentParameter(34, "type", "checkbox");
				builder.AddComponentParameter(35, "aria-label", "Checkbox for following text input");
				builder.AddComponentParameter(36, "Value", showOnlyMyTeams);
				builder.AddComponentParameter(37, "ValueChanged", EventCallback.Factory.Create<bool>(this, async value =>
				{
					showOnlyMyTeams = value;
					await GetTeamsIManage();
				}));
				builder.AddComponentParameter(38, "ValueExpression", (Expression<Func<bool>>)(() => showOnlyMyTeams));
				builder.CloseComponent();
				builder.AddMarkupContent(39, " Show Only My Teams\r\n\t\t\t\t\t\t");
				builder.CloseElement();
				builder.CloseElement();

				builder.CloseElement();
			}

			// The column set depends on isManager, which adds Confirmed and Created. The header
			// here and the row cells below must use the same condition, or the columns misalign.
			builder.OpenElement(40, "div");
			builder.AddAttribute(41, "class", "col-12");
			builder.OpenElement(42, "table");
			builder.AddAttribute(43, "class", "table table-dark table-hover");

			builder.OpenElement(44, "thead");
			builder.AddAttribute(45, "style", "color: #fff; font-size: 16px; background-color: #333;");
			builder.OpenElement(46, "tr");
			builder.AddMarkupContent(47, "<th scope=\"col\">Name</th>\r\n\t\t\t\t\t\t\t");
			builder.AddMarkupContent(48, "<th scope=\"col\">Event</th>\r\n\t\t\t\t\t\t\t");
			builder.AddMarkupContent(49, "<th scope=\"col\">Event Date</th>\r\n\t\t\t\t\t\t\t");
			builder.AddMarkupContent(50, "<th scope=\"col\">Member Count</th>");
			if (isManager)
			{
				builder.AddMarkupContent(51, "<th scope=\"col\">Confirmed</th>\r\n\t\t\t\t\t\t\t\t");
				builder.AddMarkupContent(52, "<th scope=\"col\">Created</th>");
			}
			builder.AddMarkupContent(53, "<th scope=\"col\">Controls</th>");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(54, "\r\n\t\t\t\t\t");

			builder.OpenElement(55, "tbody");
			builder.AddAttribute(56, "class", "table-group-divider");
			// teams is null before the first load completes, which renders an empty tbody.
			if (teams != null)
			{
				foreach (var team in teams)
				{
					// Teams that lack Event or Members are skipped rather than rendered, because
					// the cells below dereference both without checks.
					if (team == null || team.Event == null || team.Members == null)
					{
						continue;
					}

					builder.OpenElement(57, "tr");
					builder.AddAttribute(58, "class", "align-middle");
					builder.AddAttribute(59, "style", "color: #fff; border-block-color: #000; font-size: 16px; background-color: #555;");

					builder.OpenElement(60, "td");
					builder.AddContent(61, team.Name);
					builder.CloseElement();
					builder.AddMarkupContent(62, "\r\n\t\t\t\t\t\t\t\t\t\t");

					builder.OpenElement(63, "td");
					builder.AddContent(64, team.Event.Name);
					builder.CloseElement();
					builder.AddMarkupContent(65, "\r\n\t\t\t\t\t\t\t\t\t\t");

					builder.OpenElement(66, "td");
					// Date and time use the short patterns of the current culture.
					builder.AddContent(67, team.Event.StartDateTime.ToShortDateString());
					builder.AddContent(68, " ");
					builder.AddContent(69, team.Event.StartDateTime.ToShortTimeString());
					builder.CloseElement();
					builder.AddMarkupContent(70, "\r\n\t\t\t\t\t\t\t\t\t\t");

					builder.OpenElement(71, "td");
					// Member Count counts only members who have accepted their invite. Example: 4
					// members with 3 accepted shows 3.
					builder.AddContent(72, team.Members.Count(x => x.AcceptedInvite));
					builder.CloseElement();

					if (isManager)
					{
						builder.OpenElement(73, "td");
						// Shows the latest member confirmation time stored by GetTeamsIManage. The
						// cell is empty for teams that are not fully confirmed or when the user is
						// not a manager.
						builder.AddContent(74, teamConfirmations.ContainsKey(team.Id)
							? teamConfirmations[team.Id].ToShortDateString() + " " + teamConfirmations[team.Id].ToShortTimeString()
							: "");
						builder.CloseElement();
						builder.AddMarkupContent(75, "\r\n\t\t\t\t\t\t\t\t\t\t\t");

						builder.OpenElement(76, "td");
						builder.AddContent(77, team.CreatedDateTime.ToShortDateString());
						builder.AddContent(78, " ");
						builder.AddContent(79, team.CreatedDateTime.ToShortTimeString());
						builder.CloseElement();
					}

					builder.OpenElement(80, "td");
					builder.AddAttribute(81, "class", "d-flex align-items-center justify-content-start");

					builder.OpenElement(82, "button");
					builder.AddAttribute(83, "class", "btn btn-primary px-3 mx-1 my-1 rounded-5 col-auto");
					// Each lambda captures its own iteration's team, so every row's Edit and
					// Delete buttons act on that row's Team object.
					builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnEdit(team)));
					builder.AddContent(85, "Edit");
					builder.CloseElement();
					builder.AddMarkupContent(86, "\r\n\t\t\t\t\t\t\t\t\t\t\t");

					builder.OpenElement(87, "button");
					builder.AddAttribute(88, "class", "btn btn-red px-3 mx-1 my-1 rounded-5 col-auto");
					builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnDelete(team)));
					builder.AddContent(90, "Delete");
					builder.CloseElement();

					builder.CloseElement();
					builder.CloseElement();
				}
			}
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(91, "\r\n\r\n\r\n\t\t\r\n\t\t");

			// Add / edit team
			builder.OpenElement(92, "div");
			builder.AddAttribute(93, "class", "col-4");
			builder.AddAttribute(94, "style", "background-color: #222;");

			builder.OpenElement(95, "div");
			builder.AddAttribute(96, "class", "row heading tiny-margin justify-content-center pt-3");
			builder.OpenElement(97, "div");
			builder.AddAttribute(98, "class", "col-md-auto");
			builder.OpenElement(99, "h1");
			builder.AddAttribute(100, "style", "font-size: 20px;");
			builder.AddAttribute(101, "class", " slide-down");
			builder.AddContent(102, addEditHeaderText);
			builder.AddContent(103, " Team");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(104, "\r\n\r\n\t\t\t\r\n\t\t\t");

			builder.OpenElement(105, "div");
			builder.AddAttribute(106, "class", "row justify-content-start ps-3 pb-5");

			builder.OpenElement(107, "div");
			builder.AddAttribute(108, "class", "col-12 py-1 px-3");
			builder.AddAttribute(109, "style", "background-color: #171717;");

			// Id
			builder.OpenElement(110, "div");
			builder.AddAttribute(111, "class", "row justify-content-start pt-3");
			builder.AddMarkupContent(112, "<div class=\"col-2 pt-1\"><p>Id:</p></div>\r\n\r\n\t\t\t\t\t\t");
			builder.OpenElement(113, "div");
			builder.AddAttribute(114, "class", "col-10");
			builder.OpenElement(115, "input");
			builder.AddAttribute(116, "class", "form-control bg-dark text-light border-0");
			builder.AddAttribute(117, "style", "text-align: center;");
			builder.AddAttribute(118, "type", "text");
			// The Id is shown uppercase and read-only. It is never edited here; in add mode it
			// shows whatever Id the new Team carries.
			builder.AddAttribute(119, "value", teamItem.Id.ToString().ToUpper());
			builder.AddAttribute(120, "disabled");
			builder.AddAttribute(121, "readonly");
			builder.CloseElement();
			builder.AddMarkupContent(122, "\r\n\t\t\t\t\t\t\t<br>");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(123, "\r\n\t\t\t\t\t<br>\r\n\r\n\t\t\t\t\t\r\n\t\t\t\t\t");

			// Name
			builder.OpenElement(124, "div");
			builder.AddAttribute(125, "class", "row justify-content-start pt-3");
			builder.AddMarkupContent(126, "<div class=\"col-2 pt-1\"><p>Name:</p></div>\r\n\r\n\t\t\t\t\t\t");
			builder.OpenElement(127, "div");
			builder.AddAttribute(128, "class", "col-10");
			builder.OpenComponent<InputText>(129);
			builder.AddComponentParameter(130, "type", "text");
			builder.AddComponentParameter(131, "class", "form-control");
			builder.AddComponentParameter(132, "id", "");
			builder.AddComponentParameter(133, "placeholder", "Team Name");
			// maxlength passes through to the rendered input, so the browser stops the name at 15
			// characters; nothing in this class checks the length again.
			builder.AddComponentParameter(134, "maxlength", "15");
			builder.AddComponentParameter(135, "Value", teamItem.Name);
			// Name and Description write straight into teamItem, which in edit mode is the listed
			// Team itself.
			builder.AddComponentParameter(136, "ValueChanged", EventCallback.Factory.Create<string>(this, value => teamItem.Name = value));
			builder.AddComponentParameter(137, "ValueExpression", (Expression<Func<string>>)(() => teamItem.Name));
			builder.CloseComponent();
			builder.AddMarkupContent(138, "\r\n\t\t\t\t\t\t\t<br>");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(139, "\r\n\t\t\t\t\t<br>\r\n\r\n\t\t\t\t\t\r\n\t\t\t\t\t");

			// Event
			builder.OpenElement(140, "div");
			builder.AddAttribute(141, "class", "row justify-content-start");
			builder.AddMarkupContent(142, "<div class=\"col-2 pt-1\"><p>Event:</p></div>\r\n\r\n\t\t\t\t\t\t");
			builder.OpenElement(143, "div");
			builder.AddAttribute(144, "class", "col-10");
			builder.OpenElement(145, "select");
			builder.AddAttribute(146, "class", "form-select");
			// The select shows the Id of teamItem.Event. Changes come back only through
			// OnEventChanged, not through two-way binding.
			builder.AddAttribute(147, "value", teamItem.Event?.Id);
			builder.AddAttribute(148, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnEventChanged));
			builder.OpenElement(149, "option");
			// This placeholder option sends an empty string, which OnEventChanged turns into an
			// empty Event rather than null.
			builder.AddAttribute(150, "value");
			builder.AddContent(151, "Select an event");
			builder.CloseElement();
			if (events != null)
			{
				foreach (var evt in events)
				{
					builder.OpenElement(152, "option");
					// The option value is the event's Guid, which OnEventChanged parses back and
					// looks up in events.
					builder.AddAttribute(153, "value", evt.Id);
					builder.AddContent(154, evt.StartDateTime.ToShortDateString());
					builder.AddContent(155, " - ");
					builder.AddContent(156, evt.Name);
					builder.CloseElement();
				}
			}
			builder.CloseElement();
			builder.AddMarkupContent(157, "\r\n\t\t\t\t\t\t\t<br>");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(158, "\r\n\t\t\t\t\t<br>\r\n\r\n\t\t\t\t\t\r\n\t\t\t\t\t");

			// Description
			builder.OpenElement(159, "div");
			builder.AddAttribute(160, "class", "row justify-content-start");
			builder.AddMarkupContent(161, "<div class=\"col-2 pt-1\"><p>Description:</p></div>\r\n\r\n\t\t\t\t\t\t");
			builder.OpenElement(162, "div");
			builder.AddAttribute(163, "class", "col-10");
			builder.OpenComponent<InputTextArea>(164);
			builder.AddComponentParameter(165, "type", "text");
			builder.AddComponentParameter(166, "class", "form-control");
			builder.AddComponentParameter(167, "id", "");
			builder.AddComponentParameter(168, "placeholder", "Event Type Description");
			builder.AddComponentParameter(169, "Value", teamItem.Description);
			builder.AddComponentParameter(170, "ValueChanged", EventCallback.Factory.Create<string>(this, value => teamItem.Description = value));
			builder.AddComponentParameter(171, "ValueExpression", (Expression<Func<string>>)(() => teamItem.Description));
			builder.CloseComponent();
			builder.AddMarkupContent(172, "\r\n\t\t\t\t\t\t\t<br>");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(173, "\r\n\r\n\t\t\t\t\t<br>\r\n\r\n\t\t\t\t\t");

			// Event rules
			builder.OpenElement(174, "div");
			builder.AddAttribute(175, "class", "col-12");
			builder.AddAttribute(176, "style", "background-color: #222;");
			builder.OpenComponent<EventRules>(177);
			// EventRules receives teamItem.Event, so the rules shown follow the dropdown choice
			// and re-render when OnEventChanged replaces it.
			builder.AddComponentParameter(178, "Event", teamItem.Event);
			builder.CloseComponent();
			builder.AddMarkupContent(179, "\r\n\r\n\t\t\t\t\t\t<br><br>");
			builder.CloseElement();
			builder.AddMarkupContent(180, "\r\n\r\n\t\t\t\t\t");
			builder.AddMarkupContent(181, "<p> By creating a team below you acknowledge that you have read and agree to abide by the rules in the sections above.</p>\r\n\r\n\t\t\t\t\t\r\n\t\t\t\t\t");

			// Save / cancel
			builder.OpenElement(182, "div");
			builder.AddAttribute(183, "class", "row justify-content-center");
			builder.OpenElement(184, "button");
			builder.AddAttribute(185, "class", "btn btn-primary px-4 mx-4 my-3 rounded-5 col-auto");
			// OnSave decides between PATCH and POST from isEdit.
			builder.AddAttribute(186, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSave));
			builder.AddContent(187, addEditButtonText);
			builder.CloseElement();
			if (isEdit)
			{
				builder.OpenElement(188, "button");
				builder.AddAttribute(189, "class", "btn btn-primary px-4 mx-4 my-3 rounded-5 col-auto");
				builder.AddAttribute(190, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
				builder.AddContent(191, "Cancel");
				builder.CloseElement();
			}
			builder.CloseElement();

			builder.CloseElement();

			// Team members
			if (isEdit)
			{
				// The members panel exists only in edit mode, because adding members needs a saved
				// team Id.
				builder.OpenElement(192, "div");
				builder.AddAttribute(193, "class", "col-12 py-1 px-3");
				builder.AddAttribute(194, "style", "background-color: #171717;");
				builder.AddMarkupContent(195, "<div class=\"row heading tiny-margin justify-content-center pt-3\"><div class=\"col-md-auto\"><h1 style=\"font-size: 16px;\" class=\" slide-down\">TEAM <span class=\"colored\">MEMBERS</span></h1></div></div>\r\n\r\n\t\t\t\t\t\t");

				builder.OpenElement(196, "table");
				builder.AddAttribute(197, "class", "table table-dark table-hover");
				builder.AddMarkupContent(198, "<thead style=\"color: #fff; font-size: 16px; background-color: #333;\"><tr><th scope=\"col\">Member Name</th>\r\n\t\t\t\t\t\t\t\t\t<th scope=\"col\">Role</th>\r\n\t\t\t\t\t\t\t\t\t<th scope=\"col\">Accepted</th>\r\n\t\t\t\t\t\t\t\t\t<th scope=\"col\">Controls</th></tr></thead>\r\n\r\n\t\t\t\t\t\t\t");

				builder.OpenElement(199, "tbody");
				builder.AddAttribute(200, "class", "table-group-divider");
				// Rows come from teamMembers, which OnEdit, RemoveMember and AddNewMember point at
				// the edited team's Members list. Members without a loaded Account are skipped
				// because every cell reads it.
				if (teamMembers != null && teamMembers.Count > 0)
				{
					foreach (var member in teamMembers)
					{
						if (member.Account == null)
						{
							continue;
						}

						builder.OpenElement(201, "tr");
						builder.AddAttribute(202, "class", "align-middle");
						builder.AddAttribute(203, "style", "color: #fff; border-block-color: #000; font-size: 14px; background-color: #555;");

						builder.OpenElement(204, "td");
						builder.OpenElement(205, "img");
						// The icon source comes from the account's streaming platform and is shown
						// before the platform username.
						builder.AddAttribute(206, "src", Utils.GetStreamingPlatformIcon(member.Account.StreamingPlatform));
						builder.AddAttribute(207, "style", "height:12px");
						builder.CloseElement();
						builder.AddContent(208, " ");
						builder.AddContent(209, member.Account.PlatformUsername);
						builder.CloseElement();
						builder.AddMarkupContent(210, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t");

						builder.OpenElement(211, "td");
						builder.AddContent(212, member.TeamMemberType);
						builder.CloseElement();
						builder.AddMarkupContent(213, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t");

						builder.OpenElement(214, "td");
						builder.AddContent(215, member.AcceptedInvite ? "Yes" : "No");
						builder.CloseElement();
						builder.AddMarkupContent(216, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t");

						builder.OpenElement(217, "td");
						builder.OpenElement(218, "div");
						builder.AddAttribute(219, "class", "row justify-content-start");

						// The captain cannot be removed
						if (currentUser != null && currentUser.Id != member.Account.Id && member.TeamMemberType != TeamMemberTypeEnum.Captain)
						{
							// Remove appears for anyone except the signed-in user and never for a
							// Captain, so users cannot remove themselves and the captain stays on
							// the team.
							builder.OpenElement(220, "button");
							builder.AddAttribute(221, "class", "btn btn-red px-3 mx-1 my-1 rounded-5 col-auto");
							builder.AddAttribute(222, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveMember(member)));
							builder.AddContent(223, "Remove");
							builder.CloseElement();
						}

						// Substitutes can be promoted while the team has fewer players than the event requires
						if (member.AcceptedInvite && member.TeamMemberType == TeamMemberTypeEnum.Substitute && currentUser?.Id != member.Account?.Id)
						{
							// playerCount counts the Normal and Captain entries in
							// teamItem.Members, including invites not yet accepted. It is a
							// nullable int, and comparing it with a null minimum yields false, so
							// Promote stays hidden when the event type or its minimum is unknown.
							// Example: a minimum of 5 with 4 counted players shows Promote; with 5
							// it does not.
							var playerCount = teamItem?.Members?.Count(x => x?.TeamMemberType == TeamMemberTypeEnum.Normal || x?.TeamMemberType == TeamMemberTypeEnum.Captain);
							if (playerCount < teamItem?.Event?.EventType?.MinNumberOfPlayersPerTeam)
							{
								builder.OpenElement(224, "button");
								builder.AddAttribute(225, "class", "btn btn-red px-3 mx-1 my-1 rounded-5 col-auto");
								builder.AddAttribute(226, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PromoteMember(member)));
								builder.AddContent(227, "Promote");
								builder.CloseElement();
							}
						}

						// Demote and Make Captain appear only for accepted Normal members other
						// than the signed-in user; a Substitute must go through Promote first.
						if (member.AcceptedInvite && member.TeamMemberType == TeamMemberTypeEnum.Normal && currentUser.Id != member.Account.Id)
						{
							builder.OpenElement(228, "button");
							builder.AddAttribute(229, "class", "btn btn-red px-3 mx-1 my-1 rounded-5 col-auto");
							builder.AddAttribute(230, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DemoteMember(member)));
							builder.AddContent(231, "Demote");
							builder.CloseElement();
							builder.AddMarkupContent(232, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t");
							builder.OpenElement(233, "button");
							builder.AddAttribute(234, "class", "btn btn-red px-3 mx-1 my-1 rounded-5 col-auto");
							builder.AddAttribute(235, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MakeCaptain(member)));
							builder.AddContent(236, "Make Captain");
							builder.CloseElement();
						}

						builder.CloseElement();
						builder.CloseElement();
						builder.CloseElement();
					}
				}
				builder.CloseElement();
				builder.CloseElement();
				builder.AddMarkupContent(237, "\r\n\r\n\t\t\t\t\t\t\r\n\t\t\t\t\t\t");

				// Add member
				builder.OpenElement(238, "div");
				builder.AddAttribute(239, "class", "row justify-content-start");
				builder.OpenElement(240, "div");
				builder.AddAttribute(241, "class", "col-12");
				builder.OpenComponent<AccountSearch>(242);
				// AccountSearch reports the chosen account through AccountIdChanged and its typed
				// text through ValueChanged. AddNewMember reads newMemberId and treats Guid.Empty
				// as no choice.
				builder.AddComponentParameter(243, "AccountId", newMemberId);
				builder.AddComponentParameter(244, "AccountIdChanged", EventCallback.Factory.Create<Guid>(this, value => newMemberId = value));
				builder.AddComponentParameter(245, "Value", newMemberName);
				builder.AddComponentParameter(246, "ValueChanged", EventCallback.Factory.Create<string>(this, value => newMemberName = value));
				builder.CloseComponent();
				builder.AddContent(247, " ");
				builder.OpenElement(248, "button");
				builder.AddAttribute(249, "class", "btn btn-primary px-3 mx-1 my-1 rounded-5 col-auto");
				builder.AddAttribute(250, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNewMember));
				builder.AddContent(251, "Add");
				builder.CloseElement();
				builder.AddMarkupContent(252, "\r\n\t\t\t\t\t\t\t\t<br>");
				builder.CloseElement();
				builder.CloseElement();
				builder.AddMarkupContent(253, "\r\n\t\t\t\t\t\t<br>");

				builder.CloseElement();
			}

			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// Loads the teams table. Managers fetch every team or only teams with upcoming events.
		/// They then gather registrations for each distinct event to compute confirmation times,
		/// sort the list, and optionally keep only their own teams. Other users fetch just the
		/// teams they own that have an upcoming event. Exceptions are only written to the console,
		/// so a failure partway leaves teams as it stood at that point and skips the re-render.
		/// </summary>
		private async Task GetTeamsIManage()
		{
			try
			{
				// Fetch all teams the current user has permission to manage
				if (currentUser != null && (currentUser.Role == AccountPermissionRolesEnum.Admin || currentUser.Role == AccountPermissionRolesEnum.Scorekeeper))
				{
					// A null response from either endpoint keeps the previous list instead of
					// clearing it.
					if (showAllTeams)
					{
						// Fetch teams of all events
						var list = await Http.GetFromJsonAsync<List<Team>>("/Team/allevents");
						if (list != null)
						{
							teams = list;
						}
					}
					else
					{
						// Fetch teams that have upcoming events
						var list = await Http.GetFromJsonAsync<List<Team>>("/Team/upcomingevents");
						if (list != null)
						{
							teams = list;
						}
					}

					// Check if there are any teams in the list
					if (teams != null && teams.Count > 0)
					{
						// Get the distinct events of the teams
						var eventIds = teams.Where(x => x.Event != null).Select(x => x.Event?.Id).Distinct().ToList();
						// Both collections are cleared before rebuilding. Without this, repeated
						// loads would duplicate registrations, and teamConfirmations.Add would
						// throw on a team Id that is already present.
						eventRegistrations.Clear();
						teamConfirmations.Clear();

						foreach (var evtId in eventIds)
						{
							// Fetch event registrations for the event
							var list = await Http.GetFromJsonAsync<List<EventRegistrationDTO>>($"EventRegistration/event/{evtId}");
							// Registrations from all events pile into one list; the filters below
							// pick out each event by EventId.
							if (list != null)
							{
								eventRegistrations.AddRange(list);
							}
						}

						// Iterate over each team to process confirmations
						foreach (var evtId in eventIds)
						{
							// Each team is checked only on the pass for its own event Id, so it
							// enters teamConfirmations at most once. A team qualifies only when
							// its accepted Captain and Normal members number exactly the event
							// type's minimum, and the same number of confirmed registrations for
							// that event belong to those members. Example: with a minimum of 3 and
							// accepted players A, B and C all confirmed, the team is confirmed; 2
							// or 4 players never are.
							foreach (var team in teams)
							{
								// Get team members
								var members = team.Members?.Where(x => x.AcceptedInvite && (x.TeamMemberType == TeamMemberTypeEnum.Captain || x.TeamMemberType == TeamMemberTypeEnum.Normal)).ToList();

								// Check if the number of team members matches the event's minimum requirement
								if (members != null && team?.Event?.EventType?.MinNumberOfPlayersPerTeam != null && team.Event.Id == evtId && members.Count == team.Event.EventType.MinNumberOfPlayersPerTeam)
								{
									// Step 1: Filter event registrations to only include confirmed ones for the event
									var confirmedRegistrations = eventRegistrations
										.Where(x => x.IsConfirmed && x.EventId == evtId)
										.ToList();

									// Step 2: Filter registrations to only include those for users who are team members
									var confirmedUserRegistrations = confirmedRegistrations
										.Where(x => members.Any(y => y.AccountId == x.AccountId))
										.ToList();

									// Step 3: If all team members have confirmed, mark the team as confirmed
									if (confirmedUserRegistrations.Count == members.Count)
									{
										// Step 3a: Ensure all registrations have valid confirmation timestamps
										confirmedUserRegistrations.ForEach(x =>
										{
											// A confirmed registration with no recorded time takes
											// the event's start time, so the Max below always has
											// a value. This writes into the shared
											// eventRegistrations entries.
											if (!x.UserConfirmationDateTime.HasValue)
											{
												// Example: confirmations at 10:00 and 11:30 plus one
												// missing, for an event starting at 18:00, give the
												// team a confirmation time of 18:00 once Max runs.
												x.UserConfirmationDateTime = team.Event.StartDateTime;
											}
										});

										// Step 3b: Get the latest confirmation date-time from the registrations
										var confirmedTime = confirmedUserRegistrations.Max(x => x.UserConfirmationDateTime!.Value);

										// Step 3c: Store the confirmation timestamp
										teamConfirmations.Add(team.Id, confirmedTime);
									}
								}
							}
						}

						// Step 4: Sort teams by event date and confirmation timestamp
						teams = teams.OrderByDescending(x => x.Event.StartDateTime)
									 .ThenBy(team =>
									 {
										 // Safely extract the confirmation timestamp for sorting, default to DateTime.MinValue if not found
										 var isConfirmed = teamConfirmations.TryGetValue(team.Id, out var confirmedTime);
										 // Teams sort by latest event start first. Within the same
										 // start time, unconfirmed teams get DateTime.MinValue and
										 // so come before confirmed ones, which follow in order of
										 // confirmation time.
										 return isConfirmed ? confirmedTime : DateTime.MinValue;
									 })
									 .ToList();
					}

					// Ensure the teams list is not null
					if (teams == null)
					{
						// An empty list lets the owner filter and the table run without null
						// checks.
						teams = new List<Team>();
					}

					// If showing only the current user's teams
					if (showOnlyMyTeams)
					{
						// The owner filter narrows teams in place, but the next load refetches
						// from the server, so unticking the box brings the other teams back.
						teams = teams.Where(x => x.TeamOwner.Id == currentUser.Id).ToList();
					}
				}
				else
				{
					// Fetch teams you own
					teams = await Http.GetFromJsonAsync<List<Team>>("/Team/owned/upcomingevent");

					// A null response becomes an empty list, so the table shows no rows.
					if (teams == null)
					{
						teams = new List<Team>();
					}
				}

				// Update the component state
				StateHasChanged();
			}
			catch (Exception ex)
			{
				// The error goes only to the console; the user sees the previous or empty table.
				Console.WriteLine("Unable to get list of teams you manage. " + ex.Message);
			}
		}

		/// <summary>
		/// Fills the event dropdown. It reads CacheService first and falls back to HTTP; a fetched
		/// list is cached for ten minutes under the same path it was requested from, so new events
		/// can take that long to appear.
		/// </summary>
		private async Task GetUpcomingEvents()
		{
			try
			{
				events = await cacheService.GetCacheItemAsync<List<Event>>("Event/upcoming/team");

				if (events == null)
				{
					events = await Http.GetFromJsonAsync<List<Event>>("Event/upcoming/team");

					if (events != null)
					{
						// Only a non-null response is cached, so a null result is fetched again on
						// the next visit.
						await cacheService.SetCacheItemAsync<List<Event>>("Event/upcoming/team", events, TimeSpan.FromMinutes(10));
					}
				}

				StateHasChanged();
			}
			catch (Exception ex)
			{
				Console.WriteLine("Unable to get list of events. " + ex.Message);
			}
		}

		/// <summary>
		/// Replaces teamItem.Event when the dropdown changes. A non-empty value is parsed as a Guid
		/// and looked up in events; the placeholder's empty value sets an empty Event instead of
		/// null.
		/// </summary>
		private void OnEventChanged(ChangeEventArgs e)
		{
			if (!string.IsNullOrEmpty(e.Value?.ToString()))
			{
				// Get selected event
				var eventId = Guid.Parse(e.Value.ToString());
				// FirstOrDefault returns null when the Id is no longer in events, which leaves
				// teamItem.Event null.
				teamItem.Event = events.FirstOrDefault(g => g.Id == eventId);
			}
			else
			{
				teamItem.Event = new Event();
			}

			StateHasChanged();
		}

		/// <summary>
		/// Switches the form to edit mode on the row's own Team object, not a copy, so edits in the
		/// form show in the table at once, until CancelEdit reloads the list.
		/// </summary>
		private async void OnEdit(Team teamItem)
		{
			this.isEdit = true;
			this.teamItem = teamItem;

			addEditButtonText = "Edit Team";
			addEditHeaderText = "Edit";

			// An empty list keeps the members table rendering without rows when the team has no
			// members.
			if (teamItem.Members != null && teamItem.Members.Count > 0)
			{
				teamMembers = teamItem.Members;
			}
			else
			{
				teamMembers = new List<TeamMember>();
			}

			StateHasChanged();
		}

		/// <summary>
		/// Returns to add mode with a fresh Team and reloads the teams list. It is async void, so
		/// callers such as OnSave, OnDelete and MakeCaptain go on without waiting for the reload.
		/// </summary>
		private async void CancelEdit()
		{
			// Reset to add mode
			this.isEdit = false;
			addEditButtonText = "Add Team";
			addEditHeaderText = "Add";

			// Clear model
			teamItem = new Team();

			// The reload replaces the list objects with server data, which drops unsaved edits
			// that the form made to a listed Team.
			await GetTeamsIManage();

			StateHasChanged();

		}

		/// <summary>
		/// Asks for confirmation with the browser's confirm dialog, then deletes the team's members
		/// and, only if that succeeds, the team itself. A failure at either step, or an exception,
		/// shows an alert with the status reason and any response body.
		/// </summary>
		private async void OnDelete(Team teamItem)
		{
			var confirm = await jsr.InvokeAsync<bool>("confirm", "Are you sure you want to disband the team: '" + teamItem.Name + "'?");

			if (confirm)
			{
				// The form model becomes the team being deleted until CancelEdit replaces it after
				// a successful delete.
				this.teamItem = teamItem;

				try
				{
					// Remove the members first, then the team itself
					var result = await Http.DeleteAsync($"team/{teamItem.Id}/members");

					if (result.IsSuccessStatusCode)
					{
						// This is reached only after the members delete succeeded, so a team is
						// never deleted while its member removal failed.
						result = await Http.DeleteAsync($"team/{teamItem.Id}");
						if (result.IsSuccessStatusCode)
						{
							CancelEdit();
						}
						else
						{
							Console.WriteLine("Error: " + result.ReasonPhrase);
							string errorMessage = await result.Content.ReadAsStringAsync();
							await jsr.InvokeVoidAsync("alert", "There was a problem disbanding team: '" + teamItem.Name + "'.  Error: " + result.ReasonPhrase + ", " + errorMessage);
						}

					}
					else
					{
						Console.WriteLine("Error: " + result.ReasonPhrase);
						string errorMessage = await result.Content.ReadAsStringAsync();
						await jsr.InvokeVoidAsync("alert", "There was a problem disbanding team: '" + teamItem.Name + "'.  Error: " + result.ReasonPhrase + ", " + errorMessage);
					}

				}
				catch (Exception ex)
				{
					await jsr.InvokeVoidAsync("alert", "There was a problem disbanding team: '" + teamItem.Name + "'.  Error: " + ex.Message);
				}
			}
		}


		/// <summary>
		/// Order matters here. currentUser must be loaded before GetTeamsIManage, because with a
		/// null user the manager branch is skipped and only owned teams are fetched. Exceptions
		/// from the account fetch are not caught in this method.
		/// </summary>
		protected override async Task OnInitializedAsync()
		{
			// Get current user
			currentUser = await cacheService.GetCacheItemAsync<Account>("/Account/me");

			if (currentUser == null)
			{
				// On a cache miss the account comes from the API and is cached for ten minutes
				// when present.
				currentUser = await Http.GetFromJsonAsync<Account>("/Account/me");

				if (currentUser != null)
				{
					await cacheService.SetCacheItemAsync<Account>("/Account/me", currentUser, TimeSpan.FromMinutes(10));
				}
			}

			// Events load before teams; the dropdown and the table draw on separate lists, so
			// neither depends on the other.
			await GetUpcomingEvents();

			await GetTeamsIManage();

		}

		/// <summary>
		/// Saves teamItem: in edit mode it sends a PATCH to team, and in add mode a POST with the
		/// signed-in account set as TeamOwner. On success CancelEdit resets the form and reloads;
		/// otherwise an alert shows the status reason and response body.
		/// </summary>
		private async Task OnSave()
		{
			try
			{
				if (isEdit)
				{
					// Edit
					var result = await Http.PatchAsJsonAsync("team", teamItem);

					if (result.IsSuccessStatusCode)
					{
						CancelEdit();
					}
					else
					{
						await jsr.InvokeVoidAsync("alert", "There was a problem editing Team: '" + teamItem.Name + "'.  Error: " + result.ReasonPhrase + ", " + await result.Content.ReadAsStringAsync());
					}
				}
				else
				{
					// Looggedin user is team owner
					teamItem.TeamOwner = currentUser;

					// Add
					var result = await Http.PostAsJsonAsync("team", teamItem);

					if (result.IsSuccessStatusCode)
					{
						// The form model is reset here, and CancelEdit, which also resets it,
						// reloads the list so the new team appears.
						teamItem = new Team();
						CancelEdit();
					}
					else
					{
						await jsr.InvokeVoidAsync("alert", "There was a problem adding Team: '" + teamItem.Name + "'.  Error: " + result.ReasonPhrase + ", " + await result.Content.ReadAsStringAsync());
					}

				}

			}
			catch (Exception ex)
			{
				await jsr.InvokeVoidAsync("alert", "There was a problem saving Team: '" + teamItem.Name + "'.  Error: " + ex.Message);
			}

		}

		/// <summary>
		/// Moves an accepted Substitute up to Normal. The whole member object is sent to the
		/// members PATCH endpoint, addressed by member.TeamId.
		/// </summary>
		private async void PromoteMember(TeamMember member)
		{
			// The type is changed on the member object shown in the table before the request is
			// sent, so the re-render shows the new type without a reload. A failed request sets
			// it back.
			member.TeamMemberType = TeamMemberTypeEnum.Normal;

			try
			{
				var result = await Http.PatchAsJsonAsync("team/" + member.TeamId + "/members", member);
				if (result.IsSuccessStatusCode)
				{
					// Only a re-render follows, since the change was already made on the shown
					// object; the teams list is not reloaded.
					StateHasChanged();
				}
				else
				{
					// Restored to Substitute, the type the Promote button required.
					member.TeamMemberType = TeamMemberTypeEnum.Substitute;
					StateHasChanged();
					await jsr.InvokeVoidAsync("alert", "There was a problem promoting team member: '" + member.Account.PlatformUsername + "'.  Error: " + result.ReasonPhrase + ", " + await result.Content.ReadAsStringAsync());
				}
			}
			catch (Exception ex)
			{
				member.TeamMemberType = TeamMemberTypeEnum.Substitute;
				StateHasChanged();
				await jsr.InvokeVoidAsync("alert", "There was a problem promoting team member: '" + member?.Account?.PlatformUsername + "'.  Error: " + ex.Message);
			}
		}

		/// <summary>
		/// Works like PromoteMember in the opposite direction, on an accepted Normal member.
		/// </summary>
		private async void DemoteMember(TeamMember member)
		{
			// Demotion sets the member back to Substitute through the same member PATCH endpoint
			// used for promotion. A failed request sets it back to Normal.
			member.TeamMemberType = TeamMemberTypeEnum.Substitute;

			try
			{
				var result = await Http.PatchAsJsonAsync("team/" + member.TeamId + "/members", member);
				if (result.IsSuccessStatusCode)
				{
					StateHasChanged();
				}
				else
				{
					// Restored to Normal, the type the Demote button required.
					member.TeamMemberType = TeamMemberTypeEnum.Normal;
					StateHasChanged();
					await jsr.InvokeVoidAsync("alert", "There was a problem demoting team member: '" + member.Account.PlatformUsername + "'.  Error: " + result.ReasonPhrase + ", " + await result.Content.ReadAsStringAsync());
				}
			}
			catch (Exception ex)
			{
				member.TeamMemberType = TeamMemberTypeEnum.Normal;
				StateHasChanged();
				await jsr.InvokeVoidAsync("alert", "There was a problem demoting team member: '" + member?.Account?.PlatformUsername + "'.  Error: " + ex.Message);
			}
		}

		private async void MakeCaptain(TeamMember member)
		{

			// Captaincy is expressed by changing the team owner and patching the team. The
			// member's own TeamMemberType is not changed here. A failed request puts the old
			// owner back, so a later save does not send the change.
			var owner = teamItem.TeamOwner;
			teamItem.TeamOwner = member.Account;

			try
			{
				// The whole teamItem is sent along with the new owner, including any unsaved name
				// or description edits made in the form.
				var result = await Http.PatchAsJsonAsync("team", teamItem);
				if (result.IsSuccessStatusCode)
				{
					// On success the form returns to add mode and the list reloads, which shows
					// the new owner.
					CancelEdit();
				}
				else
				{
					teamItem.TeamOwner = owner;
					await jsr.InvokeVoidAsync("alert", "There was a problem making team member: '" + member?.Account?.PlatformUsername + "' the captain.  Error: " + result.ReasonPhrase + ", " + await result.Content.ReadAsStringAsync());
				}
			}
			catch (Exception ex)
			{
				teamItem.TeamOwner = owner;
				await jsr.InvokeVoidAsync("alert", "There was a problem making team member: '" + member?.Account?.PlatformUsername + "' the captain.  Error: " + ex.Message);
			}
		}

		/// <summary>
		/// Deletes one member, addressed by team Id and account Id. It then reloads the teams and
		/// re-selects the edited team by Id so the members panel shows server data.
		/// </summary>
		private async void RemoveMember(TeamMember member)
		{
			try
			{
				var result = await Http.DeleteAsync($"team/{teamItem.Id}/members/{member.AccountId}");
				if (result.IsSuccessStatusCode)
				{
					await GetTeamsIManage();

					if (teams != null)
					{
						// If the team is no longer in the reloaded list, the form falls back to a
						// new Team.
						teamItem = teams.FirstOrDefault(x => x.Id == teamItem.Id) ?? new Team();

						if (teamItem.Members != null && teamItem.Members.Count > 0)
						{
							teamMembers = teamItem.Members;
						}
					}

					StateHasChanged();
				}
				else
				{
					Console.WriteLine("Error: " + result.ReasonPhrase);
					string errorMessage = await result.Content.ReadAsStringAsync();
					await jsr.InvokeVoidAsync("alert", "There was a problem removing team member: '" + member?.Account?.PlatformUsername + "'.  Error: " + result.ReasonPhrase + ", " + errorMessage);
				}

			}
			catch (Exception ex)
			{
				await jsr.InvokeVoidAsync("alert", "There was a problem removing team member: '" + member?.Account?.PlatformUsername + "'.  Error: " + ex.Message);
			}


		}

		/// <summary>
		/// Set by AccountSearch; Guid.Empty means no account has been chosen yet.
		/// </summary>
		private Guid newMemberId { get; set; }
		/// <summary>
		/// Search text shown in AccountSearch; it is also used to name the account in the exception
		/// alert below.
		/// </summary>
		private string newMemberName { get; set; }

		/// <summary>
		/// Invites the chosen account. It refuses if the account already belongs to a team for this
		/// team's event, then POSTs a new TeamMember carrying only AccountId and TeamId. Next it
		/// posts a notification whose Accept button routes to registration with this team's Id and
		/// whose Decline button calls that member's declineinvite endpoint. Finally it reloads the
		/// teams and re-selects the edited team so the new pending member shows.
		/// </summary>
		private async void AddNewMember()
		{
			try
			{
				// With no account chosen the click does nothing.
				if (newMemberId == Guid.Empty)
				{
					return;
				}

				// Ensure team or team event is not null
				if (teamItem.Event != null)
				{
					// Ensure the member being added is not a member of another team for the same event
					var teamList = await Http.GetFromJsonAsync<List<Team>>("/Team/joined/" + newMemberId);
					// The account's joined teams are fetched, and any team whose event Id equals
					// this team's blocks the invite. Example: if the account is already on a team
					// for the same event, the alert shows and nothing is posted.
					if (teamList != null && teamList.Any(x => x.Event?.Id == teamItem.Event.Id))
					{
						// Player is already a member of another team for the event, so do not add them
						await jsr.InvokeVoidAsync("alert", "Unable to add member to team. The person you are trying to add is already a member of a team for this event.");
						return;
					}
				}
				else
				{
					// A team without an Event cannot be checked for the same-event rule, so the
					// invite is refused.
					await jsr.InvokeVoidAsync("alert", "Unable to add member to team. Team or Team Event is null.");
					return;
				}

				var newTeamMember = new TeamMember();
				newTeamMember.AccountId = newMemberId;
				// The new member is linked by Ids only; the other TeamMember fields keep their
				// defaults.
				newTeamMember.TeamId = teamItem.Id;

				// Add player to the team
				var result = await Http.PostAsJsonAsync("team/" + teamItem.Id + "/members", newTeamMember);

				// Returning on failure means no invite notification goes out for a member record
				// that was never created.
				if (!result.IsSuccessStatusCode)
				{
					Console.WriteLine("Error: " + result.ReasonPhrase);
					string errorMessage = await result.Content.ReadAsStringAsync();
					await jsr.InvokeVoidAsync("alert", "There was a problem adding team member: '" + newTeamMember?.Account?.PlatformUsername + "'.  Error: " + result.ReasonPhrase + ", " + errorMessage);
					return;
				}

				// Send notification to user
				await Http.PostAsJsonAsync("notification", new KickEventsDataTier.DTO.NewNotification
				{
					Message = "You have been invited to join the team: '" + teamItem.Name + "'." + Environment.NewLine + Environment.NewLine +
					"Select an option below to accept or decline the invitation. If you choose to accept the invitation you will be redirected to the event registration page. You must complete the registration to accept the team invite. ",
					ToId = newTeamMember.AccountId,
					ToType = KickEventsDataTier.DTO.NewNotificationToType.User,
					ActionButton1Text = "Accept",
					ActionButton1Method = NotificationButtonMethodType.Route,
					ActionButton1Url = "/register?teamid=" + teamItem.Id + "",
					ActionButton2Text = "Decline",
					ActionButton2Method = NotificationButtonMethodType.Delete,
					ActionButton2Url = "team/" + teamItem.Id + "/members/" + newTeamMember.AccountId + "/declineinvite"
				});

				// Get updated team info
				await GetTeamsIManage();
				// The re-selection by Id picks up the freshly loaded Team object, so later form
				// edits act on current data.
				if (teams != null)
				{
					teamItem = teams.FirstOrDefault(x => x.Id == teamItem.Id) ?? new Team();

					if (teamItem != null && teamItem.Members != null && teamItem.Members.Count > 0)
					{
						teamMembers = teamItem.Members;
					}
					// Clears the search text shown in AccountSearch after the invite.
					newMemberName = string.Empty;
					StateHasChanged();
				}
			}
			catch (Exception ex)
			{
				await jsr.InvokeVoidAsync("alert", "There was a problem adding team member: '" + newMemberName + "'.  Error: " + ex.Message);
			}

		}

	}
}
