/*
 * An admin page for listing, adding, editing and deleting events through an HTTP API, with its
 * markup built by hand in BuildRenderTree. OnInitializedAsync loads game account types, events,
 * event types, tags and videos into fields. The render splits the events into live, upcoming and
 * past tables beside an EditForm bound to the eventItem field. Edit on a table row points
 * eventItem at that row and fetches its staff. Submitting runs OnSave, which PATCHes or POSTs the
 * event and then saves the logo, tags and staff. CancelEdit then resets the form state, and
 * RefreshEventsList reloads the tables.
 */
using KickEventsDataTier.Enum;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using System.Linq.Expressions;
using System.Net.Http.Json;
using KickEventsDataTier.DTO;
using System.Text.Json;
using System.Security.Cryptography;
using Kick_Events.Shared;

namespace Kick_Events.Pages.Admin_Pages
{
    /// <summary>
    /// Only users in the Admin or Gamemaster role may open the page at /Admin/Events.
    /// </summary>
    [Authorize(Roles = "Admin,Gamemaster")]
    [Route("/Admin/Events")]
    public class EventAdmin : ComponentBase
	{
        [Inject]
        private CustomAuthenticationStateProvider authStateProvider { get; set; }
        [Inject]
        private IConfiguration Configuration { get; set; }

        /// <summary>
        /// The API paths used below ("event", "tag/event" and so on) are relative, so they resolve
        /// against this client's base address.
        /// </summary>
        [Inject]
        private HttpClient Http { get; set; }
        [Inject]
        private IJSRuntime jsr { get; set; }
        [Inject]
        private NavigationManager NavigationManager { get; set; }

        /// <summary>
        /// This is the object the form edits. In edit mode it is the same reference as the row in
        /// events, not a copy.
        /// </summary>
        private Event eventItem = new();
		private List<Event> events = new();
		/// <summary>
		/// Set by the component reference capture each time the form renders, and null before that.
		/// OnSave reads its SelectedItems.
		/// </summary>
		private CheckBoxList<Tag> tagCheckboxList;
		/// <summary>
		/// Null until RefreshTagsList succeeds. Each item's Selected flag is the tick state shown
		/// in the tag list; OnEdit sets it and CancelEdit clears it.
		/// </summary>
		private List<SelectableListItemModel<Tag>> tags;
		private List<EventType> eventTypes = new();
		/// <summary>
		/// Filled by LoadFile, posted to "file" by OnSave, and replaced with a new instance by
		/// CancelEdit.
		/// </summary>
		private FileUploadDTO upload = new FileUploadDTO();
		/// <summary>
		/// Passed to EventStaffComponent and sent whole to the replacestaff endpoint on save.
		/// OnEdit replaces it with the selected event's staff.
		/// </summary>
		private List<EventStaffDTO> eventStaff = new();

		private string addEditButtonText = "Add Event";
		private string addEditHeaderText = "Add";
		private string bearer = string.Empty;

		/// <summary>
		/// Picks PATCH over POST in OnSave, and shows the read-only Id row and the Cancel button.
		/// </summary>
		private bool isEdit;

		private List<GameAccountType> gameAccountTypes = new();

		private List<YouTubeVideo> youTubeVideos = new();

