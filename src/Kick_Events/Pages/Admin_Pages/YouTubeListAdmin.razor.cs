/*
 * Admin-only page that lists YouTube videos from the "youtubevideo" API and lets the user add,
 * edit or delete them. OnInitializedAsync and each successful save or delete call
 * RefreshVideoList, which replaces youTubeVideos and asks for a re-render. BuildRenderTree builds
 * the table rows and the side form by hand. The form binds to the shared youTubeVideo field, and
 * isEdit decides both the button texts and whether OnSave sends PATCH or POST. OnEdit, CancelEdit
 * and OnDelete switch that shared state, and request failures are reported through browser alert
 * dialogs.
 */
using Blazored.LocalStorage;
using System.Net.Http.Json;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using YouTubeVideo = KickEventsDataTier.Models.YouTubeVideo;
using Microsoft.AspNetCore.Components.QuickGrid;
using System.Net.Http.Headers;

namespace Kick_Events.Pages.Admin_Pages
{
	/// <summary>
	/// Access needs the Admin role; the Route attribute maps /Admin/YouTubeList to this component.
	/// </summary>
	[Authorize(Roles = "Admin")]
	[Route("/Admin/YouTubeList")]
	public class YouTubeListAdmin : ComponentBase
	{
		/// <summary>
		/// Working copy bound to the ID and title inputs. OnEdit points it at a row object from the
		/// list, so typing changes that row in place, while CancelEdit replaces it with a fresh
		/// empty video.
		/// </summary>
		YouTubeVideo youTubeVideo = new YouTubeVideo();
		/// <summary>
		/// Rows of the table; this field is assigned only by RefreshVideoList.
		/// </summary>
		List<YouTubeVideo> youTubeVideos = new List<YouTubeVideo>();
		/// <summary>
		/// True between OnEdit and CancelEdit; it shows the Cancel button and makes OnSave send
		/// PATCH instead of POST.
		/// </summary>
		private bool isEdit;
		/// <summary>
		/// Labels of the submit button and the form heading; OnEdit and CancelEdit always set them
		/// together with isEdit.
		/// </summary>
		private string addEditButtonText = "Add Video";
        private string addEditHeaderText = "Add";
        string bearer = string.Empty;

        [Inject] private Microsoft.Extensions.Configuration.IConfiguration Configuration { get; set; } = default!;
        [Inject] private CustomAuthenticationStateProvider authStateProvider { get; set; }
        [Inject] private HttpClient Http { get; set; } = default!;
		[Inject] private IJSRuntime jsr { get; set; } = default!;
		[Inject] private NavigationManager NavigationManager { get; set; } = default!;

