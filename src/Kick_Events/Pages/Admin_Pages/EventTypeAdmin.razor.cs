/*
 * Admin page that lists event types from an HTTP API and offers a form to add a new one or edit an
 * existing one, with its render tree written by hand rather than from Razor markup. On start it
 * loads the event types and the games, and the table and form are drawn from those lists. A row's
 * Edit button puts that row's object into the form and fetches its widgets and ranked fields, and
 * Delete asks for confirmation before sending a DELETE. Saving sends a POST for a new type or a
 * PATCH for an edit, then posts the widgets and ranked fields against the Id the server returns.
 * After that, CancelEdit resets the form and the list is reloaded. The fields eventType, isEdit,
 * widgets and rankedFields are shared by the render code and the handlers, and every failure is
 * written to the console and shown in a browser alert.
 */
using Kick_Events.Shared;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Kick_Events.Pages.Admin_Pages
{
	/// <summary>
	/// The Route attribute plays the part of a page directive, and the Authorize attribute limits
	/// the page to users in the Admin role when routing goes through the authorizing route view.
	/// </summary>
	[Route("/Admin/EventTypes")]
	[Authorize(Roles = "Admin")]
	public class EventTypeAdmin : ComponentBase
	{
        #region parameters and vars

        [Inject]
        private IConfiguration Configuration { get; set; } = default!;

        [Inject]
		private CustomAuthenticationStateProvider authStateProvider { get; set; } = default!;

		/// <summary>
		/// Every request below uses a relative path such as "eventtype" or "game", so each one
		/// resolves against this client's BaseAddress.
		/// </summary>
		[Inject]
		private HttpClient Http { get; set; } = default!;

		/// <summary>
		/// Used only to call the browser's alert and confirm functions, which show errors and
		/// confirm deletes.
		/// </summary>
		[Inject]
		IJSRuntime jsr { get; set; } = default!;

		[Inject] NavigationManager NavigationManager { get; set; } = default!;


		/// <summary>
		/// The form model. In edit mode this is the same object as a row in eventTypes, so typing
		/// in the form changes that row until the list is reloaded.
		/// </summary>
		private EventType eventType = new EventType();
        private List<EventType> eventTypes = new List<EventType>();
        /// <summary>
        /// Sorted by name. It fills the Game dropdown and is the lookup table that OnGameChanged
        /// uses to turn a selected Id back into a Game.
        /// </summary>
        private List<Game> games = new List<Game>();
		/// <summary>
		/// Widgets for the type in the form. They are handed to WidgetComponent and posted as a
		/// whole list in OnSave. OnEdit and CancelEdit replace this list instead of clearing it.
		/// </summary>
		private List<Widget> widgets = new List<Widget>();
		/// <summary>
		/// Ranked fields for the type in the form. They are passed to RankedFieldsComponent and
		/// posted in OnSave, in the same way as widgets.
		/// </summary>
		private List<RankedEventTypeResultFields> rankedFields = new List<RankedEventTypeResultFields>();


		/// <summary>
		/// These three values together mark add mode or edit mode. OnEdit switches them to edit
		/// mode and CancelEdit switches them back, so change them only through those two methods.
		/// </summary>
		private string addEditButtonText = "Add Event Type";
		private string addEditHeaderText = "ADD";
		private bool isEdit = false;

		private string bearer = string.Empty;

		#endregion

		#region markup

		/// <summary>
		/// Each sequence number stands for a fixed spot in this code, and Blazor uses it to diff
		/// one render against the next. A new element needs its own new number, and existing
		/// numbers must not be renumbered depending on runtime conditions.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<PageTitle>(0);
			builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, "Event Types | Admin")));
			builder.CloseComponent();
			builder.AddMarkupContent(3, "\r\n\r\n<br>\r\n<br>\r\n<br>\r\n<br>\r\n<br>\r\n\r\n");

			builder.OpenElement(4, "div");
			builder.AddAttribute(5, "class", "container-fluid");
			builder.AddMarkupContent(6, "<div class=\"row heading tiny-margin\"><div class=\"col-md-auto\"><h1 class=\" slide-down\">Event Types Admin Panel</h1></div></div>\r\n\r\n\t");

			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "class", "row");

			//event types list
			builder.OpenElement(9, "div");
			builder.AddAttribute(10, "class", "col-8");
			builder.AddAttribute(11, "style", "background-color: #000;");
			builder.AddMarkupContent(12, "<div class=\"row heading tiny-margin justify-content-center pt-3\"><div class=\"col-md-auto\"><h1 style=\"font-size: 20px;\" class=\" slide-down\">Event Types List</h1></div></div>\r\n\r\n\t\t\t");
			builder.OpenElement(13, "div");
			builder.AddAttribute(14, "class", "col-12");
			builder.OpenElement(15, "table");
			builder.AddAttribute(16, "class", "table table-dark table-hover");
			builder.AddMarkupContent(17, "<thead style=\"color: #fff; font-size: 16px; background-color: #333;\"><tr><th scope=\"col\">Name</th>\r\n\t\t\t\t\t\t\t<th scope=\"col\">Game</th>\r\n\t\t\t\t\t\t\t<th scope=\"col\">Style</th>\r\n\t\t\t\t\t\t\t<th scope=\"col\">Controls</th></tr></thead>\r\n\r\n\t\t\t\t\t");
			builder.OpenElement(18, "tbody");
			builder.AddAttribute(19, "class", "table-group-divider");

			// The loop body reuses sequence numbers 20 to 44 on every pass. Blazor expects this
			// for repeated content and tells the rows apart by their position.
			foreach (var et in eventTypes)
			{
				builder.OpenElement(20, "tr");
				builder.AddAttribute(21, "class", "align-middle");
				builder.AddAttribute(22, "style", "color: #fff; border-block-color: #000; font-size: 14px; background-color: #555;");

				builder.OpenElement(23, "td");
				builder.AddContent(24, et.Name);
				builder.CloseElement();
				builder.AddMarkupContent(25, "\r\n\t\t\t\t\t\t\t\t");

				builder.OpenElement(26, "td");
				// This reads the Name of each listed type's Game, so the list returned by the API
				// has to include the Game for every type.
				builder.AddContent(27, et.Game.Name);
				builder.CloseElement();
				builder.AddMarkupContent(28, "\r\n\t\t\t\t\t\t\t\t");

				builder.OpenElement(29, "td");
				// The Style column only reflects AllowTeams. For example, a type with AllowTeams
				// true shows "Team" whatever its EventStyle is.
				if (et.AllowTeams)
				{
					builder.AddMarkupContent(30, "<span>Team</span>");
				}
				else
				{
					builder.AddMarkupContent(31, "<span>Solo</span>");
				}
				builder.CloseElement();
				builder.AddMarkupContent(32, "\r\n\t\t\t\t\t\t\t\t");

				builder.OpenElement(33, "td");
				builder.OpenElement(34, "div");
				builder.AddAttribute(35, "class", "row justify-content-start");

				builder.OpenElement(36, "button");
				builder.AddAttribute(37, "class", "btn btn-primary px-3 mx-1 my-1 rounded-5 col-auto");
				// The foreach variable is a new variable on each pass, so each lambda captures its
				// own row. Clicking Edit on the third row passes that third EventType object.
				builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => OnEdit(et)));
				builder.AddContent(39, "Edit");
				builder.CloseElement();
				builder.AddMarkupContent(40, "\r\n\t\t\t\t\t\t\t\t\t\t");

				builder.OpenElement(41, "button");
				builder.AddAttribute(42, "class", "btn btn-red px-3 mx-1 my-1 rounded-5 col-auto");
				builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => OnDelete(et)));
				builder.AddContent(44, "Delete");
				builder.CloseElement();

				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
			}

			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(45, "\r\n\r\n\r\n\t\t\r\n\t\t");

			//add / edit panel
			builder.OpenElement(46, "div");
			builder.AddAttribute(47, "class", "col-4");
			builder.AddAttribute(48, "style", "background-color: #222;");

			builder.OpenElement(49, "div");
			builder.AddAttribute(50, "class", "row heading tiny-margin justify-content-center pt-3");
			builder.OpenElement(51, "div");
			builder.AddAttribute(52, "class", "col-md-auto");
			builder.OpenElement(53, "h1");
			builder.AddAttribute(54, "style", "font-size: 20px;");
			builder.AddAttribute(55, "class", " slide-down");
			builder.AddContent(56, addEditHeaderText);
			builder.AddContent(57, " ");
			builder.AddMarkupContent(58, "<span class=\"colored\">EVENT TYPE</span>");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(59, "\r\n\r\n\r\n\r\n\t\t\t\r\n\t\t\t");

			builder.OpenElement(60, "div");
			builder.AddAttribute(61, "class", "row justify-content-start ps-3 pb-5");
			builder.OpenElement(62, "div");
			builder.AddAttribute(63, "class", "col-12 py-1 px-3");
			builder.AddAttribute(64, "style", "background-color: #171717;");

			// Setting Model to the eventType field means that when CancelEdit or OnSave puts a new
			// object in that field, the next render hands the form a new model.
			builder.OpenComponent<EditForm>(65);
			builder.AddComponentParameter(66, "Model", eventType);
			builder.AddComponentParameter(67, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, OnSave));
			// The EditContext argument is ignored. The form content is drawn by
			// BuildEventTypeForm, which reads the eventType field directly on each render.
			builder.AddAttribute(68, "ChildContent", (RenderFragment<EditContext>)(context => BuildEventTypeForm));
			builder.CloseComponent();

			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// Builds the form fields. Several blocks are drawn only when Ranked is the EventStyle or
		/// when AllowTeams is true, so changing those values through their handlers re-renders the
		/// form with different fields.
		/// </summary>
		private void BuildEventTypeForm(RenderTreeBuilder formBuilder)
		{
			// With this validator the data annotations on EventType are checked before submit, and
			// OnSave runs only through OnValidSubmit once they pass.
			formBuilder.OpenComponent<DataAnnotationsValidator>(69);
			formBuilder.CloseComponent();
			formBuilder.AddMarkupContent(70, "\r\n\t\t\t\t\t\t");
			formBuilder.OpenComponent<ValidationSummary>(71);
			formBuilder.CloseComponent();
			formBuilder.AddMarkupContent(72, "\r\n\r\n\t\t\t\t\t\t");

			//id
			formBuilder.OpenElement(73, "div");
			formBuilder.AddAttribute(74, "class", "row justify-content-start pt-3");
			formBuilder.AddMarkupContent(75, "<div class=\"col-2 pt-1\"><p>Id:</p></div>\r\n\r\n\t\t\t\t\t\t\t");
			formBuilder.OpenElement(76, "div");
			formBuilder.AddAttribute(77, "class", "col-10");
			formBuilder.OpenElement(78, "input");
			formBuilder.AddAttribute(79, "class", "form-control bg-dark text-light border-0");
			formBuilder.AddAttribute(80, "style", "text-align: center;");
			formBuilder.AddAttribute(81, "type", "text");
			// The Id is shown disabled and read-only, in upper case, and is never written back.
			// The server's value is what identifies the type when it is edited or deleted.
			formBuilder.AddAttribute(82, "value", eventType.Id.ToString().ToUpper());
			formBuilder.AddAttribute(83, "disabled");
			formBuilder.AddAttribute(84, "readonly");
			formBuilder.CloseElement();
			formBuilder.AddMarkupContent(85, "\r\n\t\t\t\t\t\t\t\t<br>");
			formBuilder.CloseElement();
			formBuilder.CloseElement();
			formBuilder.AddMarkupContent(86, "\r\n\r\n\t\t\t\t\t\t");

			//name
			formBuilder.OpenElement(87, "div");
			formBuilder.AddAttribute(88, "class", "row justify-content-start pt-3");
			formBuilder.AddMarkupContent(89, "<div class=\"col-2 pt-1\"><p>Name:</p></div>\r\n\r\n\t\t\t\t\t\t\t");
			formBuilder.OpenElement(90, "div");
			formBuilder.AddAttribute(91, "class", "col-10");
			formBuilder.OpenComponent<InputText>(92);
			formBuilder.AddComponentParameter(93, "type", "text");
			formBuilder.AddComponentParameter(94, "class", "form-control");
			formBuilder.AddComponentParameter(95, "id", "");
			formBuilder.AddComponentParameter(96, "placeholder", "Event Type Name");
			formBuilder.AddComponentParameter(97, "Value", eventType.Name);
			formBuilder.AddComponentParameter(98, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => eventType.Name = value));
			// Input components need ValueExpression to know which model property they edit.
			// Validation messages are tied to that property through it.
			formBuilder.AddComponentParameter(99, "ValueExpression", (Expression<Func<string>>)(() => eventType.Name));
			formBuilder.CloseComponent();
			formBuilder.AddMarkupContent(100, "\r\n\t\t\t\t\t\t\t\t<br>");
			formBuilder.CloseElement();
			formBuilder.CloseElement();
			formBuilder.AddMarkupContent(101, "\r\n\r\n\t\t\t\t\t\t<br>\r\n\r\n\t\t\t\t\t\t\r\n\t\t\t\t\t\t");

			//description
			formBuilder.OpenElement(102, "div");
			formBuilder.AddAttribute(103, "class", "row justify-content-start");
			formBuilder.AddMarkupContent(104, "<div class=\"col-2 pt-1\"><p>Description:</p></div>\r\n\r\n\t\t\t\t\t\t\t");
			formBuilder.OpenElement(105, "div");
			formBuilder.AddAttribute(106, "class", "col-10");
			formBuilder.OpenComponent<InputTextArea>(107);
			formBuilder.AddComponentParameter(108, "type", "text");
			formBuilder.AddComponentParameter(109, "class", "form-control");
			formBuilder.AddComponentParameter(110, "id", "");
			formBuilder.AddComponentParameter(111, "placeholder", "Event Type Description");
			formBuilder.AddComponentParameter(112, "Value", eventType.Description);
			formBuilder.AddComponentParameter(113, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => eventType.Description = value));
			formBuilder.AddComponentParameter(114, "ValueExpression", (Expression<Func<string>>)(() => eventType.Description));
			formBuilder.CloseComponent();
			formBuilder.AddMarkupContent(115, "\r\n\t\t\t\t\t\t\t\t<br>");
			formBuilder.CloseElement();
			formBuilder.CloseElement();
			formBuilder.AddMarkupContent(116, "\r\n\t\t\t\t\t\t<br>\r\n\r\n\t\t\t\t\t\t\r\n\t\t\t\t\t\t");

			//game
			formBuilder.OpenElement(117, "div");
			formBuilder.AddAttribute(118, "class", "row justify-content-start");
			formBuilder.AddMarkupContent(119, "<div class=\"col-2 pt-1\"><p>Game:</p></div>\r\n\r\n\t\t\t\t\t\t\t");
			formBuilder.OpenElement(120, "div");
			formBuilder.AddAttribute(121, "class", "col-10");
			formBuilder.OpenElement(122, "select");
			formBuilder.AddAttribute(123, "class", "form-select");
			// The select is bound by hand. Its value is the current Game's Id, or null when Game
			// is null, and each change goes through OnGameChanged instead of a two-way bind.
			formBuilder.AddAttribute(124, "value", eventType.Game?.Id);
			formBuilder.AddAttribute(125, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnGameChanged));
			formBuilder.OpenElement(126, "option");
			// The placeholder option has the value attribute and no text. Picking it gives a value
			// that cannot be parsed as a Guid, so OnGameChanged sets an empty Game.
			formBuilder.AddAttribute(127, "value");
			formBuilder.AddContent(128, "Select a Game...");
			formBuilder.CloseElement();
			foreach (var game in games)
			{
				formBuilder.OpenElement(129, "option");
				formBuilder.AddAttribute(130, "value", game.Id);
				formBuilder.AddContent(131, game.Name);
				formBuilder.CloseElement();
			}
			formBuilder.CloseElement();
			formBuilder.AddMarkupContent(132, "\r\n\t\t\t\t\t\t\t\t<br>");
			formBuilder.CloseElement();
			formBuilder.CloseElement();
			formBuilder.AddMarkupContent(133, "\r\n\t\t\t\t\t\t<br>\r\n\r\n\t\t\t\t\t\t\r\n\t\t\t\t\t\t");

			//style
			formBuilder.OpenElement(134, "div");
			formBuilder.AddAttribute(135, "class", "row justify-content-start");
			formBuilder.AddMarkupContent(136, "<div class=\"col-2 pt-1\"><p>Style:</p></div>\r\n\r\n\t\t\t\t\t\t\t");
			formBuilder.OpenElement(137, "div");
			formBuilder.AddAttribute(138, "class", "col-10");
			formBuilder.OpenElement(139, "select");
			formBuilder.AddAttribute(140, "class", "form-select");
			// An enum value written as an attribute renders as its name, which matches the option
			// values written in the loop below. The current style therefore shows as selected.
			formBuilder.AddAttribute(141, "value", eventType.EventStyle);
			formBuilder.AddAttribute(142, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnEventStyleChange));
			formBuilder.OpenElement(143, "option");
			formBuilder.AddAttribute(144, "value");
			formBuilder.AddContent(145, "Select a tournament style...");
			formBuilder.CloseElement();
			// One option is drawn for each EventStyleEnum member, and its text and value are both
			// the member's name. OnEventStyleChange parses that name back into the enum.
			foreach (var style in Enum.GetValues(typeof(KickEventsDataTier.Enum.EventStyleEnum)))
			{
				formBuilder.OpenElement(146, "option");
				formBuilder.AddAttribute(147, "value", style);
				formBuilder.AddContent(148, style);
				formBuilder.CloseElement();
			}
			formBuilder.CloseElement();
			formBuilder.AddMarkupContent(149, "\r\n\t\t\t\t\t\t\t\t<br>");
			formBuilder.CloseElement();
			formBuilder.CloseElement();
			formBuilder.AddMarkupContent(150, "\r\n\t\t\t\t\t\t<br>");

			//ranked matches
			if (eventType.EventStyle == KickEventsDataTier.Enum.EventStyleEnum.Ranked)
			{
				// The Matches field, like the Ranked Fields and Scoring Script blocks further
				// down, appears only while EventStyle is Ranked. Switching to another style hides
				// them, but their values stay on the model.
				formBuilder.OpenElement(151, "div");
				formBuilder.AddAttribute(152, "class", "row justify-content-start pt-3");
				formBuilder.AddMarkupContent(153, "<div class=\"col-2 pt-1\"><p>Matches:</p></div>\r\n\r\n\t\t\t\t\t\t\t\t");
				formBuilder.OpenElement(154, "div");
				formBuilder.AddAttribute(155, "class", "col-10");
				formBuilder.OpenComponent<InputNumber<int>>(156);
				formBuilder.AddComponentParameter(157, "class", "form-control");
				formBuilder.AddComponentParameter(158, "placeholder", "Number of matches for the event");
				formBuilder.AddComponentParameter(159, "Value", eventType.RankedMatches);
				formBuilder.AddComponentParameter(160, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => eventType.RankedMatches = value));
				formBuilder.AddComponentParameter(161, "ValueExpression", (Expression<Func<int>>)(() => eventType.RankedMatches));
				formBuilder.CloseComponent();
				formBuilder.AddMarkupContent(162, "\r\n\t\t\t\t\t\t\t\t\t<br>");
				formBuilder.CloseElement();
				formBuilder.CloseElement();
			}

			//teams
			formBuilder.OpenElement(163, "div");
			formBuilder.AddAttribute(164, "class", "row justify-content-start");
			formBuilder.AddMarkupContent(165, "<div class=\"col-2 pt-1\"><p>Teams:</p></div>\r\n\r\n\t\t\t\t\t\t\t");
			formBuilder.OpenElement(166, "div");
			formBuilder.AddAttribute(167, "class", "col-10");
			// Checking or unchecking this box sets AllowTeams. The next render then shows or hides
			// the Number of Teams and Players per Team inputs below.
			formBuilder.OpenComponent<InputCheckbox>(168);
			formBuilder.AddComponentParameter(169, "Value", eventType.AllowTeams);
			formBuilder.AddComponentParameter(170, "ValueChanged", EventCallback.Factory.Create<bool>(this, (bool value) => eventType.AllowTeams = value));
			formBuilder.AddComponentParameter(171, "ValueExpression", (Expression<Func<bool>>)(() => eventType.AllowTeams));
			formBuilder.CloseComponent();
			formBuilder.AddMarkupContent(172, "\r\n\t\t\t\t\t\t\t\t<br>");
			formBuilder.CloseElement();
			formBuilder.CloseElement();

			// These inputs exist only when teams are allowed. OnSave also checks NumberOfTeams
			// only in that case, so a value of 0 is accepted for a solo type.
			if (eventType.AllowTeams)
			{
				formBuilder.OpenElement(173, "div");
				formBuilder.AddAttribute(174, "class", "row justify-content-start");
				formBuilder.AddMarkupContent(175, "<div class=\"col-2 pt-1\"><p>Number of Teams:</p></div>\r\n\r\n\t\t\t\t\t\t\t\t");
				formBuilder.OpenElement(176, "div");
				formBuilder.AddAttribute(177, "class", "col-10");
				formBuilder.OpenComponent<InputNumber<int>>(178);
				formBuilder.AddComponentParameter(179, "class", "form-control");
				formBuilder.AddComponentParameter(180, "placeholder", "Number of teams");
				formBuilder.AddComponentParameter(181, "Value", eventType.NumberOfTeams);
				formBuilder.AddComponentParameter(182, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => eventType.NumberOfTeams = value));
				formBuilder.AddComponentParameter(183, "ValueExpression", (Expression<Func<int>>)(() => eventType.NumberOfTeams));
				formBuilder.CloseComponent();
				formBuilder.AddMarkupContent(184, "\r\n\t\t\t\t\t\t\t\t\t<br>");
				formBuilder.CloseElement();
				formBuilder.CloseElement();

				formBuilder.OpenElement(185, "div");
				formBuilder.AddAttribute(186, "class", "row justify-content-start");
				formBuilder.AddMarkupContent(187, "<div class=\"col-2 pt-1\"><p>Players per Team:</p></div>\r\n\r\n\t\t\t\t\t\t\t\t");
				formBuilder.OpenElement(188, "div");
				formBuilder.AddAttribute(189, "class", "col-10");
				formBuilder.OpenComponent<InputNumber<int>>(190);
				formBuilder.AddComponentParameter(191, "class", "form-control");
				formBuilder.AddComponentParameter(192, "placeholder", "Number of players on a team");
				// The Players per Team label is bound to MinNumberOfPlayersPerTeam.
				formBuilder.AddComponentParameter(193, "Value", eventType.MinNumberOfPlayersPerTeam);
				formBuilder.AddComponentParameter(194, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => eventType.MinNumberOfPlayersPerTeam = value));
				formBuilder.AddComponentParameter(195, "ValueExpression", (Expression<Func<int>>)(() => eventType.MinNumberOfPlayersPerTeam));
				formBuilder.CloseComponent();
				formBuilder.AddMarkupContent(196, "\r\n\t\t\t\t\t\t\t\t\t<br>");
				formBuilder.CloseElement();
				formBuilder.CloseElement();
			}

			//widgets
			formBuilder.OpenElement(197, "div");
			formBuilder.AddAttribute(198, "class", "row justify-content-start");
			formBuilder.AddMarkupContent(199, "<div class=\"col-2 pt-1\"><p>Widgets:</p></div>\r\n\t\t\t\t\t\t\t");
			formBuilder.OpenElement(200, "div");
			formBuilder.AddAttribute(201, "class", "col-12");
			// The child gets the model and the page's current widgets list object. OnSave later
			// posts whatever that list holds when the form is submitted.
			formBuilder.OpenComponent<WidgetComponent>(202);
			formBuilder.AddComponentParameter(203, "EventType", eventType);
			formBuilder.AddComponentParameter(204, "Widgets", widgets);
			formBuilder.CloseComponent();
			formBuilder.CloseElement();
			formBuilder.CloseElement();
			formBuilder.AddMarkupContent(205, "\r\n\t\t\t\t\t\t<br>");

			//ranked fields
			if (eventType.EventStyle == KickEventsDataTier.Enum.EventStyleEnum.Ranked)
			{
				formBuilder.OpenElement(206, "div");
				formBuilder.AddAttribute(207, "class", "row justify-content-start");
				formBuilder.AddMarkupContent(208, "<div class=\"col-2 pt-1\"><p>Ranked Fields:</p></div>\r\n                                ");
				formBuilder.OpenElement(209, "div");
				formBuilder.AddAttribute(210, "class", "col-12");
				// Receives the current rankedFields list object, which OnSave posts for the saved
				// type.
				formBuilder.OpenComponent<RankedFieldsComponent>(211);
				formBuilder.AddComponentParameter(212, "EventType", eventType);
				formBuilder.AddComponentParameter(213, "Fields", rankedFields);
				formBuilder.CloseComponent();
				formBuilder.CloseElement();
				formBuilder.CloseElement();
				formBuilder.AddMarkupContent(214, "\r\n                            <br>");
			}
			formBuilder.AddMarkupContent(215, "<br>");

			//scoring script
			if (eventType.EventStyle == KickEventsDataTier.Enum.EventStyleEnum.Ranked)
			{
				formBuilder.OpenElement(216, "div");
				formBuilder.AddAttribute(217, "class", "row justify-content-start");
				formBuilder.AddMarkupContent(218, "<div class=\"col-2 pt-1\"><p>Scoring Script:</p></div>\r\n\r\n\t\t\t\t\t\t\t\t");
				formBuilder.OpenElement(219, "div");
				formBuilder.AddAttribute(220, "class", "col-10");
				// The placeholder tells the admin that the script must return a decimal and that
				// it reads result data from a results dictionary. This page only stores the text
				// in ScoringScript.
				formBuilder.OpenComponent<InputTextArea>(221);
				formBuilder.AddComponentParameter(222, "rows", "10");
				formBuilder.AddComponentParameter(223, "type", "text");
				formBuilder.AddComponentParameter(224, "class", "form-control");
				formBuilder.AddComponentParameter(225, "id", "");
				formBuilder.AddComponentParameter(226, "placeholder", "Scoring Script. Must return a decimal value. Results field data can be retrieved using the results dictionary object.");
				formBuilder.AddComponentParameter(227, "Value", eventType.ScoringScript);
				formBuilder.AddComponentParameter(228, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => eventType.ScoringScript = value));
				formBuilder.AddComponentParameter(229, "ValueExpression", (Expression<Func<string>>)(() => eventType.ScoringScript));
				formBuilder.CloseComponent();
				formBuilder.AddMarkupContent(230, "\r\n\t\t\t\t\t\t\t\t\t<br>");
				formBuilder.CloseElement();
				formBuilder.CloseElement();
			}
			formBuilder.AddMarkupContent(231, "<br>\r\n\r\n\t\t\t\t\t\t\r\n\t\t\t\t\t\t");

			//buttons
			formBuilder.OpenElement(232, "div");
			formBuilder.AddAttribute(233, "class", "row justify-content-center");
			// This button has no type attribute, so it acts as the form's submit button. Clicking
			// it runs validation and then OnSave, with the label matching add or edit mode.
			formBuilder.OpenElement(234, "button");
			formBuilder.AddAttribute(235, "class", "btn btn-primary px-4 mx-4 mb-3 rounded-5 col-auto");
			formBuilder.AddContent(236, addEditButtonText);
			formBuilder.CloseElement();
			if (isEdit)
			{
				formBuilder.OpenElement(237, "button");
				// With type "button" this Cancel button does not submit the form. It only leaves
				// edit mode and reloads the list.
				formBuilder.AddAttribute(238, "type", "button");
				formBuilder.AddAttribute(238, "class", "btn btn-primary px-4 mx-4 mb-3 rounded-5 col-auto");
				// The list is loaded again, so the rows drop the unsaved edits the form wrote into them.
				formBuilder.AddAttribute(239, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => { CancelEdit(); await RefreshEventTypesList(); }));
				formBuilder.AddContent(240, "Cancel");
				formBuilder.CloseElement();
			}
			formBuilder.CloseElement();
		}

		#endregion

		#region eventstyle

		/// <summary>
		/// Handles the Style dropdown. An empty value, such as from the placeholder option, changes
		/// nothing. A name that parses sets EventStyle and re-renders, so the Ranked-only fields
		/// appear or disappear.
		/// </summary>
		private void OnEventStyleChange(ChangeEventArgs e)
		{
			if (!string.IsNullOrEmpty(e.Value?.ToString()))
			{
				// Enum.TryParse accepts member names like "Ranked", and it also accepts numeric
				// strings.
				if (Enum.TryParse<KickEventsDataTier.Enum.EventStyleEnum>(e.Value.ToString(), out var eventStyle))
				{
					eventType.EventStyle = eventStyle;
                    StateHasChanged();
                }
				else
				{
					// An unrecognised name falls back to Ranked.
					eventType.EventStyle = KickEventsDataTier.Enum.EventStyleEnum.Ranked;
				}
			}		
		}

		#endregion

		#region change game
		/// <summary>
		/// Turns the selected option value back into a Game taken from the games list, so the model
		/// holds an object from that list and not just an Id.
		/// </summary>
		private void OnGameChanged(ChangeEventArgs e)
		{
			
            
            if (Guid.TryParse(e.Value?.ToString(), out var gameId))
			{
                // For example, a valid Guid that is not in games, or the placeholder's empty
                // value, leaves Game as a new, empty Game instead of null.
                eventType.Game = games.FirstOrDefault(g => g.Id == gameId) ?? new Game();
            }
			else
			{
				eventType.Game = new Game();
            }

			StateHasChanged();
		}
        #endregion

        #region edit and cancel
        /// <summary>
        /// Switches the form to edit mode for one row, then fetches that type's widgets and then
        /// its ranked fields. Each fetch has its own try, so if the widgets fail the ranked fields
        /// are still loaded.
        /// </summary>
        private async void OnEdit(EventType eventType)
		{

			isEdit = true;
			// Assigns the same object that the table row uses, without copying it. That is why the
			// Cancel button reloads the list.
			this.eventType = eventType;

			addEditButtonText = "Update Event Type";
			addEditHeaderText = "EDIT";

			try
			{
				// If the API returns a JSON null, widgets becomes null. OnSave then skips the
				// widget post because of its null checks.
				widgets = await Http.GetFromJsonAsync<List<Widget>>($"widget/eventtype/{eventType.Id}");
				StateHasChanged();
			}
			catch (Exception ex)
			{
                await jsr.InvokeVoidAsync("alert", $"There was a problem getting the widgets for the event type: '{eventType.Name}'.  " + ex.Message);
            }

			try
			{
				rankedFields = await Http.GetFromJsonAsync<List<RankedEventTypeResultFields>>($"eventtype/{eventType.Id}/rankedfields");
				StateHasChanged();
			}
			catch(Exception ex)
			{
				await jsr.InvokeVoidAsync("alert", $"There was a problem getting the ranked fields for the event type: '{eventType.Name}'.  " + ex.Message);
			}

		}
		/// <summary>
		/// Returns the form to add mode with a fresh EventType and new empty widget and ranked
		/// field lists. It does not reload data, so the callers that need to reload call
		/// RefreshEventTypesList after it.
		/// </summary>
		private void CancelEdit()
		{
			isEdit = false;

			addEditButtonText = "Add Event Type";
			addEditHeaderText = "ADD";

			eventType = new EventType();

			widgets = new List<Widget>();
			rankedFields = new List<RankedEventTypeResultFields>();
		}
        #endregion

        #region delete

        /// <summary>
        /// Deletes after the browser confirm dialog. Cancelling the dialog returns before any
        /// request. A failed status shows the reason and the response body, and a thrown exception
        /// shows its message.
        /// </summary>
        private async void OnDelete(EventType eventType)
        {
            //confim delete
            if (!await jsr.InvokeAsync<bool>("confirm", $"Are you sure you want to delete the Event Type: '{eventType.Name}'?"))
            {
                return;
            }

            try
            {
                Console.WriteLine($"Attempting to delete event type: {eventType.Id}");
                var response = await Http.DeleteAsync($"eventtype/{eventType.Id}");

                if (response.IsSuccessStatusCode)
                {
                    Console.WriteLine($"Event type: {eventType.Id} deleted successfully.");

                    // If the deleted type is the one open in the form, the form is reset so that a
                    // later save does not PATCH a type that was just deleted.
                    if (this.eventType.Id == eventType.Id) CancelEdit();
                    await RefreshEventTypesList();
                }
                else
                {
                    Console.WriteLine("Error: " + response.ReasonPhrase);
                    await jsr.InvokeVoidAsync("alert", "There was a problem deleting the event type.  Error: " + response.ReasonPhrase + ", " + await response.Content.ReadAsStringAsync());
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                await jsr.InvokeVoidAsync("alert", $"There was a problem deleting the event type: '{eventType.Name}'. " + ex.Message);

            }
        }
        #endregion

        #region IntializeAsync
        /// <summary>
        /// Loads the event types and then the games, one after the other. Each refresh catches its
        /// own errors, so a failure loading event types still lets the games load.
        /// </summary>
        protected async override Task OnInitializedAsync()
        {
            await RefreshEventTypesList();

            await RefreshGamesList();
			  

        }
		#endregion

		#region save
		/// <summary>
		/// Runs only after data annotation validation passes. It then checks the team count, sends
		/// the type, and uses the type the server returns to post widgets and ranked fields.
		/// </summary>
		private async Task OnSave()
		{
			// With teams allowed, NumberOfTeams 0 or 1 stops the save, while 2 or more passes.
			// Nothing is sent when the check fails.
			if(eventType.AllowTeams && eventType.NumberOfTeams < 2)
			{
				await jsr.InvokeVoidAsync("alert", $"The number of teams must be greater than 2.");
				return;
			}
			
			if (isEdit)
			{

                try
				{
                    // The edit path sends the whole model with PATCH to "eventtype". The server
                    // takes the type's identity from the body.
                    var response = await Http.PatchAsJsonAsync("eventtype", eventType);

                    if (response.IsSuccessStatusCode)
                    {
                        // The form model is replaced with the server's copy, so the posts below
                        // use the Id and data the server stored.
                        eventType = await response.Content.ReadFromJsonAsync<EventType>();


						//updating widgets
						if (widgets != null)
						{
							// Each widget is pointed at the saved type before posting. In this
							// edit path the list is posted whenever it is not null, including when
							// it is empty.
							foreach(var widget in widgets)
							{
								widget.EventType = eventType;
							}

							// A failure here, or on the ranked fields below, only raises an alert.
							// The form is still reset and the list reloaded afterwards.
							var widgetResponse = await Http.PostAsJsonAsync($"widget/replaceeventtype/{eventType.Id}", widgets);
							if (!widgetResponse.IsSuccessStatusCode)
							{
								await jsr.InvokeVoidAsync("alert", "There was a problem associating the widgets with the event type.  Error: " + widgetResponse.ReasonPhrase + ", " + await widgetResponse.Content.ReadAsStringAsync());
							}
						}

						//updating ranked fields
						if(rankedFields != null)
						{
							foreach(var rankedField in rankedFields)
							{
								rankedField.EventType = eventType;
							}

							// The ranked fields go to "eventtype/{Id}/rankedfields" whatever the
							// EventStyle is, so fields entered under Ranked are still posted after
							// a switch to another style.
							var rankedResponse = await Http.PostAsJsonAsync($"eventtype/{eventType.Id}/rankedfields", rankedFields);

							if(!rankedResponse.IsSuccessStatusCode)
							{
								Console.WriteLine("Error: " + rankedResponse.ReasonPhrase);
								await jsr.InvokeVoidAsync("alert", "There was a problem associating the ranked fields with the event type.  Error: " + rankedResponse.ReasonPhrase + ", " + await rankedResponse.Content.ReadAsStringAsync());
							}

						}

                        // The form is reset and the list reloaded only when the PATCH succeeds.
                        // After a failed PATCH the form keeps the edits so they can be retried.
                        CancelEdit();
                        await RefreshEventTypesList();
                    }
                    else
                    {
                        Console.WriteLine("Error: " + response.ReasonPhrase);
                        await jsr.InvokeVoidAsync("alert", "There was a problem editing the event type.  Error: " + response.ReasonPhrase + ", " + await response.Content.ReadAsStringAsync());
                    }
                }
                catch (Exception ex)
				{
                    Console.WriteLine("Error: " + ex.Message);
                    await jsr.InvokeVoidAsync("alert", $"There was a problem editing the event type: '{eventType.Name}'. " + ex.Message);
                }
            }
			else
			{
				try
				{
					
					Console.WriteLine("Attempting to add event type: " + eventType.Name);
					// The add path POSTs the model. The returned type carries the Id assigned by
					// the server, which the association calls below need.
					var response = await Http.PostAsJsonAsync("eventtype", eventType);

					if (response.IsSuccessStatusCode)
					{
						Console.WriteLine("Event type: " + eventType.Name + " added successfully.");

						// Replacing the model before the association calls means that the widgets
						// and ranked fields are posted under the new server Id.
						eventType = await response.Content.ReadFromJsonAsync<EventType>();

						//associate widgets
						if(widgets != null && widgets.Count > 0)
						{
							// In the add path an empty list sends no request, while the edit path
							// posts it even when empty.
							Console.WriteLine($"Associating widgets with event type: {eventType.Id}");
							foreach (var widget in widgets)
							{
								widget.EventType = eventType;

							}

							var widgetResponse = await Http.PostAsJsonAsync($"widget/replaceeventtype/{eventType.Id}" , widgets);
							if(!widgetResponse.IsSuccessStatusCode)
							{
								Console.WriteLine("Error: " + widgetResponse.ReasonPhrase);
								await jsr.InvokeVoidAsync("alert", "There was a problem associating the widgets with the event type.  Error: " + widgetResponse.ReasonPhrase + ", " + await widgetResponse.Content.ReadAsStringAsync());
							}
						}

                        //updating ranked fields
						if(rankedFields != null && rankedFields.Count > 0)
                        {
                            Console.WriteLine($"Associating ranked fields with event type: {eventType.Id}");
                            foreach (var rankedField in rankedFields)
                            {
                                rankedField.EventType = eventType;
                            }

                            var rankedResponse = await Http.PostAsJsonAsync($"eventtype/{eventType.Id}/rankedfields", rankedFields);

                            if (!rankedResponse.IsSuccessStatusCode)
                            {
                                await jsr.InvokeVoidAsync("alert", "There was a problem associating the ranked fields with the event type.  Error: " + rankedResponse.ReasonPhrase + ", " + await rankedResponse.Content.ReadAsStringAsync());
                            }

                        }




                        // The model and the widgets and rankedFields lists are reset, so the next
                        // type does not take this one's widgets and fields.
                        CancelEdit();
						// Reloading the list makes the new type appear as a row in the table.
						await RefreshEventTypesList();
					}
					else
					{
						Console.WriteLine("Error: " + response.ReasonPhrase);
						await jsr.InvokeVoidAsync("alert", "There was a problem adding the event type.  Error: " + response.ReasonPhrase + ", " + await response.Content.ReadAsStringAsync());
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine("Error: " + ex.Message);
					await jsr.InvokeVoidAsync("alert", $"There was a problem adding the event type: '{eventType.Name}'. " + ex.Message);
				}
			
			}
		}
        #endregion

        #region refresh data
        /// <summary>
        /// Fetches all event types and sorts them by Name in ascending order. A null result keeps
        /// the previous list, and any exception leaves the list as it was and shows an alert.
        /// </summary>
        private async Task RefreshEventTypesList()
        {

            try
            {
                Console.WriteLine("Getting event types...");

                var eventTypeResults = await Http.GetFromJsonAsync<List<EventType>>("eventtype");


                if (eventTypeResults != null)
                {
                    eventTypes = eventTypeResults.OrderBy(x => x.Name).ToList();
                }

                // StateHasChanged is called here so the table redraws after the fetch, including
                // when this runs from a button handler.
                StateHasChanged();

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                await jsr.InvokeVoidAsync("alert", "There was a problem getting the event types.  " + ex.Message);
            }

        }


        /// <summary>
        /// Works the same way as RefreshEventTypesList, but for games. The sorted list feeds the
        /// Game dropdown and the lookup in OnGameChanged.
        /// </summary>
        private async Task RefreshGamesList()
        {
            try
            {
                Console.WriteLine("Getting games...");

                var gameResults = await Http.GetFromJsonAsync<List<Game>>("game");


                if (gameResults != null)
                {
                    games = gameResults.OrderBy(x => x.Name).ToList();
                }

                StateHasChanged();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                await jsr.InvokeVoidAsync("alert", "There was a problem getting the games.  " + ex.Message);
            }
        }



        #endregion
    }
}