		/// <summary>
		/// Sequence numbers here are fixed per call site so the diff can match frames between
		/// renders. Each of the three table calls is wrapped in its own region for that reason.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<PageTitle>(0);
			builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, "Events | Admin")));
			builder.CloseComponent();
			builder.AddMarkupContent(3, "<br><br><br><br><br>");

			builder.OpenElement(4, "div");
			builder.AddAttribute(5, "class", "container-fluid");
			builder.AddMarkupContent(6, "<div class=\"row heading tiny-margin\"><div class=\"col-md-auto\"><h1 class=\"animation-element slide-down\">Events Admin Panel</h1></div></div>");

			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "class", "row");

			//Event lists
			builder.OpenElement(9, "div");
			builder.AddAttribute(10, "class", "col-8");
			builder.AddAttribute(11, "style", "background-color: #000;");

			// RenderEventTable restarts its sequence numbers at 0 on every call. The region gives
			// each of the three calls a separate numbering scope, so their frames don't clash.
			builder.OpenRegion(12);
			// Live means the start time has passed and the event isn't completed. No ordering is
			// applied, so these rows keep the name order set by RefreshEventsList. DateTime.Now is
			// read again on every render, so rows move between tables as time passes.
			RenderEventTable(builder, "Live Event List", "col-12",
				events.Where(x => x.StartDateTime < DateTime.Now && !x.EventCompleted), false, true);
			builder.CloseRegion();

			builder.AddMarkupContent(13, "<br><br>");

			builder.OpenRegion(14);
			// Upcoming ignores the completed flag, so a future event marked completed still shows
			// here. Rows are sorted by start time descending, furthest in the future first. For
			// example, with the time now 12:00, an event at 13:00 lands here whether or not it is
			// completed.
			RenderEventTable(builder, "Upcoming Events List", "col-12 mb-5",
				events.Where(x => x.StartDateTime >= DateTime.Now).OrderByDescending(x => x.StartDateTime), true, true);
			builder.CloseRegion();

			builder.AddMarkupContent(15, "<br><br>");

			builder.OpenRegion(16);
			// Past needs both a passed start time and the completed flag. For example, at 12:00 an
			// event that started at 11:00 and is completed lands here, while the same event not
			// completed stays in the live table.
			RenderEventTable(builder, "Past Events List", "col-12",
				events.Where(x => x.StartDateTime < DateTime.Now && x.EventCompleted).OrderByDescending(x => x.StartDateTime), false, false);
			builder.CloseRegion();

			builder.CloseElement();

			//Add / Edit panel
			builder.OpenElement(17, "div");
			builder.AddAttribute(18, "class", "col-4");
			builder.AddAttribute(19, "style", "background-color: #222;");

			builder.OpenElement(20, "div");
			builder.AddAttribute(21, "class", "row heading tiny-margin justify-content-center pt-3");
			builder.OpenElement(22, "div");
			builder.AddAttribute(23, "class", "col-md-auto");
			builder.OpenElement(24, "h1");
			builder.AddAttribute(25, "style", "font-size: 20px;");
			builder.AddAttribute(26, "class", "animation-element slide-down");
			builder.AddContent(27, addEditHeaderText);
			builder.AddContent(28, " Event");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(29, "div");
			builder.AddAttribute(30, "class", "row justify-content-start ps-3 pb-5");
			builder.OpenElement(31, "div");
			builder.AddAttribute(32, "class", "col-12 py-1 px-3");
			builder.AddAttribute(33, "style", "background-color: #171717;");

			// EditForm calls OnSave only after validation of eventItem passes. The submit comes
			// from the form's first button, which has no type attribute and so acts as a submit
			// button.
			builder.OpenComponent<EditForm>(34);
			builder.AddComponentParameter(35, "Model", eventItem);
			builder.AddComponentParameter(36, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, OnSave));
			// The EditContext argument isn't used. The child content is always the full form built
			// by RenderEventForm.
			builder.AddAttribute(37, "ChildContent", (RenderFragment<EditContext>)(context => RenderEventForm));
			builder.CloseComponent();

			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// Writes a heading and a table of the given events. showDelete adds a Delete button per
		/// row, and showAssign allows the Assign button when the event type also qualifies.
		/// </summary>
		private void RenderEventTable(RenderTreeBuilder builder, string heading, string containerClass, IEnumerable<Event> list, bool showDelete, bool showAssign)
		{
			// The heading text is joined straight into the markup string.
			builder.AddMarkupContent(0, "<div class=\"row heading tiny-margin justify-content-center pt-3\"><div class=\"col-md-auto\"><h1 style=\"font-size: 20px;\" class=\"animation-element slide-down\">" + heading + "</h1></div></div>");

			builder.OpenElement(1, "div");
			builder.AddAttribute(2, "class", containerClass);
			builder.OpenElement(3, "table");
			builder.AddAttribute(4, "class", "table table-dark table-hover");
			builder.AddMarkupContent(5, "<thead style=\"color: #fff; font-size: 20px; background-color: #333;\"><tr><th scope=\"col\">Name</th><th scope=\"col\">Type</th><th scope=\"col\">Date</th><th scope=\"col\">Logo</th><th scope=\"col\">Controls</th></tr></thead>");
			builder.OpenElement(6, "tbody");
			builder.AddAttribute(7, "class", "table-group-divider");

			// Every row reuses the same sequence numbers, and no key is set. The diff therefore
			// matches rows by position when the list changes.
			foreach (Event evt in list)
			{
				builder.OpenElement(8, "tr");
				builder.AddAttribute(9, "class", "align-middle");
				builder.AddAttribute(10, "style", "color: #fff; border-block-color: #000; font-size: 18px; background-color: #555;");

				builder.OpenElement(11, "td");
				builder.AddContent(12, evt.Name);
				builder.CloseElement();

				builder.OpenElement(13, "td");
				// A missing event type is shown as "Live Event", the same label the form's type
				// select uses for its empty option.
				if (evt.EventType == null)
				{
					builder.AddMarkupContent(14, "<span>Live Event</span>");
				}
				else
				{
					builder.AddContent(15, evt.EventType.Name);
				}
				builder.CloseElement();

				builder.OpenElement(16, "td");
				builder.AddContent(17, evt.StartDateTime);
				builder.CloseElement();

				builder.OpenElement(18, "td");
				if (!string.IsNullOrEmpty(evt.EventLogoURL))
				{
					builder.OpenElement(19, "img");
					builder.AddAttribute(20, "src", evt.EventLogoURL);
					builder.AddAttribute(21, "style", "height:50px");
					builder.CloseElement();
				}
				builder.CloseElement();

				builder.OpenElement(22, "td");
				builder.OpenElement(23, "div");
				builder.AddAttribute(24, "class", "row justify-content-start");

				builder.OpenElement(25, "button");
				builder.AddAttribute(26, "class", "btn btn-primary px-4 mx-1 rounded-5 col-auto");
				// The lambda captures the loop variable, which C# scopes per iteration, so each
				// button edits its own row's event.
				builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEdit(evt)));
				builder.AddContent(28, "Edit");
				builder.CloseElement();

				if (showDelete)
				{
					builder.OpenElement(29, "button");
					builder.AddAttribute(30, "class", "btn btn-red px-4 mx-1 rounded-5 col-auto");
					builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDelete(evt)));
					builder.AddContent(32, "Delete");
					builder.CloseElement();
				}

				// Assign appears only for a typed event whose type allows teams and uses the
				// bracket style.
				if (showAssign && evt != null && evt.EventType != null && evt.EventType.AllowTeams && evt.EventType.EventStyle == EventStyleEnum.Brackets)
				{
					builder.OpenElement(33, "button");
					builder.AddAttribute(34, "class", "btn btn-primary px-4 mx-1 rounded-5 col-auto");
					// The team assignment page receives the event's Id in the eventid query
					// parameter.
					builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo($"/LeagueTeamAssignment?eventid={evt.Id}")));
					builder.AddContent(36, "Assign");
					builder.CloseElement();
				}

				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
			}

			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// Builds the body of the add/edit form. Rows for platform and rules are shown only while
		/// an event type is chosen, so OnEventTypeChanged must re-render after a change.
		/// </summary>
		private void RenderEventForm(RenderTreeBuilder builder)
		{
			// Lists the validation messages the surrounding EditForm collects for eventItem.
			builder.OpenComponent<ValidationSummary>(0);
			builder.CloseComponent();

			//Event Id
			if (isEdit)
			{
				// Shows the edited event's Id upper-cased. It is disabled and read-only, so it
				// can't change the Id sent in the PATCH.
				builder.OpenElement(1, "div");
				builder.AddAttribute(2, "class", "row justify-content-start pt-3");
				builder.AddMarkupContent(3, "<div class=\"col-2 pt-1\"><p>Event Id:</p></div>");
				builder.OpenElement(4, "div");
				builder.AddAttribute(5, "class", "col-10");
				builder.OpenElement(6, "input");
				builder.AddAttribute(7, "class", "form-control bg-dark text-light border-0");
				builder.AddAttribute(8, "style", "text-align: center;");
				builder.AddAttribute(9, "type", "text");
				builder.AddAttribute(10, "value", eventItem.Id.ToString().ToUpper());
				builder.AddAttribute(11, "disabled");
				builder.AddAttribute(12, "readonly");
				builder.CloseElement();
				builder.AddMarkupContent(13, "<br>");
				builder.CloseElement();
				builder.CloseElement();
			}

			//Name
			builder.OpenElement(14, "div");
			builder.AddAttribute(15, "class", "row justify-content-start pt-3");
			builder.AddMarkupContent(16, "<div class=\"col-2 pt-1\"><p>Name:</p></div>");
			builder.OpenElement(17, "div");
			builder.AddAttribute(18, "class", "col-10");
			// The Value, ValueChanged and ValueExpression trio is what @bind-Value expands to.
			// ValueExpression lets validation tie messages to eventItem.Name.
			builder.OpenComponent<InputText>(19);
			builder.AddComponentParameter(20, "type", "text");
			builder.AddComponentParameter(21, "class", "form-control");
			builder.AddComponentParameter(22, "placeholder", "Event Name");
			builder.AddComponentParameter(23, "Value", eventItem.Name);
			builder.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<string>(this, value => eventItem.Name = value));
			builder.AddComponentParameter(25, "ValueExpression", (Expression<Func<string>>)(() => eventItem.Name));
			builder.CloseComponent();
			builder.AddMarkupContent(26, "<br>");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(27, "<br>");

			//Logo
			builder.OpenElement(28, "div");
			builder.AddAttribute(29, "class", "row justify-content-start");
			builder.AddMarkupContent(30, "<div class=\"col-2 pt-1\"><p>Logo:</p></div>");
			builder.OpenElement(31, "div");
			builder.AddAttribute(32, "class", "col-10");
			// The file picker has no bound value. The chosen file lives only in the upload field,
			// which LoadFile fills.
			builder.OpenComponent<InputFile>(33);
			builder.AddComponentParameter(34, "type", "text");
			builder.AddComponentParameter(35, "class", "form-control");
			builder.AddComponentParameter(36, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, LoadFile));
			builder.CloseComponent();
			builder.AddMarkupContent(37, "<br>");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(38, "<br>");

			//Description
			builder.OpenElement(39, "div");
			builder.AddAttribute(40, "class", "row justify-content-start");
			builder.AddMarkupContent(41, "<div class=\"col-2 pt-1\"><p>Description:</p></div>");
			builder.OpenElement(42, "div");
			builder.AddAttribute(43, "class", "col-10");
			builder.OpenComponent<InputTextArea>(44);
			builder.AddComponentParameter(45, "type", "text");
			builder.AddComponentParameter(46, "class", "form-control");
			builder.AddComponentParameter(47, "placeholder", "Event Type Description");
			builder.AddComponentParameter(48, "Value", eventItem.Description);
			builder.AddComponentParameter(49, "ValueChanged", EventCallback.Factory.Create<string>(this, value => eventItem.Description = value));
			builder.AddComponentParameter(50, "ValueExpression", (Expression<Func<string>>)(() => eventItem.Description));
			builder.CloseComponent();
			builder.AddMarkupContent(51, "<br>");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(52, "<br>");

			//Type
			builder.OpenElement(53, "div");
			builder.AddAttribute(54, "class", "row justify-content-start");
			builder.AddMarkupContent(55, "<div class=\"col-2 pt-1\"><p>Type:</p></div>");
			builder.OpenElement(56, "div");
			builder.AddAttribute(57, "class", "col-10");
			// A plain select rather than InputSelect, so changes go through OnEventTypeChanged and
			// not through form field tracking. The shown value is the current type's Id, or
			// nothing when there is no type.
			builder.OpenElement(58, "select");
			builder.AddAttribute(59, "class", "form-select");
			builder.AddAttribute(60, "value", eventItem.EventType?.Id);
			builder.AddAttribute(61, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnEventTypeChanged));
			// The empty-valued first option stands for a live event with no type. Picking it makes
			// the Guid parse in OnEventTypeChanged fail, which clears the type.
			builder.OpenElement(62, "option");
			builder.AddAttribute(63, "value");
			builder.AddContent(64, "Live Event");
			builder.CloseElement();
			foreach (EventType type in eventTypes)
			{
				builder.OpenElement(65, "option");
				builder.AddAttribute(66, "value", type.Id);
				builder.AddContent(67, type.Name);
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.AddMarkupContent(68, "<br>");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(69, "<br>");

			//Platform
			if (eventItem.EventType != null)
			{
				// The platform row appears only for a typed event. OnEventTypeChanged clears the
				// platform whenever the type is cleared.
				builder.AddMarkupContent(70, "<a href=\"/Admin/EventTypes\" target=\"_blank\">Edit Event Types in new tab</a><br><br>");
				builder.OpenElement(71, "div");
				builder.AddAttribute(72, "class", "row justify-content-start");
				builder.AddMarkupContent(73, "<div class=\"col-2 pt-1\"><p>Platform:</p></div>");
				builder.OpenElement(74, "div");
				builder.AddAttribute(75, "class", "col-10");
				builder.OpenElement(76, "select");
				builder.AddAttribute(77, "class", "form-select");
				builder.AddAttribute(78, "value", eventItem.GameAccountType?.Id);
				builder.AddAttribute(79, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnGameAccountTypesChanged));
				// An event with no platform shows this empty option, so picking the first platform is a change.
				builder.AddMarkupContent(79, "<option value>--None--</option>");
				foreach (GameAccountType accountType in gameAccountTypes)
				{
					builder.OpenElement(80, "option");
					builder.AddAttribute(81, "value", accountType.Id);
					builder.AddContent(82, accountType.Name);
					builder.CloseElement();
				}
				builder.CloseElement();
				builder.AddMarkupContent(83, "<br>");
				builder.CloseElement();
				builder.CloseElement();
			}

			//Event Start
			builder.OpenElement(84, "div");
			builder.AddAttribute(85, "class", "row justify-content-start");
			builder.AddMarkupContent(86, "<div class=\"col-2 pt-1\"><p>Event Start:</p></div>");
			builder.OpenElement(87, "div");
			builder.AddAttribute(88, "class", "col-10");
			// The date-time-local input binds to StartDateTime. The min attribute is today's date
			// as yyyy-MM-dd, passed through to the input element.
			builder.OpenComponent<InputDate<DateTime>>(89);
			builder.AddComponentParameter(90, "Type", InputDateType.DateTimeLocal);
			builder.AddComponentParameter(91, "min", DateTime.Today.ToString("yyyy-MM-dd"));
			builder.AddComponentParameter(92, "class", "form-control");
			builder.AddComponentParameter(93, "Value", eventItem.StartDateTime);
			builder.AddComponentParameter(94, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, value => eventItem.StartDateTime = value));
			builder.AddComponentParameter(95, "ValueExpression", (Expression<Func<DateTime>>)(() => eventItem.StartDateTime));
			builder.CloseComponent();
			builder.AddMarkupContent(96, "<br>");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(97, "<br>");

			//Rules
			if (eventItem.EventType != null)
			{
				// The rules text is bound only while a type is chosen. Clearing the type hides the
				// box but leaves any text already in EventRules.
				builder.OpenElement(98, "div");
				builder.AddAttribute(99, "class", "row justify-content-start");
				builder.AddMarkupContent(100, "<div class=\"col-2 pt-1\"><p>Rules (HTML):</p></div>");
				builder.OpenElement(101, "div");
				builder.AddAttribute(102, "class", "col-10");
				builder.OpenComponent<InputTextArea>(103);
				builder.AddComponentParameter(104, "type", "text");
				builder.AddComponentParameter(105, "class", "form-control");
				builder.AddComponentParameter(106, "id", "");
				builder.AddComponentParameter(107, "placeholder", "Event Rules");
				builder.AddComponentParameter(108, "Value", eventItem.EventRules);
				builder.AddComponentParameter(109, "ValueChanged", EventCallback.Factory.Create<string>(this, value => eventItem.EventRules = value));
				builder.AddComponentParameter(110, "ValueExpression", (Expression<Func<string>>)(() => eventItem.EventRules));
				builder.CloseComponent();
				builder.AddMarkupContent(111, "<br>");
				builder.CloseElement();
				builder.CloseElement();
			}
			builder.AddMarkupContent(112, "<br>");

			//Tags
			builder.OpenElement(113, "div");
			builder.AddAttribute(114, "class", "row justify-content-start");
			builder.AddMarkupContent(115, "<div class=\"col-2 pt-1\"><p>Tags:</p></div>");
			builder.OpenElement(116, "div");
			builder.AddAttribute(117, "class", "col-10");
			// The tick state shown is held in the Selected flags of the tags list, which OnEdit
			// and CancelEdit set before rendering.
			builder.OpenComponent<CheckBoxList<Tag>>(118);
			builder.AddComponentParameter(119, "AllowSearch", false);
			builder.AddComponentParameter(120, "DisplayPropertyName", "Name");
			builder.AddComponentParameter(121, "SourceList", tags);
			// Keeps a reference to the rendered list so OnSave can read its SelectedItems after
			// submit.
			builder.AddComponentReferenceCapture(122, value => tagCheckboxList = (CheckBoxList<Tag>)value);
			builder.CloseComponent();
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(123, "<br>");

			//Staff
			builder.OpenElement(124, "div");
			builder.AddAttribute(125, "class", "row justify-content-start");
			builder.AddMarkupContent(126, "<div class=\"col-2 pt-1\"><p>Staff:</p></div>");
			builder.OpenElement(127, "div");
			builder.AddAttribute(128, "class", "col-12");
			// Receives the current eventItem and the eventStaff list. OnSave sends that same
			// eventStaff field on save.
			builder.OpenComponent<EventStaffComponent>(129);
			builder.AddComponentParameter(130, "Event", eventItem);
			builder.AddComponentParameter(131, "EventStaff", eventStaff);
			builder.CloseComponent();
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(132, "<br>");

			//Completed
			builder.OpenElement(133, "div");
			builder.AddAttribute(134, "class", "row justify-content-start");
			builder.AddMarkupContent(135, "<div class=\"col-2 pt-1\"><p>Completed:</p></div>");
			builder.OpenElement(136, "div");
			builder.AddAttribute(137, "class", "col-10");
			builder.OpenComponent<InputCheckbox>(138);
			builder.AddComponentParameter(139, "Value", eventItem.EventCompleted);
			builder.AddComponentParameter(140, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => eventItem.EventCompleted = value));
			builder.AddComponentParameter(141, "ValueExpression", (Expression<Func<bool>>)(() => eventItem.EventCompleted));
			builder.CloseComponent();
			builder.AddMarkupContent(142, "<br>");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(143, "<br>");

			//Hero Video
			builder.OpenElement(144, "div");
			builder.AddAttribute(145, "class", "row justify-content-start");
			builder.AddMarkupContent(146, "<div class=\"col-2 pt-1\"><p>Hero Video:</p></div>");
			builder.OpenElement(147, "div");
			builder.AddAttribute(148, "class", "col-10");
			// Binds BackgroundYouTubeVideo to a video Id. The first option has an empty value so
			// the video can be left unset.
			builder.OpenComponent<InputSelect<string>>(149);
			builder.AddComponentParameter(150, "class", "form-control");
			builder.AddComponentParameter(151, "Value", eventItem.BackgroundYouTubeVideo);
			builder.AddComponentParameter(152, "ValueChanged", EventCallback.Factory.Create<string>(this, value => eventItem.BackgroundYouTubeVideo = value));
			builder.AddComponentParameter(153, "ValueExpression", (Expression<Func<string>>)(() => eventItem.BackgroundYouTubeVideo));
			builder.AddComponentParameter(154, "ChildContent", (RenderFragment)(optionsBuilder =>
			{
				optionsBuilder.AddMarkupContent(155, "<option value>--None--</option>");
				foreach (YouTubeVideo video in youTubeVideos)
				{
					optionsBuilder.OpenElement(156, "option");
					optionsBuilder.AddAttribute(157, "value", video.Id);
					optionsBuilder.AddContent(158, video.Title);
					optionsBuilder.CloseElement();
				}
			}));
			builder.CloseComponent();
			builder.AddMarkupContent(159, "<br>");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(160, "<br>");

			//VOD Link
			builder.OpenElement(161, "div");
			builder.AddAttribute(162, "class", "row justify-content-start");
			builder.AddMarkupContent(163, "<div class=\"col-2 pt-1\"><p>VOD Link:</p></div>");
			builder.OpenElement(164, "div");
			builder.AddAttribute(165, "class", "col-10");
			builder.OpenComponent<InputText>(166);
			builder.AddComponentParameter(167, "type", "text");
			builder.AddComponentParameter(168, "class", "form-control");
			builder.AddComponentParameter(169, "placeholder", "VOD Link");
			builder.AddComponentParameter(170, "Value", eventItem.VODLink);
			builder.AddComponentParameter(171, "ValueChanged", EventCallback.Factory.Create<string>(this, value => eventItem.VODLink = value));
			builder.AddComponentParameter(172, "ValueExpression", (Expression<Func<string>>)(() => eventItem.VODLink));
			builder.CloseComponent();
			builder.AddMarkupContent(173, "<br>");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(174, "<br>");

			//Buttons
			builder.OpenElement(175, "div");
			builder.AddAttribute(176, "class", "row justify-content-center");
			// No type attribute, so it defaults to submit inside the EditForm and triggers
			// validation and then OnSave.
			builder.OpenElement(177, "button");
			builder.AddAttribute(178, "class", "btn btn-primary px-4 mx-1 rounded-5 col-auto");
			builder.AddContent(179, addEditButtonText);
			builder.CloseElement();
			if (isEdit)
			{
				builder.OpenElement(180, "button");
				// type="button" keeps Cancel from submitting the form.
				builder.AddAttribute(181, "type", "button");
				builder.AddAttribute(182, "class", "btn btn-primary px-4 mx-1 rounded-5 col-auto");
				// The list is loaded again, so the rows drop the unsaved edits the form wrote into them.
				builder.AddAttribute(183, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => { CancelEdit(); await RefreshEventsList(); }));
				builder.AddContent(184, "Cancel");
				builder.CloseElement();
			}
			builder.CloseElement();
		}

		/// <summary>
		/// Sets the event type from the select. A value that parses as a Guid is looked up in
		/// eventTypes; an Id not in the list gives null. Any other value, including the empty "Live
		/// Event" option, clears both the type and the platform. StateHasChanged re-renders so the
		/// platform and rules rows show or hide at once.
		/// </summary>
		private void OnEventTypeChanged(ChangeEventArgs e)
		{
			if (Guid.TryParse(e.Value?.ToString(), out Guid eventTypeId))
			{
				eventItem.EventType = eventTypes.FirstOrDefault(g => g.Id == eventTypeId);
			}
			else
			{
				eventItem.EventType = null;
				eventItem.GameAccountType = null;
			}
            StateHasChanged();
        }
		/// <summary>
		/// Sets the platform from the select. An empty value clears it. Any other value is parsed
		/// with Guid.Parse, which throws on text that isn't a Guid; the options only carry Ids from
		/// gameAccountTypes. An Id not found in that list gives null.
		/// </summary>
		private void OnGameAccountTypesChanged(ChangeEventArgs e)
		{
			if (!string.IsNullOrEmpty(e.Value?.ToString()))
			{
				Guid gameAccountTypeId = Guid.Parse(e.Value.ToString());
				eventItem.GameAccountType = gameAccountTypes.FirstOrDefault(g => g.Id == gameAccountTypeId);
			}
			else
			{
				eventItem.GameAccountType = null;
			}
            StateHasChanged();
        }

		/// <summary>
		/// Puts a table row into the form. It shares the row's object, switches the texts to edit
		/// mode, resets every tag tick, then ticks the tags the event already has, and finally
		/// fetches its staff. It is async void, and the callback renders as soon as the method
		/// first yields. The explicit StateHasChanged after the fetch is what shows the loaded
		/// staff.
		/// </summary>
		private async void OnEdit(Event eventItem)
		{
			isEdit = true;
			this.eventItem = eventItem;
			addEditButtonText = "Update Event";
			addEditHeaderText = "Edit";

			// All ticks are cleared first so tags from a previously edited event don't stay
			// selected.
			if (tags != null)
			{
				foreach (SelectableListItemModel<Tag> item in tags)
				{
					item.Selected = false;
				}
			}

			if (eventItem != null)
			{
				if (eventItem.Tags != null)
				{
					foreach (EventTag tag in eventItem.Tags)
					{
						// Matches by tag Id, because the event's tags are EventTag links and not
						// the same Tag objects held in the tags list.
						SelectableListItemModel<Tag> model = tags.Where(x => x.Data.Id == tag.Tag.Id).FirstOrDefault();
						if (model != null)
						{
							model.Selected = true;
						}

					}
				}

				try
				{
					// On a null body the current eventStaff list is kept.
					List<EventStaffDTO>? staff = await Http.GetFromJsonAsync<List<EventStaffDTO>>($"event/{eventItem.Id}/staff");
					if (staff != null)
					{
						this.eventStaff = staff;
					}
                    StateHasChanged();
                }
				catch (Exception ex)
				{
					// On failure the form stays in edit mode for this event, and the user is
					// alerted.
					Console.WriteLine("Error getting staff for event: " + ex.Message);
					await jsr.InvokeVoidAsync("alert", "There was a problem getting the staff for event: '" + eventItem.Name + "'.");
				}
			}
		}
		/// <summary>
		/// Returns the panel to add mode with a new empty event, empty staff, no tags ticked and a new
		/// logo upload.
		/// </summary>
		private void CancelEdit()
		{
			isEdit = false;
			addEditButtonText = "Add Event";
			addEditHeaderText = "Add";
			eventItem = new();
			eventStaff = new();
			upload = new();

			if (tags != null)
			{
				foreach (SelectableListItemModel<Tag> item in tags)
				{
					item.Selected = false;
				}
			}
		}
		/// <summary>
		/// Asks for confirmation through the browser's confirm dialog, then deletes the event's
		/// widgets and then the event itself.
		/// </summary>
		private async void OnDelete(Event eventItem)
		{
			bool isConfirmed = await jsr.InvokeAsync<bool>("confirm", "Are you sure you want to delete the Event Type: '" + eventItem.Name + "'?");
			if (!isConfirmed)
			{
				return;
			}

			this.eventItem = eventItem;
			try
			{
				Console.WriteLine("Deleting widgets for event: " + eventItem.Name);
				// The widget response status isn't checked. Only an exception triggers the alert,
				// and even then the event delete still goes ahead.
				HttpResponseMessage response = await Http.DeleteAsync($"widget/event/{eventItem.Id}");
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error deleting widgets for event: " + ex.Message);
				await jsr.InvokeVoidAsync("alert", "There was a problem deleting the widgets for event: '" + eventItem.Name + "'.");
			}

			try
			{
				Console.WriteLine("Deleting event: " + eventItem.Name);
				// The event is deleted after its widgets in both the success and failure paths of
				// the widget step.
				HttpResponseMessage response = await Http.DeleteAsync($"event/{eventItem.Id}");
				if (response.IsSuccessStatusCode)
				{
					Console.WriteLine("Event: " + eventItem.Name + " deleted successfully.");
					// On success the form resets to add mode and the tables reload without the
					// deleted row. On a failed status the alert shows the reason phrase and the
					// response body.
					CancelEdit();
                    await RefreshEventsList();
				}
				else
				{
					Console.WriteLine("Error: " + response.ReasonPhrase);
					await jsr.InvokeVoidAsync("alert", "There was a problem deleting event: '" + eventItem.Name + "'.  Error: " + response.ReasonPhrase + ", " + await response.Content.ReadAsStringAsync());
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error deleting event: " + ex.Message);
				await jsr.InvokeVoidAsync("alert", "There was a problem deleting event: '" + eventItem.Name + "'.");
			}
		}

		/// <summary>
		/// The loads run one after another in this order. RefreshVideoList is async void and not
		/// awaited, so initialisation can finish before the videos arrive; that method calls
		/// StateHasChanged itself when they do.
		/// </summary>
		protected override async Task OnInitializedAsync()
		{
            await RefreshGameAccountTypes();
            await RefreshEventsList();
            await RefreshEventTypesList();
			await RefreshTagsList();
			RefreshVideoList();
		}

		/// <summary>
		/// Runs after a valid submit. Edit mode PATCHes the event, while add mode POSTs it and
		/// adopts the server's copy. Only if that first call succeeds are the logo upload, the tag
		/// link and the staff replacement sent, each alerting on its own failure without stopping
		/// the rest. The form is then reset and the list reloaded.
		/// </summary>
		private async Task OnSave()
		{
			// Tags are left out of the event body; they are saved through the separate tags
			// endpoint below.
			eventItem.Tags = null;
			if (isEdit)
			{
				//This is an Edit

				try
				{
					// The PATCH body is the whole eventItem, including the EventLogoURL that
					// LoadFile may have set.
					HttpResponseMessage response = await Http.PatchAsJsonAsync($"event", eventItem);
					if (response.IsSuccessStatusCode)
					{
						//Upload if provided
						if (!string.IsNullOrEmpty(upload.Name) && upload.FileData.Length > 0)
						{
							// Only sent when a file was picked. The Name check comes first, so
							// FileData is read only once a name is set.
							Console.WriteLine("Uploading image: " + upload.Name);
							HttpResponseMessage responseUpload = await Http.PostAsJsonAsync($"file", upload);
							if (!responseUpload.IsSuccessStatusCode)
							{
								Console.WriteLine("Error uploading file: " + responseUpload.ReasonPhrase);
								await jsr.InvokeVoidAsync("alert", "There was a problem uploading the file: '" + upload.Name + "'.  Error: " + responseUpload.ReasonPhrase + ", " + await responseUpload.Content.ReadAsStringAsync());
							}
						}

						//Save Tags
						if (tagCheckboxList != null)
						{
							// SelectedItems is posted as the event's tag set, using the event's Id
							// in the URL.
							if (tagCheckboxList.SelectedItems != null)
							{
								Console.WriteLine("Associating tags with event: " + eventItem.Name);
								HttpResponseMessage responseTag = await Http.PostAsJsonAsync($"event/{eventItem.Id}/tags", tagCheckboxList.SelectedItems);
								if (!responseTag.IsSuccessStatusCode)
								{
									Console.WriteLine("Error associating tags with event: " + responseTag.ReasonPhrase);
									await jsr.InvokeVoidAsync("alert", "There was a problem associating the tags with the event.  Error: " + responseTag.ReasonPhrase + ", " + await responseTag.Content.ReadAsStringAsync());
								}
							}
						}

						//Save Staff
						if (eventStaff != null)
						{
							// Each staff entry is stamped with this event's Id before the list
							// replaces the stored staff.
							foreach (EventStaffDTO staff in eventStaff)
							{
								staff.EventId = eventItem.Id;
							}

							// The whole list is sent, so an empty list is posted as well.
							HttpResponseMessage responseStaff = await Http.PostAsJsonAsync($"event/{eventItem.Id}/replacestaff", eventStaff);
							if (!responseStaff.IsSuccessStatusCode)
							{
								await jsr.InvokeVoidAsync("alert", "There was a problem associating the staff with the event.  Error: " + responseStaff.ReasonPhrase + ", " + await responseStaff.Content.ReadAsStringAsync());
							}
						}

						// Reset happens only after a successful PATCH. On failure the form keeps
						// the edits so the user can retry.
						CancelEdit();
						await RefreshEventsList();
					}
					else
					{
						Console.WriteLine("Error: " + response.ReasonPhrase);
						await jsr.InvokeVoidAsync("alert", "There was a problem editing event: '" + eventItem.Name + "'.  Error: " + response.ReasonPhrase + ", " + await response.Content.ReadAsStringAsync());
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine("Error editing event: " + ex.Message);
					await jsr.InvokeVoidAsync("alert", "There was a problem editing event: '" + eventItem.Name + "'.  " + ex.Message);
				}
			}
			else
			{
				//This is an Add
				try
				{
					Console.WriteLine("Adding event: " + eventItem.Name);
					// On a failed status this branch writes the reason phrase to the console.
					HttpResponseMessage response = await Http.PostAsJsonAsync($"event", eventItem);
					if (response.IsSuccessStatusCode)
					{
						Console.WriteLine("Event: " + eventItem.Name + " added successfully.");
						// The server's copy supplies the Id used in the tags and staff URLs below.
						// If the body deserialises to null, the posted object is kept.
						Event evt = await response.Content.ReadFromJsonAsync<Event>();
						if (evt != null)
						{
							// The logo URL on the posted event was already built from upload.Id,
							// the same Id posted with the file.
							eventItem = evt;
						}
						//Upload if provided
						if (!string.IsNullOrEmpty(upload.Name) && upload.FileData.Length > 0)
						{
							Console.WriteLine("Uploading image: " + upload.Name);
							HttpResponseMessage responseUpload = await Http.PostAsJsonAsync($"file", upload);
							if (!responseUpload.IsSuccessStatusCode)
							{
								await jsr.InvokeVoidAsync("alert", "Error uploading file: " + responseUpload.ReasonPhrase + ", " + await responseUpload.Content.ReadAsStringAsync());
							}
						}

						//Save Tags
						if (tagCheckboxList != null)
						{
							if (tagCheckboxList.SelectedItems != null)
							{
								Console.WriteLine("Associating tags with event: " + eventItem.Name);
								HttpResponseMessage responseTag = await Http.PostAsJsonAsync($"event/{eventItem.Id}/tags", tagCheckboxList.SelectedItems);
								if (!responseTag.IsSuccessStatusCode)
								{
									Console.WriteLine("Error associating tags with event: " + responseTag.ReasonPhrase);
									await jsr.InvokeVoidAsync("alert", "There was a problem associating the tags with the event.  Error: " + responseTag.ReasonPhrase + ", " + await responseTag.Content.ReadAsStringAsync());
								}
							}
						}

						//Save Staff
						foreach (EventStaffDTO staff in eventStaff)
						{
							// In add mode eventStaff is never null here, because it starts as a
							// new list and OnEdit assigns only non-null results.
							staff.EventId = eventItem.Id;
						}
						// Staff is replaced even when the list is empty.
						HttpResponseMessage responseStaff = await Http.PostAsJsonAsync($"event/{eventItem.Id}/replacestaff", eventStaff);
						if (!responseStaff.IsSuccessStatusCode)
						{
							await jsr.InvokeVoidAsync("alert", "There was a problem associating the staff with the event.  Error: " + responseStaff.ReasonPhrase + ", " + await responseStaff.Content.ReadAsStringAsync());
						}

						// CancelEdit below also resets eventItem, along with the staff, upload and
						// tag ticks.
						eventItem = new();
						await RefreshEventsList();
						CancelEdit();
					}
					else
					{
						Console.WriteLine("Error: " + response.ReasonPhrase);
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine("Error adding event: " + ex.Message);
					await jsr.InvokeVoidAsync("alert", "There was a problem adding event: '" + eventItem.Name + "'.  " + ex.Message);
				}
			}

		}

        /// <summary>
        /// Fetches all events and stores them sorted by name, which is the order the live table
        /// shows. A null body keeps the old list. On an exception the list stays as it was and the
        /// user is alerted.
        /// </summary>
        private async Task RefreshEventsList()
        {
            try
            {
                Console.WriteLine("Refreshing events list");
                // The local variable shadows the field, which is why the assignment below uses
                // this.
                List<Event>? events = await Http.GetFromJsonAsync<List<Event>>($"event");
                if (events != null)
                {
                    this.events = events.OrderBy(x => x.Name).ToList();
                }
				StateHasChanged();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error getting events: " + ex.Message);
                await jsr.InvokeVoidAsync("alert", "There was a problem getting the events. " + ex.Message);
            }
        }
        /// <summary>
        /// Fetches the platforms for the platform select in the order the server returns them. A
        /// null body keeps the old list.
        /// </summary>
        private async Task RefreshGameAccountTypes()
        {
            try
            {
                Console.WriteLine("Refreshing game account types");
                List<GameAccountType>? gameAccountTypes = await Http.GetFromJsonAsync<List<GameAccountType>>($"gameaccounttype");
                if (gameAccountTypes != null)
                {
                    this.gameAccountTypes = gameAccountTypes;
                }
                StateHasChanged();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error getting game account types: " + ex.Message);
                await jsr.InvokeVoidAsync("alert", "There was a problem getting the game account types. " + ex.Message);
            }
        }

        /// <summary>
        /// Fetches event types sorted by name for the type select and for the lookup in
        /// OnEventTypeChanged.
        /// </summary>
        private async Task RefreshEventTypesList()
		{
			try
			{
                Console.WriteLine("Refreshing event types");
                List<EventType>? eventTypes = await Http.GetFromJsonAsync<List<EventType>>($"eventtype");
				if (eventTypes != null)
				{
					this.eventTypes = eventTypes.OrderBy(x => x.Name).ToList();
				}
				StateHasChanged();
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error getting event types: " + ex.Message);
				await jsr.InvokeVoidAsync("alert", "There was a problem getting the event types. " + ex.Message);
			}
		}

		/// <summary>
		/// Wraps each tag in a SelectableListItemModel showing its Name property. It doesn't call
		/// StateHasChanged, because its caller, OnInitializedAsync, renders once it completes.
		/// </summary>
		private async Task RefreshTagsList()
		{
			try
			{
                Console.WriteLine("Refreshing tags");
                // The ?? turns a null body into an empty list, so the check below always passes
                // and tags becomes an empty list rather than staying null.
                List<Tag>? tags = await Http.GetFromJsonAsync<List<Tag>>($"tag/event") ?? new List<Tag>();
				if (tags != null)
				{
					this.tags = tags.Select(i => new SelectableListItemModel<Tag>(i, "Name")).ToList();
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error getting tags: " + ex.Message);
				await jsr.InvokeVoidAsync("alert", "There was a problem getting the tags. " + ex.Message);
			}
		}

		/// <summary>
		/// Buffers the picked file into upload and points the event's logo URL at the image path
		/// for it. Nothing is sent until OnSave.
		/// </summary>
		private async void LoadFile(InputFileChangeEventArgs e)
		{
			try
			{
				Console.WriteLine("Reading file: " + e.File.Name);
				upload.Name = e.File.Name;
				// Each picked file gets its own id, so one event's logo never overwrites another's.
				upload.Id = Guid.NewGuid();
				var ms = new MemoryStream();
				// OpenReadStream allows at most 512000 bytes. A larger file throws, and the URL
				// line below is then skipped.
				await e.File.OpenReadStream(512000).CopyToAsync(ms);
				upload.FileData = ms.ToArray();

				//Add the URL to the model
				// The logo URL is built from the API base address, upload.Id and the picked file's
				// extension. For example, "logo.png" becomes
				// "{APIBaseAddress}/uploads/images/{upload.Id}.png". It is set on the model before
				// anything is uploaded.
				eventItem.EventLogoURL = $"{Configuration["APIBaseAddress"]}/uploads/images/{upload.Id}{Path.GetExtension(e.File.Name)}";

			}
			catch (Exception ex)
			{
				// A read failure is only written to the console; no alert is shown.
				Console.WriteLine("There was a problem reading the file. " + ex.Message);
			}
		}

		/// <summary>
		/// Joins the event's tag names with ", ". A link with no Tag adds an empty entry, so tags
		/// A, missing, B give "A, , B".
		/// </summary>
		private string GetTagsForEvent(Event evt)
		{
			Console.WriteLine("Getting tags for event: " + evt.Name);
			string result = string.Empty;
			if (evt.Tags != null)
			{
				result = string.Join(", ", evt.Tags.Select(x => x.Tag?.Name));
			}
			return result;
		}

		/// <summary>
		/// Loads the video options for the Hero Video select. It is async void, so it re-renders
		/// itself once the list arrives.
		/// </summary>
		private async void RefreshVideoList()
		{
            Console.WriteLine("Refreshing video list");
            // A null body keeps the current list, and the render below still runs.
            List<YouTubeVideo>? videos = await Http.GetFromJsonAsync<List<YouTubeVideo>>($"youtubevideo");
			if (videos != null)
			{
                Console.WriteLine($"Got {videos.Count} videos");
                this.youTubeVideos = videos;
			}
			StateHasChanged();
		}
	}
}
