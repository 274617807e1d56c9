/*
 * Renders an admin page that lists games in a table beside a form for adding or editing one, and
 * talks to a JSON HTTP API through the injected HttpClient. On initialization it loads the games
 * and the selectable tags. Edit binds the form to that row's Game object, checks its tags and
 * fetches its widgets; Cancel and successful saves reset the form through CancelEdit. Saving sends
 * the game first (PATCH to edit, POST to add), then the optional logo upload, the tag associations
 * and the widget list, each with its own error alert. Deleting removes the game's widgets, then
 * the game, then the logo file, whose id is recovered from the logo URL that LoadFile builds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using global::Kick_Events.Shared;
using KickEventsDataTier.DTO;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;

namespace Kick_Events.Pages.Admin_Pages
{
	/// <summary>
	/// Only users in the Admin role can reach this page, which is routed at /Admin/Games.
	/// </summary>
	[Authorize(Roles = "Admin")]
	[Route("/Admin/Games")]
	public class GamesAdmin : ComponentBase
	{
		/// <summary>
		/// Read only in LoadFile, for the APIBaseAddress value that prefixes the logo URL.
		/// </summary>
		[Inject]
		private IConfiguration Configuration { get; set; }

		[Inject]
		private CustomAuthenticationStateProvider authStateProvider { get; set; }

		[Inject]
		private HttpClient Http { get; set; }

		[Inject]
		private IJSRuntime jsr { get; set; }

		[Inject]
		private NavigationManager NavigationManager { get; set; }

		/// <summary>
		/// The object the form is bound to: a fresh Game in add mode, or in edit mode the very
		/// instance shown in the table row.
		/// </summary>
		Game game = new();
		/// <summary>
		/// Pending logo upload, filled by LoadFile, sent by OnSave and replaced by CancelEdit.
		/// </summary>
		FileUploadDTO upload = new();
		List<Game> games = new();
		/// <summary>
		/// Passed to WidgetComponent; OnEdit loads it per game and OnSave posts it for the saved
		/// game.
		/// </summary>
		List<Widget> widgets = new();
		string addEditButtonText = "Add Game";
		string addEditHeaderText = "ADD";
		string bearer = string.Empty;
		/// <summary>
		/// Set by the reference capture in the form; OnSave reads its SelectedItems to post the tag
		/// associations.
		/// </summary>
		private CheckBoxList<Tag> tagCheckboxList;
		/// <summary>
		/// Stays null until RefreshTagsList succeeds, which is why OnEdit and CancelEdit check it
		/// before touching the Selected flags.
		/// </summary>
		private List<SelectableListItemModel<Tag>> tags;
		/// <summary>
		/// Chooses PATCH over POST in OnSave and decides whether the Cancel button is rendered.
		/// </summary>
		private bool isEdit = false;

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// page title
			builder.OpenComponent<PageTitle>(0);
			builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
			{
				title.AddContent(2, "Games | Admin");
			}));
			builder.CloseComponent();
			builder.AddMarkupContent(3, "\r\n\r\n<br>\r\n<br>\r\n<br>\r\n\r\n");

			builder.OpenElement(4, "div");
			builder.AddAttribute(5, "class", "container-fluid");
			builder.AddMarkupContent(6, "<div class=\"row heading tiny-margin\"><div class=\"col-md-auto\"><h1 class=\" slide-down\">Games Admin Panel</h1></div></div>\r\n\r\n\t");

			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "class", "row");

			// game list
			builder.OpenElement(9, "div");
			builder.AddAttribute(10, "class", "col-8");
			builder.AddAttribute(11, "style", "background-color: #000;");
			builder.AddMarkupContent(12, "<div class=\"row heading tiny-margin justify-content-center pt-3\"><div class=\"col-md-auto\"><h1 style=\"font-size: 20px;\" class=\" slide-down\">Game List</h1></div></div>\r\n\r\n\t\t\t\r\n\t\t\t");

			builder.OpenElement(13, "div");
			builder.AddAttribute(14, "class", "col-12");
			builder.OpenElement(15, "table");
			builder.AddAttribute(16, "class", "table table-dark table-hover");
			builder.AddMarkupContent(17, "<thead style=\"color: #fff; font-size: 16px; background-color: #333;\"><tr><th scope=\"col\">Name</th>\r\n\t\t\t\t\t\t\t<th scope=\"col\">Description</th>\r\n\t\t\t\t\t\t\t<th scope=\"col\">Logo</th>\r\n\t\t\t\t\t\t\t<th scope=\"col\">Tags</th>\r\n\t\t\t\t\t\t\t<th scope=\"col\">Controls</th></tr></thead>\r\n\r\n\t\t\t\t\t");

			builder.OpenElement(18, "tbody");
			builder.AddAttribute(19, "class", "table-group-divider");
			// Every row reuses the same builder sequence numbers, so the renderer matches rows to
			// the previous render by position in the ordered list.
			foreach (var g in games)
			{
				builder.OpenElement(20, "tr");
				builder.AddAttribute(21, "class", "align-middle");
				builder.AddAttribute(22, "style", "color: #fff; border-block-color: #000; font-size: 14px; background-color: #555;");

				builder.OpenElement(23, "td");
				builder.AddContent(24, g.Name);
				builder.CloseElement();
				builder.AddMarkupContent(25, "\t\t\r\n\t\t\t\t\t\t\t\t");

				builder.OpenElement(26, "td");
				builder.AddContent(27, g.Description);
				builder.CloseElement();
				builder.AddMarkupContent(28, "\r\n\t\t\t\t\t\t\t\t");

				builder.OpenElement(29, "td");
				// Rows without a logo URL get an empty cell rather than a broken image.
				if (!string.IsNullOrEmpty(g.GameLogoURL))
				{
					builder.OpenElement(30, "img");
					builder.AddAttribute(31, "src", g.GameLogoURL);
					builder.AddAttribute(32, "style", "height:50px");
					builder.CloseElement();
				}
				builder.CloseElement();
				builder.AddMarkupContent(33, "\r\n\t\t\t\t\t\t\t\t");

				builder.OpenElement(34, "td");
				builder.AddContent(35, GetTagsForGames(g));
				builder.CloseElement();
				builder.AddMarkupContent(36, "\r\n\t\t\t\t\t\t\t\t");

				builder.OpenElement(37, "td");
				builder.OpenElement(38, "div");
				builder.AddAttribute(39, "class", "row justify-content-start");

				builder.OpenElement(40, "button");
				builder.AddAttribute(41, "class", "btn btn-primary px-3 mx-1 my-1 rounded-5 col-auto");
				// Each iteration has its own g, so every row's Edit and Delete buttons act on that
				// row's game.
				builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnEdit(g)));
				builder.AddContent(43, "Edit");
				builder.CloseElement();
				builder.AddMarkupContent(44, "\r\n\t\t\t\t\t\t\t\t\t\t");

				builder.OpenElement(45, "button");
				builder.AddAttribute(46, "class", "btn btn-red px-3 mx-1 my-1 rounded-5 col-auto");
				builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnDelete(g)));
				builder.AddContent(48, "Delete");
				builder.CloseElement();

				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(49, "\r\n\r\n\r\n\t\t\r\n\t\t");

			// add / edit panel
			builder.OpenElement(50, "div");
			builder.AddAttribute(51, "class", "col-4");
			builder.AddAttribute(52, "style", "background-color: #222;");

			builder.OpenElement(53, "div");
			builder.AddAttribute(54, "class", "row heading tiny-margin justify-content-center pt-3");
			builder.OpenElement(55, "div");
			builder.AddAttribute(56, "class", "col-md-auto");
			builder.OpenElement(57, "h1");
			builder.AddAttribute(58, "style", "font-size: 20px;");
			builder.AddAttribute(59, "class", " slide-down");
			builder.AddContent(60, addEditHeaderText);
			builder.AddContent(61, " ");
			builder.AddMarkupContent(62, "<span class=\"colored\">GAME</span>");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(63, "\r\n\r\n\r\n\r\n\t\t\t\r\n\t\t\t");

			builder.OpenElement(64, "div");
			builder.AddAttribute(65, "class", "row justify-content-start ps-3 pb-5");
			builder.OpenElement(66, "div");
			builder.AddAttribute(67, "class", "col-12 py-1 px-3");
			builder.AddAttribute(68, "style", "background-color: #171717;");

			// When game is replaced by OnEdit or CancelEdit, the EditForm gets a new Model and
			// builds a new EditContext, which clears earlier validation messages.
			builder.OpenComponent<EditForm>(69);
			builder.AddComponentParameter(70, "Model", game);
			// Runs OnSave only after the data annotation validator accepts the model.
			builder.AddComponentParameter(71, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, OnSave));
			builder.AddAttribute(72, "ChildContent", (RenderFragment<EditContext>)(context => form =>
			{
				form.OpenComponent<DataAnnotationsValidator>(73);
				form.CloseComponent();
				form.AddMarkupContent(74, "\r\n\t\t\t\t\t\t");
				form.OpenComponent<ValidationSummary>(75);
				form.CloseComponent();
				form.AddMarkupContent(76, "\r\n\r\n\t\t\t\t\t\t");

				// game name
				form.OpenElement(77, "div");
				form.AddAttribute(78, "class", "row justify-content-start pt-3");
				form.AddMarkupContent(79, "<div class=\"col-2 pt-1\"><p>Game:</p></div>\r\n\r\n\t\t\t\t\t\t\t");
				form.OpenElement(80, "div");
				form.AddAttribute(81, "class", "col-10");
				form.OpenComponent<InputText>(82);
				form.AddComponentParameter(83, "type", "text");
				form.AddComponentParameter(84, "class", "form-control");
				form.AddComponentParameter(85, "id", "");
				form.AddComponentParameter(86, "placeholder", "Game Name");
				// Value, ValueChanged and ValueExpression together form the two-way binding; the
				// expression lets validation link messages to game.Name.
				form.AddComponentParameter(87, "Value", game.Name);
				form.AddComponentParameter(88, "ValueChanged", EventCallback.Factory.Create<string>(this, value => game.Name = value));
				form.AddComponentParameter(89, "ValueExpression", (Expression<Func<string>>)(() => game.Name));
				form.CloseComponent();
				form.AddMarkupContent(90, "\r\n\t\t\t\t\t\t\t\t<br>");
				form.CloseElement();
				form.CloseElement();
				form.AddMarkupContent(91, "\r\n\r\n\t\t\t\t\t\t\r\n\t\t\t\t\t\t");

				// description
				form.OpenElement(92, "div");
				form.AddAttribute(93, "class", "row justify-content-start");
				form.AddMarkupContent(94, "<div class=\"col-2 pt-1\"><p>Description:</p></div>\r\n\r\n\t\t\t\t\t\t\t");
				form.OpenElement(95, "div");
				form.AddAttribute(96, "class", "col-10");
				form.OpenComponent<InputTextArea>(97);
				form.AddComponentParameter(98, "type", "text");
				form.AddComponentParameter(99, "class", "form-control");
				form.AddComponentParameter(100, "id", "");
				form.AddComponentParameter(101, "placeholder", "Game Description");
				form.AddComponentParameter(102, "Value", game.Description);
				form.AddComponentParameter(103, "ValueChanged", EventCallback.Factory.Create<string>(this, value => game.Description = value));
				form.AddComponentParameter(104, "ValueExpression", (Expression<Func<string>>)(() => game.Description));
				form.CloseComponent();
				form.AddMarkupContent(105, "\r\n\t\t\t\t\t\t\t\t<br>");
				form.CloseElement();
				form.CloseElement();
				form.AddMarkupContent(106, "\r\n\r\n\t\t\t\t\t\t\r\n\t\t\t\t\t\t");

				// logo
				form.OpenElement(107, "div");
				form.AddAttribute(108, "class", "row justify-content-start");
				form.AddMarkupContent(109, "<div class=\"col-2 pt-1\"><p>Logo:</p></div>\r\n\r\n\t\t\t\t\t\t\t");
				form.OpenElement(110, "div");
				form.AddAttribute(111, "class", "col-10");
				form.OpenComponent<InputFile>(112);
				form.AddComponentParameter(113, "class", "form-control");
				form.AddComponentParameter(114, "type", "file");
				// Picking a file reads it into upload right away, before the form is submitted.
				form.AddComponentParameter(115, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, LoadFile));
				form.CloseComponent();
				form.AddMarkupContent(116, "\r\n\t\t\t\t\t\t\t\t<br>");
				form.CloseElement();
				form.CloseElement();
				form.AddMarkupContent(117, "\r\n\r\n\t\t\t\t\t\t<br>\r\n\r\n\t\t\t\t\t\t\r\n\t\t\t\t\t\t");

				// tags
				form.OpenElement(118, "div");
				form.AddAttribute(119, "class", "row justify-content-start");
				form.AddMarkupContent(120, "<div class=\"col-2 pt-1\"><p>Tags:</p></div>\r\n\t\t\t\t\t\t\t");
				form.OpenElement(121, "div");
				form.AddAttribute(122, "class", "col-10");
				form.OpenComponent<CheckBoxList<Tag>>(123);
				form.AddComponentParameter(124, "AllowSearch", false);
				form.AddComponentParameter(125, "DisplayPropertyName", "Name");
				form.AddComponentParameter(126, "SourceList", tags);
				// Keeps a handle on the child list so its current selection can be read at save
				// time.
				form.AddComponentReferenceCapture(127, reference => tagCheckboxList = (CheckBoxList<Tag>)reference);
				form.CloseComponent();
				form.CloseElement();
				form.CloseElement();
				form.AddMarkupContent(128, "\r\n\r\n\t\t\t\t\t\t<br>\r\n\r\n\t\t\t\t\t\t\r\n\t\t\t\t\t\t");

				// widgets
				form.OpenElement(129, "div");
				form.AddAttribute(130, "class", "row justify-content-start");
				form.AddMarkupContent(131, "<div class=\"col-2 pt-1\"><p>Widgets:</p></div>\r\n\t\t\t\t\t\t\t");
				form.OpenElement(132, "div");
				form.AddAttribute(133, "class", "col-12");
				form.OpenComponent<WidgetComponent>(134);
				// Gets the same game and widgets objects the page later posts, so any changes the
				// child component makes to that list are what OnSave sends.
				form.AddComponentParameter(135, "Game", game);
				form.AddComponentParameter(136, "Widgets", widgets);
				form.CloseComponent();
				form.CloseElement();
				form.CloseElement();
				form.AddMarkupContent(137, "\r\n\r\n\t\t\t\t\t\t<br>\r\n\r\n\t\t\t\t\t\t\r\n\t\t\t\t\t\t");

				// buttons
				form.OpenElement(138, "div");
				form.AddAttribute(139, "class", "row justify-content-center");
				// With no type attribute this button submits the EditForm, while Cancel below is
				// set to type button so it does not.
				form.OpenElement(140, "button");
				form.AddAttribute(141, "class", "btn btn-primary px-4 mx-4 my-1 rounded-5 col-auto");
				form.AddContent(142, addEditButtonText);
				form.CloseElement();
				if (isEdit)
				{
					form.OpenElement(143, "button");
					form.AddAttribute(144, "type", "button");
					form.AddAttribute(144, "class", "btn btn-primary px-4 mx-4 my-1 rounded-5 col-auto");
					// The list is loaded again, so the rows drop the unsaved edits the form wrote into them.
					form.AddAttribute(145, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => { CancelEdit(); await RefreshGamesList(); }));
					form.AddContent(146, "Cancel");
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
		/// The form edits the row object directly because this.game is the instance from games. Tag
		/// checkboxes are first all cleared, then set from the game's GameTag entries. Widgets are
		/// fetched afterwards, and StateHasChanged is called because this handler is async void and
		/// the update arrives after the first render of the click.
		/// </summary>
		async void OnEdit(Game game)
		{
			// we are editing, do not wipe fields
			isEdit = true;
			this.game = game;

			// set the button text to say 'Update Game'
			addEditButtonText = "Update Game";
			addEditHeaderText = "EDIT";

			// clear the checkboxes first, uncheck them all
			if (tags != null)
			{
				foreach (var tag in tags)
				{
					tag.Selected = false;
				}
			}

			// now only check the ones for this game
			if (game?.Tags != null && tags != null)
			{
				// For a game tagged A and B, the set holds the ids of A and B, so only those two
				// entries end up checked and all others stay unchecked.
				var gameTagIds = game.Tags?
					.Select(t => t.Tag?.Id) // Select Tag Id from each GameTag t within game.Tags
					.ToHashSet(); // Create a HashSet<Guid?> with the obtained IDs

				foreach (var tag in tags)
				{
					tag.Selected = gameTagIds.Contains(tag.Data.Id); // See if this Id is in the list of Ids for this Game
				}
			}

			// now get the widgets
			try
			{
				// get the widget list
				widgets = await Http.GetFromJsonAsync<List<Widget>>($"widget/game/{game.Id}");
				// tell the UI it is ready
				StateHasChanged();
			}
			catch (Exception)
			{
				// On a failed widget fetch the form stays in edit mode, keeping the widget list
				// from before.
				await jsr.InvokeVoidAsync("alert", "There was a problem getting the widgets for the game: '" + game.Name + "'.");
			}
		}

		void CancelEdit()
		{
			isEdit = false;
			addEditButtonText = "Add Game";
			addEditHeaderText = "ADD";
			game = new();
			widgets = new();
			upload = new();

			// clear the tag checkboxes
			if (tags != null)
			{
				foreach (var tag in tags)
				{
					tag.Selected = false;
				}
			}
		}

		/// <summary>
		/// The confirm dialog returns false when the user cancels, which stops before any request
		/// is sent. The widgets are deleted before the game without checking that response, and the
		/// logo file is removed only once the game deletion succeeds.
		/// </summary>
		async void OnDelete(Game game)
		{
			if (!await jsr.InvokeAsync<bool>("confirm", $"Are you sure you want to delete the game '{game.Name}'?"))
			{
				return;
			}

			try
			{
				// delete the widgets
				HttpResponseMessage deleteWidgetsResponse = await Http.DeleteAsync($"widget/game/{game.Id}");
				// delete the game
				HttpResponseMessage response = await Http.DeleteAsync($"game/{game.Id}");

				// The file id is the logo URL's file name without its extension, matching the
				// upload.Id segment that LoadFile puts into the URL.
				if (response.IsSuccessStatusCode)
				{
					// delete the image too
					if (!string.IsNullOrEmpty(game.GameLogoURL))
					{

						// first get the filename by removing the url
						var fileId = Path.GetFileNameWithoutExtension(game.GameLogoURL);

						// call the api to delete it using only the id
						var res = await Http.DeleteAsync("file/" + fileId);

						// if it failed show the error and log it
						if (!res.IsSuccessStatusCode)
						{
							// A failed logo deletion is reported, but the form is still reset and
							// the list reloaded afterwards, because the game itself is gone.
							Console.WriteLine("Unable to delete file with id " + fileId);
							await jsr.InvokeVoidAsync("alert", "There was a problem deleting the logo.  Error: " + res.ReasonPhrase + ", " + await res.Content.ReadAsStringAsync());
						}

					}

					// clear all the fields so we can add more
					CancelEdit();

					// refresh the list
					await RefreshGamesList();

				}
				else
				{
					Console.WriteLine("Error: " + response.ReasonPhrase);
					await jsr.InvokeVoidAsync("alert", "There was a problem deleting the game.  Error: " + response.ReasonPhrase + ", " + await response.Content.ReadAsStringAsync());
				}
			}
			catch (Exception ex)
			{
				await jsr.InvokeVoidAsync("alert", "There was a problem deleting the game: '" + game.Name + "'. " + ex.Message);
			}
		}

		/// <summary>
		/// Games load before tags. Until tags arrives, the CheckBoxList gets a null SourceList.
		/// </summary>
		protected override async Task OnInitializedAsync()
		{
			await RefreshGamesList();
			await RefreshTagsList();
		}

		/// <summary>
		/// Clearing Tags also empties the Tags column of the edited row, because in edit mode game
		/// is that row's object, until RefreshGamesList reloads it. Follow-up calls for the file,
		/// tags and widgets each report their own failure and do not stop the later steps.
		/// </summary>
		async Task OnSave()
		{
			// the tags are saved separately, remove them to prevent a circular reference
			game.Tags = null;

			if (isEdit) // do patch
			{
				try
				{
					// Edit mode sends the whole bound game; any Id it carries is sent unchanged in
					// the body.
					HttpResponseMessage response = await Http.PatchAsJsonAsync("game", game);
					if (response.IsSuccessStatusCode)
					{
						// send the file if it is there
						if (!string.IsNullOrEmpty(upload.Name) && upload.FileData.Length > 0)
						{
							// The upload is sent only after the game is saved, and only when a
							// file was picked and read into a non-empty byte array.
							HttpResponseMessage fileResponse = await Http.PostAsJsonAsync("file", upload);
							if (!fileResponse.IsSuccessStatusCode)
							{
								await jsr.InvokeVoidAsync("alert", "Error uploading file: " + fileResponse.ReasonPhrase + ", " + await fileResponse.Content.ReadAsStringAsync());
							}
						}


						// add the tags
						if (tagCheckboxList != null && tagCheckboxList.SelectedItems != null)
						{
							// The selected items from the checkbox list are posted for this game's
							// id, whether or not any box is checked.
							HttpResponseMessage tagResponse = await Http.PostAsJsonAsync($"game/{game.Id}/tags", tagCheckboxList.SelectedItems);
							if (!tagResponse.IsSuccessStatusCode)
							{
								await jsr.InvokeVoidAsync("alert", "There was a problem associating the tags.  Error: " + tagResponse.ReasonPhrase + ", " + await tagResponse.Content.ReadAsStringAsync());
							}
						}

						// add the widgets
						// create the child objects first
						if (widgets != null)
						{
							foreach (var widget in widgets)
							{
								// Each widget is pointed at the game being saved before the list
								// is posted.
								widget.Game = game;

							}
							// In edit mode the widget list is posted even when it is empty,
							// whereas add mode below skips an empty list.
							HttpResponseMessage widgetResponse = await Http.PostAsJsonAsync($"widget/replacegame/{game.Id}", widgets);
							if (!widgetResponse.IsSuccessStatusCode)
							{
								await jsr.InvokeVoidAsync("alert", "There was a problem associating the widgets.  Error: " + widgetResponse.ReasonPhrase + ", " + await widgetResponse.Content.ReadAsStringAsync());
							}
						}

						// clear the fields so they can do another edit
						CancelEdit();

						// now refresh the list so the edited game shows to the user
						await RefreshGamesList();
					}
					else
					{
						Console.WriteLine("Error: " + response.ReasonPhrase);
						await jsr.InvokeVoidAsync("alert", "There was a problem editing the game.  Error: " + response.ReasonPhrase + ", " + await response.Content.ReadAsStringAsync());
					}
				}
				catch (Exception ex)
				{
					await jsr.InvokeVoidAsync("alert", "There was a problem editing the game: '" + game.Name + "'. " + ex.Message);
				}
			}
			else // do post
			{

				try
				{
					// The add path checks the name itself and alerts when it is empty, before any
					// request is made.
					if (string.IsNullOrEmpty(game.Name))
					{
						await jsr.InvokeVoidAsync("alert", "Please enter a name for the game.");
						return;
					}

					// post the game
					HttpResponseMessage response = await Http.PostAsJsonAsync("game", game);
					// Any non-success status leaves the form as it is, so the user can correct the
					// input and submit again.
					if (response.IsSuccessStatusCode)
					{

						// The server's copy replaces the local one so that game.Id, used in the
						// tag and widget routes below, is the saved game's id.
						game = await response.Content.ReadFromJsonAsync<Game>();

						// send the file if it is there
						if (!string.IsNullOrEmpty(upload.Name) && upload.FileData.Length > 0)
						{
							// Same upload rule as the edit path: sent only when a name and
							// non-empty data are present.
							HttpResponseMessage fileResponse = await Http.PostAsJsonAsync("file", upload);
							if (!fileResponse.IsSuccessStatusCode)
							{
								await jsr.InvokeVoidAsync("alert", "Error uploading file: " + fileResponse.ReasonPhrase + ", " + await fileResponse.Content.ReadAsStringAsync());
							}
						}

						// add the tags 
						if (tagCheckboxList != null && tagCheckboxList.SelectedItems != null)
						{
							// The tag associations use the id returned by the server for the new
							// game.
							HttpResponseMessage tagResponse = await Http.PostAsJsonAsync($"game/{game.Id}/tags", tagCheckboxList.SelectedItems);
							if (!tagResponse.IsSuccessStatusCode)
							{
								await jsr.InvokeVoidAsync("alert", "There was a problem associating the tags.  Error: " + tagResponse.ReasonPhrase + ", " + await tagResponse.Content.ReadAsStringAsync());
							}
						}

						// add the widgets
						if (widgets != null && widgets.Count > 0)
						{
							// Widgets are posted only when at least one exists, each linked to the
							// saved game first.
							foreach (var widget in widgets)
							{
								widget.Game = game;

							}
							HttpResponseMessage widgetResponse = await Http.PostAsJsonAsync($"widget/replacegame/{game.Id}", widgets);
							if (!widgetResponse.IsSuccessStatusCode)
							{
								await jsr.InvokeVoidAsync("alert", "There was a problem associating the widgets.  Error: " + widgetResponse.ReasonPhrase + ", " + await widgetResponse.Content.ReadAsStringAsync());
							}
						}

						// create a new game instance so the fields won't be bound to the previously saved game
						game = new Game();

						// refresh the games list to reflect the new game
						await RefreshGamesList(); // re-populate the list from the db

						// clear the fields
						CancelEdit();
					}
					else
					{
						Console.WriteLine("Error: " + response.ReasonPhrase);
						await jsr.InvokeVoidAsync("alert", "There was a problem adding the game.  Error: " + response.ReasonPhrase + ", " + await response.Content.ReadAsStringAsync());
					}
				}
				catch (Exception ex)
				{
					await jsr.InvokeVoidAsync("alert", "There was a problem adding the game: '" + game.Name + "'. " + ex.Message);
				}
			}
		}




		/// <summary>
		/// Replaces games with a fresh, name-ordered copy from the server and asks for a re-render.
		/// On failure the old list stays and an alert shows the exception message.
		/// </summary>
		async Task RefreshGamesList()
		{
			// get the list from the server
			try
			{
				var data = await Http.GetFromJsonAsync<List<Game>>("game") ?? new();

				// order the games by name
				if (data != null)
				{
					// Sorting by Name fixes the row order; for example, games named Zeta and Alpha
					// are shown Alpha first.
					games = data.OrderBy(x => x.Name).ToList();
				}

				// Needed because callers such as the async void delete handler run outside the
				// normal event render cycle.
				StateHasChanged();
			}
			catch (Exception ex)
			{
				await jsr.InvokeVoidAsync("alert", "There was a problem getting the games list. " + ex.Message);
			}
		}

		/// <summary>
		/// Wraps each tag from the server in a SelectableListItemModel with Name as its display
		/// property. OnEdit and CancelEdit later flip its Selected flags. No re-render is
		/// requested, since the only caller is OnInitializedAsync, which renders when it completes.
		/// </summary>
		async Task RefreshTagsList()
		{
			// get the list from the server
			try
			{
				// get the tag list
				var data = await Http.GetFromJsonAsync<List<Tag>>("tag/game") ?? new();

				// add it to the list
				if (data != null)
				{
					// Building new wrappers drops any earlier Selected state.
					tags = data.Select(i => new SelectableListItemModel<Tag>(i, "Name")).ToList();
				}

			}
			catch (Exception ex)
			{
				await jsr.InvokeVoidAsync("alert", "There was a problem getting the tags list. " + ex.Message);
			}
		}

		/// <summary>
		/// Reads the chosen file into upload and points game.GameLogoURL at where the file is
		/// expected to be served. Files above 3,000,000 bytes are rejected with an alert before any
		/// data is read.
		/// </summary>
		private async void LoadFile(InputFileChangeEventArgs e)
		{
			try
			{

				// set the filename which we will need to have it be unique
				upload.Name = e.File.Name;

				// check filesize is less than 3MB
				if (e.File.Size > 3000000)
				{
					// A 3,500,000-byte file stops here, so upload.FileData keeps whatever it held
					// before.
					await jsr.InvokeVoidAsync("alert", "File size is too large.  Max size is 3MB.");
					return;
				}

				// create a memory stream to hold the data
				MemoryStream ms = new MemoryStream();

				// max filesize:
				long maxFileSize = 3000000;

				// copy the file into the memorystream buffer
				await e.File.OpenReadStream(maxFileSize).CopyToAsync(ms);

				// store the bytes in the DTO
				// OnSave sends the file only when Name is set and FileData is not empty.
				upload.FileData = ms.ToArray();

				// The URL is made of the configured API base address, the uploads/images path,
				// upload.Id and the chosen file's extension; OnDelete later takes the file name
				// from this URL without its extension to get the id back.
				game.GameLogoURL = $"{Configuration["APIBaseAddress"]}/uploads/images/{upload.Id}{Path.GetExtension(e.File.Name)}";
			}
			catch (Exception ex)
			{
				await jsr.InvokeVoidAsync("alert", "There was a problem reading the file. " + ex.Message);
			}
		}

		/// <summary>
		/// Builds the text for the Tags column; a game whose Tags is null gets an empty string.
		/// </summary>
		private string GetTagsForGames(Game g)
		{

			string str = string.Empty;

			if (g != null && g.Tags != null)
			{
				// Joins the tag names with a comma and space, so tags FPS and Co-op give "FPS,
				// Co-op".
				str = string.Join(", ", g.Tags.Select(x => x.Tag.Name));
			}

			return str;
		}
	}
}
