/*
 * Admin-only Blazor page that lists game account types from the API and lets an admin add, edit or
 * delete them, each with an optional logo image. The hand-built render tree draws a name-sorted
 * table beside an EditForm bound to the single gameAccountType field; Edit puts a table row into
 * that field, and isEdit plus the header and button texts switch the form between add and update
 * mode. Saving sends the record as JSON (POST to add, PATCH to edit) and then, if a file was
 * picked, posts the buffered file from the upload field separately. Deleting removes the record
 * first and its logo file second. After each successful change, CancelEdit resets the form and
 * RefreshGameAccountTypeList fetches the list again; the refresh also runs on first load. Failures
 * are shown with a JavaScript alert and are not rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Kick_Events.Models;
using KickEventsDataTier.DTO;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;

namespace Kick_Events.Pages.Admin_Pages;

[Authorize(Roles = "Admin")]
[Route("/Admin/GameAccountTypes")]
public class GamesAccountTypes : ComponentBase {

	[Inject]
	IConfiguration? Configuration { get; set; }

	[Inject]
	private CustomAuthenticationStateProvider authStateProvider { get; set; }

    [Inject]
    private HttpClient Http { get; set; }

    [Inject]
    private IJSRuntime jsr { get; set; }

    [Inject]
	private NavigationManager NavigationManager { get; set; } = default!;

	/// <summary>
	/// The one object the form edits: a fresh instance in add mode, or the very list element handed
	/// to OnEdit, so typing in the form changes the shown table row as well.
	/// </summary>
	GameAccountType gameAccountType = new GameAccountType();
	/// <summary>
	/// Holds the picked logo until OnSave posts it; LoadFile fills Name and FileData and builds
	/// IconURL from its Id, and CancelEdit swaps in a new instance so a file picked earlier is not
	/// sent with the next save.
	/// </summary>
	FileUploadDTO upload = new FileUploadDTO();

	/// <summary>
	/// Replaced whole by RefreshGameAccountTypeList with a list sorted by Name; BuildRenderTree
	/// walks it on every render.
	/// </summary>
	List<GameAccountType> gameAccountTypes = new List<GameAccountType>();
	string addEditButtonText = "Add Account Type";
	string addEditHeaderText = "Add";
	string bearer = string.Empty ;



    /// <summary>
    /// Makes OnSave send PATCH instead of POST, and makes the form draw the Cancel button.
    /// </summary>
    bool isEdit = false;

	/// <summary>
	/// Each sequence number stands for one position in this code, so the loop reuses 20 to 45 for
	/// every row and the diff matches rows by their place in the list.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder) {
		builder.OpenComponent<PageTitle>(0);
		builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Game Account Types | Admin")));
		builder.CloseComponent();
		builder.AddMarkupContent(3, "\r\n\r\n<br>\r\n<br>\r\n<br>\r\n<br>\r\n<br>\r\n\r\n");

		builder.OpenElement(4, "div");
		builder.AddAttribute(5, "class", "container-fluid");
		builder.AddMarkupContent(6, "<div class=\"row heading tiny-margin\"><div class=\"col-md-auto\"><h1 class=\" slide-down\">Games Account Type Admin</h1></div></div>\r\n\r\n\t");

		builder.OpenElement(7, "div");
		builder.AddAttribute(8, "class", "row");

		// List of account types
		builder.OpenElement(9, "div");
		builder.AddAttribute(10, "class", "col-8");
		builder.AddAttribute(11, "style", "background-color: #000;");
		builder.AddMarkupContent(12, "<div class=\"row heading tiny-margin justify-content-center pt-3\"><div class=\"col-md-auto\"><h1 style=\"font-size: 20px;\" class=\" slide-down\">Account Type</h1></div></div>\r\n\r\n\t\t\t\r\n\t\t\t");
		builder.OpenElement(13, "div");
		builder.AddAttribute(14, "class", "col-12");
		builder.OpenElement(15, "table");
		builder.AddAttribute(16, "class", "table table-dark table-hover");
		builder.AddMarkupContent(17, "<thead style=\"color: #fff; font-size: 16px; background-color: #333;\"><tr><th scope=\"col\">Name</th>\r\n\t\t\t\t\t\t\t<th scope=\"col\">Description</th>\r\n\t\t\t\t\t\t\t<th scope=\"col\">Icon</th>\r\n\t\t\t\t\t\t\t<th scope=\"col\">Controls</th></tr></thead>\r\n\r\n\t\t\t\t\t");
		builder.OpenElement(18, "tbody");
		builder.AddAttribute(19, "class", "table-group-divider");

		// Each Edit and Delete handler captures its own row object g, so the click acts on that
		// exact instance.
		foreach (var g in gameAccountTypes) {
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
			// A type with no IconURL gets an empty Icon cell rather than an img with no source.
			if (!string.IsNullOrEmpty(g.IconURL)) {
				builder.OpenElement(30, "img");
				builder.AddAttribute(31, "src", g.IconURL);
				builder.AddAttribute(32, "style", "height:50px");
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.AddMarkupContent(33, "\r\n\t\t\t\t\t\t\t\t");

			builder.OpenElement(34, "td");
			builder.OpenElement(35, "div");
			builder.AddAttribute(36, "class", "row justify-content-start");

			builder.OpenElement(37, "button");
			builder.AddAttribute(38, "class", "btn btn-primary px-3 mx-1 my-1 rounded-5 col-auto");
			builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnEdit(g)));
			builder.AddContent(40, "Edit");
			builder.CloseElement();
			builder.AddMarkupContent(41, "\r\n\t\t\t\t\t\t\t\t\t\t");

			builder.OpenElement(42, "button");
			builder.AddAttribute(43, "class", "btn btn-red px-3 mx-1 my-1 rounded-5 col-auto");
			// OnDelete returns void, so the callback's automatic re-render happens before its
			// awaits finish; the later StateHasChanged in RefreshGameAccountTypeList is what shows
			// the shortened list.
			builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnDelete(g)));
			builder.AddContent(45, "Delete");
			builder.CloseElement();

			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(46, "\r\n\r\n\r\n\t\t\r\n\t\t");

		// Add / edit form
		builder.OpenElement(47, "div");
		builder.AddAttribute(48, "class", "col-4");
		builder.AddAttribute(49, "style", "background-color: #222;");
		builder.OpenElement(50, "div");
		builder.AddAttribute(51, "class", "row heading tiny-margin justify-content-center pt-3");
		builder.OpenElement(52, "div");
		builder.AddAttribute(53, "class", "col-md-auto");
		builder.OpenElement(54, "h1");
		builder.AddAttribute(55, "style", "font-size: 20px;");
		builder.AddAttribute(56, "class", " slide-down");
		// With the texts set by OnEdit the heading reads "Edit Game Account Type"; after
		// CancelEdit it reads "Add Game Account Type".
		builder.AddContent(57, addEditHeaderText);
		builder.AddContent(58, " Game Account Type");
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(59, "\r\n\r\n\t\t\t\r\n\t\t\t");

		builder.OpenElement(60, "div");
		builder.AddAttribute(61, "class", "row justify-content-start ps-3 pb-5");
		builder.OpenElement(62, "div");
		builder.AddAttribute(63, "class", "col-12 py-1 px-3");
		builder.AddAttribute(64, "style", "background-color: #171717;");

		// OnSave runs only after DataAnnotationsValidator finds no errors for the current model;
		// otherwise ValidationSummary lists them and nothing is sent.
		builder.OpenComponent<EditForm>(65);
		builder.AddComponentParameter(66, "Model", gameAccountType);
		builder.AddComponentParameter(67, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, OnSave));
		builder.AddAttribute(68, "ChildContent", (RenderFragment<EditContext>)(context => form => {
			form.OpenComponent<DataAnnotationsValidator>(69);
			form.CloseComponent();
			form.AddMarkupContent(70, "\r\n\t\t\t\t\t\t");
			form.OpenComponent<ValidationSummary>(71);
			form.CloseComponent();
			form.AddMarkupContent(72, "\r\n\r\n\t\t\t\t\t\t");

			// Name
			form.OpenElement(73, "div");
			form.AddAttribute(74, "class", "row justify-content-start pt-3");
			form.AddMarkupContent(75, "<div class=\"col-2 pt-1\"><p>Account Type Name:</p></div>\r\n\r\n\t\t\t\t\t\t\t");
			form.OpenElement(76, "div");
			form.AddAttribute(77, "class", "col-10");
			form.OpenComponent<InputText>(78);
			form.AddAttribute(79, "type", "text");
			form.AddAttribute(80, "class", "form-control");
			form.AddAttribute(81, "id", "");
			form.AddAttribute(82, "placeholder", "Game Account Type Name");
			form.AddComponentParameter(83, "Value", gameAccountType.Name);
			form.AddComponentParameter(84, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { gameAccountType.Name = value; }));
			// The expression tells the validator which model property this input belongs to, so
			// its messages are tied to Name.
			form.AddComponentParameter(85, "ValueExpression", (Expression<Func<string>>)(() => gameAccountType.Name));
			form.CloseComponent();
			form.AddMarkupContent(86, "\r\n\t\t\t\t\t\t\t\t<br>");
			form.CloseElement();
			form.CloseElement();
			form.AddMarkupContent(87, "\r\n\r\n\t\t\t\t\t\t\r\n\t\t\t\t\t\t");

			// Description
			form.OpenElement(88, "div");
			form.AddAttribute(89, "class", "row justify-content-start");
			form.AddMarkupContent(90, "<div class=\"col-2 pt-1\"><p>Description:</p></div>\r\n\r\n\t\t\t\t\t\t\t");
			form.OpenElement(91, "div");
			form.AddAttribute(92, "class", "col-10");
			form.OpenComponent<InputTextArea>(93);
			form.AddAttribute(94, "type", "text");
			form.AddAttribute(95, "class", "form-control");
			form.AddAttribute(96, "id", "");
			form.AddAttribute(97, "placeholder", "Game Description");
			form.AddComponentParameter(98, "Value", gameAccountType.Description);
			form.AddComponentParameter(99, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { gameAccountType.Description = value; }));
			form.AddComponentParameter(100, "ValueExpression", (Expression<Func<string>>)(() => gameAccountType.Description));
			form.CloseComponent();
			form.AddMarkupContent(101, "\r\n\t\t\t\t\t\t\t\t<br>");
			form.CloseElement();
			form.CloseElement();
			form.AddMarkupContent(102, "\r\n\r\n\t\t\t\t\t\t\r\n\t\t\t\t\t\t");

			// Logo
			form.OpenElement(103, "div");
			form.AddAttribute(104, "class", "row justify-content-start");
			form.AddMarkupContent(105, "<div class=\"col-2 pt-1\"><p>Logo:</p></div>\r\n\r\n\t\t\t\t\t\t\t");
			form.OpenElement(106, "div");
			form.AddAttribute(107, "class", "col-10");
			form.OpenComponent<InputFile>(108);
			form.AddAttribute(109, "class", "form-control");
			form.AddAttribute(110, "type", "file");
			// LoadFile runs as soon as a file is chosen, before any submit, so the file is already
			// buffered and IconURL already set when OnSave runs.
			form.AddComponentParameter(111, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, LoadFile));
			form.CloseComponent();
			form.AddMarkupContent(112, "\r\n\t\t\t\t\t\t\t\t<br>");
			form.CloseElement();
			form.CloseElement();
			form.AddMarkupContent(113, "\r\n\r\n\t\t\t\t\t\t<br>\r\n\t\t\t\t\t\t<br>\r\n\r\n\t\t\t\t\t\t\r\n\t\t\t\t\t\t");

			// Buttons
			form.OpenElement(114, "div");
			form.AddAttribute(115, "class", "row justify-content-center");
			// Having no type attribute, this button acts as the form's submit button and triggers
			// validation and then OnSave.
			form.OpenElement(116, "button");
			form.AddAttribute(117, "class", "btn btn-primary px-4 mx-4 mb-3 rounded-5 col-auto");
			form.AddContent(118, addEditButtonText);
			form.CloseElement();
			if (isEdit) {
				form.OpenElement(119, "button");
				// An explicit button type keeps Cancel from submitting the form.
				form.AddAttribute(120, "type", "button");
				form.AddAttribute(120, "class", "btn btn-primary px-4 mx-4 mb-3 rounded-5 col-auto");
				// The list is loaded again, so the rows drop the unsaved edits the form wrote into them.
				form.AddAttribute(121, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => { CancelEdit(); await RefreshGameAccountTypeList(); }));
				form.AddContent(122, "Cancel");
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
	/// Stores the row object itself rather than a copy; on save the PATCH sends that object with
	/// its Id, and the header and button texts switch to update wording.
	/// </summary>
	private void OnEdit(GameAccountType gameAccountType) {
		isEdit = true;
		this.gameAccountType = gameAccountType;
		this.addEditButtonText = "Update Account Type";
		this.addEditHeaderText = "Edit";

	}

	/// <summary>
	/// Puts the form back into add mode with an empty model and an empty upload; it touches neither
	/// the table nor the server.
	/// </summary>
	private void CancelEdit() {
		isEdit = false;
		this.addEditButtonText = "Add Account Type";
		this.addEditHeaderText = "Add";
		this.gameAccountType = new GameAccountType();
		upload = new FileUploadDTO();
	}

	/// <summary>
	/// Asks for confirmation through the browser's confirm dialog; a false answer returns before
	/// any request is made.
	/// </summary>
	private async void OnDelete(GameAccountType gameAccountType) {
        var confirmed = await jsr.InvokeAsync<bool>("confirm", $"Are you sure you want to delete the game '{gameAccountType.Name}'?");
        if (confirmed == false) {
            return;
        }

		try {

			// The record is deleted first; its logo is only removed once the API has accepted that
			// delete.
			HttpResponseMessage response = await Http.DeleteAsync($"gameaccounttype/{gameAccountType.Id}");
			if (response.IsSuccessStatusCode) {

				// Delete the logo if it exists
				if (!string.IsNullOrEmpty(gameAccountType.IconURL)) {
					// The file id is the logo URL's file name without its extension, matching how
					// LoadFile builds the URL; for example ".../uploads/images/abc.png" gives
					// "abc".
					var fileId = Path.GetFileNameWithoutExtension(gameAccountType.IconURL);

					HttpResponseMessage logoResponse = await Http.DeleteAsync($"file/{fileId}");
					// A failed logo delete only raises an alert; the record stays deleted and the
					// form reset and refresh below still run.
					if (logoResponse.IsSuccessStatusCode == false) {
						Console.WriteLine($"Unable to delete file with id {fileId}");
						await jsr.InvokeVoidAsync("alert", $"There was a problem deleting the logo.  Error: {logoResponse.ReasonPhrase}, {await logoResponse.Content.ReadAsStringAsync()}");
					}
				}

				// Resetting here also leaves edit mode if the deleted row was the one open in the
				// form.
				CancelEdit();
				await RefreshGameAccountTypeList();

			}
			else {
				Console.WriteLine($"Error: {response.ReasonPhrase}");
				await jsr.InvokeVoidAsync("alert", $"There was a problem deleting the game account type.  Error: {response.ReasonPhrase}, {await response.Content.ReadAsStringAsync()}");
			}

		}
		catch (Exception ex) {
			await jsr.InvokeVoidAsync("alert", $"There was a problem deleting the game account type: '{gameAccountType.Name}'. {ex.Message}");
		}



	}

	/// <summary>
	/// Loads the table once when the page first starts; later loads happen only after a save, a
	/// delete or a cancel.
	/// </summary>
	protected override async Task OnInitializedAsync() {
		await RefreshGameAccountTypeList();
	}

	/// <summary>
	/// Edit mode PATCHes the bound object; add mode first checks that a name is present and then
	/// POSTs. In both modes the logo is posted only after the record call succeeds.
	/// </summary>
	private async Task OnSave() {

		if (isEdit) {
			
			try {
				HttpResponseMessage response = await Http.PatchAsJsonAsync("gameaccounttype", gameAccountType);
				if (response.IsSuccessStatusCode) {					
					//Upload the logo if there is one
					if (!string.IsNullOrEmpty(upload.Name) && upload.FileData.Length > 0) {
						HttpResponseMessage logoResponse = await Http.PostAsJsonAsync("file", upload);
						// A failed upload only raises an alert; the record was already saved with
						// the IconURL that LoadFile built.
						if (logoResponse.IsSuccessStatusCode == false) {
							await jsr.InvokeVoidAsync("alert", $"Error uploading file: {logoResponse.ReasonPhrase}, {await logoResponse.Content.ReadAsStringAsync()}");
						}
					}

					// Reached only on success; on a failed PATCH the form stays in edit mode with
					// the typed values so the admin can retry.
					CancelEdit();
					await RefreshGameAccountTypeList();
				} else {
					Console.WriteLine($"Error: {response.ReasonPhrase}");
					await jsr.InvokeVoidAsync("alert", $"There was a problem editing the game account type.  Error: {response.ReasonPhrase}, {await response.Content.ReadAsStringAsync()}");
				}


			} catch (Exception ex) {
				await jsr.InvokeVoidAsync("alert", $"There was a problem editing the game account type: '{gameAccountType.Name}'. {ex.Message}");
			}

		} else {
			try {
				// In add mode an empty name stops the save with an alert before any request is
				// made.
				if (string.IsNullOrEmpty(gameAccountType.Name)) {
					await jsr.InvokeVoidAsync("alert", $"Please enter a name for the game account type.");
					return;
				}

				HttpResponseMessage response = await Http.PostAsJsonAsync("gameaccounttype", gameAccountType);
				if (response.IsSuccessStatusCode) {

					// The POST reply is read back as a GameAccountType; if it yields null, the
					// admin is alerted and the form keeps its input.
					var result = await response.Content.ReadFromJsonAsync<GameAccountType>();
					if (result != null) {
						this.gameAccountType = result;

						//Upload the logo if there is one
						if (!string.IsNullOrEmpty(upload.Name) && upload.FileData.Length > 0) {
							HttpResponseMessage logoResponse = await Http.PostAsJsonAsync("file", upload);
							if (logoResponse.IsSuccessStatusCode == false) {
								await jsr.InvokeVoidAsync("alert", $"Error uploading file: {logoResponse.ReasonPhrase}, {await logoResponse.Content.ReadAsStringAsync()}");
							}
						}

						// The form model is cleared before the list reload, and CancelEdit then
						// also resets the texts and the upload.
						this.gameAccountType = new GameAccountType();
						await RefreshGameAccountTypeList();
						CancelEdit();
					} else {
						await jsr.InvokeVoidAsync("alert", $"There was a problem adding the game account type.  Error: {response.ReasonPhrase}, {await response.Content.ReadAsStringAsync()}");
					}




				} else {
					Console.WriteLine($"Error: {response.ReasonPhrase}");
					await jsr.InvokeVoidAsync("alert", $"There was a problem adding the game account type.  Error: {response.ReasonPhrase}, {await response.Content.ReadAsStringAsync()}");
				}


			} catch (Exception ex) {
				await jsr.InvokeVoidAsync("alert", $"There was a problem adding the game account type: '{gameAccountType.Name}'. {ex.Message}");
			}

		}
	}


	/// <summary>
	/// Fetches all types, sorts them by Name and redraws; on failure it alerts and leaves the
	/// previous list in place.
	/// </summary>
	private async Task RefreshGameAccountTypeList() {
		try {
			// A null JSON body becomes an empty list, so the table is emptied rather than left
			// unchanged.
			var list = await Http.GetFromJsonAsync<List<GameAccountType>>("gameaccounttype") ?? new List<GameAccountType>();

			if (list != null) {
				gameAccountTypes = list.OrderBy(x => x.Name).ToList();
			}
			// Needed because some callers return void to their event callbacks, so Blazor would
			// not otherwise re-render after this await finishes.
			StateHasChanged();

		} catch (Exception ex) {
			await jsr.InvokeVoidAsync("alert", $"There was a problem getting the games account types list. {ex.Message}");
		}

	}

	/// <summary>
	/// Reads the whole chosen file into memory so OnSave can post it as part of the JSON upload
	/// object.
	/// </summary>
	private async void LoadFile(InputFileChangeEventArgs e) {
		try {

			this.upload.Name = e.File.Name;
			// Files over 3,000,000 bytes are refused with an alert; exactly 3,000,000 bytes is
			// still accepted.
			if (e.File.Size > 3_000_000) {
				await jsr.InvokeVoidAsync("alert", $"File size is too large.  Max size is 3MB.");
				return;
			}

			var ms = new MemoryStream();
			// The same limit is passed to OpenReadStream, which throws if the stream exceeds it;
			// the catch below turns that into an alert.
			await e.File.OpenReadStream(maxAllowedSize: 3_000_000).CopyToAsync(ms);    // Max Banner Size is 3MB
			upload.FileData = ms.ToArray();
			// The URL is built from the configured API base address, the upload's Id and the
			// original file extension, and is stored on the record before the file itself has been
			// uploaded.
			gameAccountType.IconURL = $"{Configuration["APIBaseAddress"]}/uploads/images/{upload.Id}{Path.GetExtension(e.File.Name)}";
		} catch (Exception ex) {
			await jsr.InvokeVoidAsync("alert", "There was a problem reading the file. " + ex.Message);
		}
	}

}