		/// <summary>
		/// Builds the page by hand: a PageTitle, then a row holding a table column (col-8) and a
		/// form column (col-4). Sequence numbers are fixed per source position, so the numbers
		/// inside the foreach repeat for each row, which is how the diff lines up rows between
		/// renders.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<PageTitle>(0);
			builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "YouTube Videos | Admin")));
			builder.CloseComponent();
			builder.AddMarkupContent(3, "\r\n\r\n<br>\r\n<br>\r\n<br>\r\n<br>\r\n<br>\r\n\r\n");

			builder.OpenElement(4, "div");
			builder.AddAttribute(5, "class", "container-fluid");
			builder.AddMarkupContent(6, "<div class=\"row heading tiny-margin\"><div class=\"col-md-auto\"><h1 class=\"animation-element slide-down\">YouTube Videos Admin Panel</h1></div></div>\r\n\r\n\t");

			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "class", "row");

			//video list column
			builder.OpenElement(9, "div");
			builder.AddAttribute(10, "class", "col-8");
			builder.AddAttribute(11, "style", "background-color: #000;");
			builder.AddMarkupContent(12, "<div class=\"row heading tiny-margin justify-content-center pt-3\"><div class=\"col-md-auto\"><h1 style=\"font-size: 20px;\" class=\"animation-element slide-down\">Video List</h1></div></div>\r\n\r\n\t\t\t\r\n\t\t\t");
			builder.OpenElement(13, "div");
			builder.AddAttribute(14, "class", "col-12");
			builder.OpenElement(15, "table");
			builder.AddAttribute(16, "class", "table table-dark table-hover");
			builder.AddMarkupContent(17, "<thead style=\"color: #fff; font-size: 20px; background-color: #333;\"><tr><th scope=\"col\">Action</th>\r\n\t\t\t\t\t\t\t<th scope=\"col\">Id</th>\r\n\t\t\t\t\t\t\t<th scope=\"col\">Title</th>\r\n\t\t\t\t\t\t\t<th scope=\"col\">Controls</th></tr></thead>\r\n\r\n\t\t\t\t\t");
			builder.OpenElement(18, "tbody");
			builder.AddAttribute(19, "class", "table-group-divider");

			// One row per video: a link to its YouTube watch page built from Id, then the Id, the
			// Title, and Edit and Delete buttons.
			foreach (var v in youTubeVideos)
			{
				builder.OpenElement(20, "tr");
				builder.AddAttribute(21, "class", "align-middle");
				builder.AddAttribute(22, "style", "color: #fff; border-block-color: #000; font-size: 18px; background-color: #555;");

				builder.OpenElement(23, "td");
				builder.OpenElement(24, "a");
				builder.AddAttribute(25, "target", "_blank");
				builder.AddAttribute(26, "href", "https://www.youtube.com/watch?v=" + v.Id);
				builder.AddContent(27, "view");
				builder.CloseElement();
				builder.CloseElement();
				builder.AddMarkupContent(28, "\r\n\t\t\t\t\t\t\t\t");

				builder.OpenElement(29, "td");
				builder.AddContent(30, v.Id);
				builder.CloseElement();
				builder.AddMarkupContent(31, "\r\n\t\t\t\t\t\t\t\t");

				builder.OpenElement(32, "td");
				builder.AddContent(33, v.Title);
				builder.CloseElement();
				builder.AddMarkupContent(34, "\r\n\t\t\t\t\t\t\t\t");

				builder.OpenElement(35, "td");
				builder.OpenElement(36, "div");
				builder.AddAttribute(37, "class", "row justify-content-start");
				builder.OpenElement(38, "button");
				builder.AddAttribute(39, "class", "btn btn-primary px-4 mx-1 rounded-5 col-auto");
				// The lambda captures the loop variable v, and foreach gives a fresh v per pass,
				// so each row's button hands its own video to OnEdit.
				builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => OnEdit(v)));
				builder.AddContent(41, "Edit");
				builder.CloseElement();
				builder.AddMarkupContent(42, "\r\n\t\t\t\t\t\t\t\t\t\t");
				builder.OpenElement(43, "button");
				builder.AddAttribute(44, "class", "btn btn-primary px-4 mx-1 rounded-5 col-auto");
				builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => OnDelete(v)));
				builder.AddContent(46, "Delete");
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();

				builder.CloseElement();
			}

			// These four closes end tbody, table, the col-12 div and the col-8 column, in that
			// order.
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(47, "\r\n\r\n\r\n\t\t\r\n\t\t");

			//add / edit column
			builder.OpenElement(48, "div");
			builder.AddAttribute(49, "class", "col-4");
			builder.AddAttribute(50, "style", "background-color: #222;");
			builder.OpenElement(51, "div");
			builder.AddAttribute(52, "class", "row heading tiny-margin justify-content-center pt-3");
			builder.OpenElement(53, "div");
			builder.AddAttribute(54, "class", "col-md-auto");
			builder.OpenElement(55, "h1");
			builder.AddAttribute(56, "style", "font-size: 20px;");
			builder.AddAttribute(57, "class", "animation-element slide-down");
			// The heading reads "Add YouTube Video" or "Edit YouTube Video", depending on
			// addEditHeaderText.
			builder.AddContent(58, addEditHeaderText);
			builder.AddContent(59, " YouTube Video");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(60, "\r\n\r\n\r\n\t\t\t\r\n\t\t\t");

			builder.OpenElement(61, "div");
			builder.AddAttribute(62, "class", "row justify-content-start ps-3 pb-5");
			builder.OpenElement(63, "div");
			builder.AddAttribute(64, "class", "col-12 py-1 px-3");
			builder.AddAttribute(65, "style", "background-color: #171717;");

			builder.OpenComponent<EditForm>(66);
			builder.AddComponentParameter(67, "Model", youTubeVideos);
			// OnValidSubmit runs OnSave only after the EditContext validates. The submit button
			// below has no onclick of its own; it submits the form.
			builder.AddComponentParameter(68, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, OnSave));
			builder.AddAttribute(69, "ChildContent", (RenderFragment<EditContext>)(context => form =>
			{
				form.OpenElement(70, "div");
				form.AddAttribute(71, "class", "row justify-content-start pt-3");
				form.AddMarkupContent(72, "<div class=\"col-2 pt-1\"><p>ID:</p></div>\r\n\r\n\t\t\t\t\t\t\t");
				form.OpenElement(73, "div");
				form.AddAttribute(74, "class", "col-10");
				form.OpenComponent<InputTextArea>(75);
				form.AddComponentParameter(76, "type", "text");
				form.AddComponentParameter(77, "class", "form-control");
				form.AddComponentParameter(78, "id", "");
				form.AddComponentParameter(79, "placeholder", "Video Id");
				// Value, ValueChanged and ValueExpression together form the two-way binding to
				// youTubeVideo.Id. ValueExpression lets the form identify the field for
				// validation.
				form.AddComponentParameter(80, "Value", youTubeVideo.Id);
				form.AddComponentParameter(81, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => youTubeVideo.Id = value));
				form.AddComponentParameter(82, "ValueExpression", (Expression<Func<string>>)(() => youTubeVideo.Id));
				form.CloseComponent();
				form.AddMarkupContent(83, "\r\n\t\t\t\t\t\t\t\t<br>");
				form.CloseElement();
				form.CloseElement();
				form.AddMarkupContent(84, "\r\n\r\n\t\t\t\t\t\t");

				form.OpenElement(85, "div");
				form.AddAttribute(86, "class", "row justify-content-start");
				form.AddMarkupContent(87, "<div class=\"col-2 pt-1\"><p>Roles:</p></div>\r\n\r\n\t\t\t\t\t\t\t");
				form.OpenElement(88, "div");
				form.AddAttribute(89, "class", "col-10");
				form.OpenComponent<InputTextArea>(90);
				form.AddComponentParameter(91, "type", "text");
				form.AddComponentParameter(92, "class", "form-control");
				form.AddComponentParameter(93, "id", "");
				form.AddComponentParameter(94, "placeholder", "Video Description");
				form.AddComponentParameter(95, "Value", youTubeVideo.Title);
				form.AddComponentParameter(96, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => youTubeVideo.Title = value));
				form.AddComponentParameter(97, "ValueExpression", (Expression<Func<string>>)(() => youTubeVideo.Title));
				form.CloseComponent();
				form.AddMarkupContent(98, "\r\n\t\t\t\t\t\t\t\t<br>");
				form.CloseElement();
				form.CloseElement();
				form.AddMarkupContent(99, "\r\n\t\t\t\t\t\t<br>\r\n\r\n\t\t\t\t\t\t\r\n\t\t\t\t\t\t");

				form.OpenElement(100, "div");
				form.AddAttribute(101, "class", "row justify-content-center");
				// A button inside a form defaults to type submit, so clicking this raises
				// OnValidSubmit.
				form.OpenElement(102, "button");
				form.AddAttribute(103, "class", "btn btn-primary px-4 mx-4 mb-5 rounded-5 col-auto");
				form.AddContent(104, addEditButtonText);
				form.CloseElement();
				// Cancel is rendered only in edit mode; its onclick runs CancelEdit, which puts
				// the form back into add mode.
				if (isEdit)
				{
					form.OpenElement(105, "button");
					form.AddAttribute(106, "class", "btn btn-primary px-4 mx-4 mb-5 rounded-5 col-auto");
					form.AddAttribute(107, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
					form.AddContent(108, "Cancel");
					form.CloseElement();
				}
				form.CloseElement();
			}));
			builder.CloseComponent();

			// Closes the two form wrappers, the col-4 column, the row and the container-fluid div
			// opened at the top.
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

        /// <summary>
        /// Switches the form into edit mode for the chosen row. The form then edits the list's own
        /// object, not a copy, and the next OnSave sends it with PATCH.
        /// </summary>
        private async void OnEdit(YouTubeVideo video)
		{
            isEdit = true;
            
			youTubeVideo = video;

			//update button text
			addEditButtonText = $"Update Video";
			addEditHeaderText = "Edit";
		}

		/// <summary>
		/// Returns to add mode: clears isEdit, restores the button and heading text and gives the
		/// form a new empty video. It also runs after every successful save or delete.
		/// </summary>
		private void CancelEdit()
		{
			isEdit = false;
			addEditButtonText = "Add Video";
            addEditHeaderText = "Add";
            youTubeVideo = new YouTubeVideo();
		}

		/// <summary>
		/// Asks for browser confirmation, then calls DELETE youtubevideo/{Id}. On success the form
		/// is reset and the list reloaded. A non-success status shows an alert with the reason
		/// phrase and response body. An exception thrown by the request or a JS call shows its
		/// message instead.
		/// </summary>
		private async void OnDelete(YouTubeVideo video)
		{
			// Cancelling the confirm dialog returns false and stops here, before any request is
			// sent.
			if (!(await jsr.InvokeAsync<bool>("confirm", $"Are you sure you want to delete the video '{video.Id}'?")))
			{
				return;
			}

            youTubeVideo = video;
			
			try
			{
				var response = await Http.DeleteAsync($"youtubevideo/{video.Id}");

				if (response.IsSuccessStatusCode)
				{
					CancelEdit();
					await RefreshVideoList();
				}	
				else
				{
					Console.WriteLine($"Error: {response.ReasonPhrase}");
					await jsr.InvokeVoidAsync("alert", $"There was a problem deleting the video.  Error: {response.ReasonPhrase}, {await response.Content.ReadAsStringAsync()}");
				}
			}
			catch (Exception ex)
			{
				await jsr.InvokeVoidAsync("alert", $"There was a problem deleting the video: '{video.Id}'. {ex.Message}");
			}
		}


		protected override async Task OnInitializedAsync()
		{
			await RefreshVideoList();
		}

		/// <summary>
		/// Fetches the full list with GET youtubevideo; a null result keeps the previous list.
		/// StateHasChanged is called explicitly because handlers such as OnDelete start from void
		/// lambdas. The component re-renders when they reach their first await, not when the
		/// request finishes.
		/// </summary>
		private async Task RefreshVideoList()
		{
			var list = await Http.GetFromJsonAsync<List<YouTubeVideo>>("youtubevideo");
			if (list != null)
			{
				youTubeVideos = list;
			}

			StateHasChanged();
		}

		/// <summary>
		/// Submit handler for the form. In edit mode it PATCHes the working video to youtubevideo;
		/// otherwise it POSTs it as a new video. Success resets the form to add mode and reloads
		/// the list. A non-success status or an exception shows an alert and leaves the typed
		/// values in the form so they can be sent again.
		/// </summary>
		private async Task OnSave()
		{
            if(isEdit)
            {
                try
                {
                    var response = await Http.PatchAsJsonAsync($"youtubevideo", youTubeVideo);

                    if (response.IsSuccessStatusCode)
                    {
                        CancelEdit();
                        await RefreshVideoList();
                    }
                    else
                    {
                        Console.WriteLine($"Error: {response.ReasonPhrase}");
                        await jsr.InvokeVoidAsync("alert", $"There was a problem editing the video.  Error: {response.ReasonPhrase}, {await response.Content.ReadAsStringAsync()}");
                    }
                }
                catch (Exception ex)
                {
                    await jsr.InvokeVoidAsync("alert", $"There was a problem editing the video: '{youTubeVideo.Id}'. {ex.Message}");
                }
            }

            //Add
            else
            {
                try
                {
					var response = await Http.PostAsJsonAsync($"youtubevideo", youTubeVideo);


					if (response.IsSuccessStatusCode)
					{
						// Clears the form before the reload; CancelEdit afterwards also sets a new
						// empty video and restores the add-mode labels.
						youTubeVideo = new YouTubeVideo();
						await RefreshVideoList();
						CancelEdit();
					}
					else
					{
						Console.WriteLine($"Error: {response.ReasonPhrase}");
						await jsr.InvokeVoidAsync("alert", $"There was a problem adding the video.  Error: {response.ReasonPhrase}, {await response.Content.ReadAsStringAsync()}");
					}
				}
				catch (Exception ex)
				{
					await jsr.InvokeVoidAsync("alert", $"There was a problem adding the video: '{youTubeVideo.Id}'. {ex.Message}");
				}

			}
		}		
	}
}
