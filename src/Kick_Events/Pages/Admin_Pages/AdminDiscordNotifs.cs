/*
 * Blazor admin page where a user types a global announcement and posts it to a server endpoint
 * that relays it to Discord. BuildRenderTree lays out the page and binds the textarea to Section1.
 * Its button runs SendNotification, which disables the button and sends the URL-encoded text as a
 * query string. It then re-enables the button, clears the text on success and reports the outcome
 * with a browser alert.
 */
using System;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Kick_Events.Pages.Admin_Pages
{
	[Route("/Admin/Notifications/Discord")]
	public class AdminDiscordNotifs : ComponentBase
	{
		[Inject]
		private IJSRuntime JSRuntime { get; set; }

		[Inject]
		private AuthenticationStateProvider AuthenticationStateProvider { get; set; }

		[Inject]
		private HttpClient Http { get; set; }

		[Inject]
		private NavigationManager NavigationManager { get; set; }

		[Inject]
		private CustomAuthenticationStateProvider authStateProvider { get; set; }

		private Account profileAccount { get; set; } = new Account();

		/// <summary>
		/// Bound to the button's disabled attribute; set while a send is in progress and reset in
		/// both result branches.
		/// </summary>
		private bool SubmitDisabled { get; set; }
		public class CasterApplicationFormData
		{
			public string AnnouncementType { get; set; } = string.Empty;
			public string Section1 { get; set; } = string.Empty;
		}
		private CasterApplicationFormData formData { get; set; } = new CasterApplicationFormData();
		private string AnnouncementType { get; set; } = String.Empty;
		private string Section1 { get; set; } = String.Empty;

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// Sequence numbers are fixed literals, one per call site, so Blazor's diffing can
			// match frames between renders; they must stay unique and constant.
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "container-fluid");
			builder.AddMarkupContent(2, "<br><br><br><br><br>\r\n\r\n\t");
			builder.AddMarkupContent(3, "<div class=\"row heading tiny-margin\"><div class=\"col-md-auto\"><h1 class=\" slide-down\">Discord Notifications</h1></div></div>\r\n\r\n\t");

			// Announcements section
			builder.OpenElement(4, "div");
			builder.AddAttribute(5, "class", "row");
			builder.AddMarkupContent(6,
				"<div class=\"col-3\" style=\"background-color: #222;\"><p>\r\n" +
				"\t\t\t\tThese notifications get sent out to the entire server and with @everyone. Do not send a notification without express permission.\r\n" +
				"\t\t\t\tThe website will be automatically inserted at the bottom of the post.\r\n" +
				"\t\t\t</p></div>\r\n\r\n\t\t");

			// Announcements card
			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "class", "col-9");
			builder.AddAttribute(9, "style", "background-color: #000;");
			builder.AddMarkupContent(10, "<div class=\"row heading tiny-margin justify-content-center pt-3\"><div class=\"col-md-auto\"><h1 style=\"font-size: 20px;\" class=\" slide-down\">Send Discord Notification</h1></div></div>\r\n\r\n\t\t\t");

			builder.OpenElement(11, "div");
			builder.AddAttribute(12, "class", "col-12 px-5 pb-5");
			builder.OpenElement(13, "div");
			builder.AddAttribute(14, "class", "card");
			builder.OpenElement(15, "div");
			builder.AddAttribute(16, "class", "card-body");
			builder.AddMarkupContent(17, "<p class=\"card-text pt-4\" style=\"color:#000000;\">Global Announcement Message:</p>\r\n\r\n\t\t\t\t\t\t");

			builder.OpenComponent<InputTextArea>(18);
			builder.AddComponentParameter(19, "class", "form-control");
			builder.AddComponentParameter(20, "rows", "2");
			// Value, ValueChanged and ValueExpression together form the two-way binding: each edit
			// writes back into Section1, which the next render and SendNotification read.
			builder.AddComponentParameter(21, "Value", Section1);
			builder.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Section1 = value));
			builder.AddComponentParameter(23, "ValueExpression", (Expression<Func<string>>)(() => Section1));
			builder.CloseComponent();
			builder.AddMarkupContent(24, "\r\n\r\n\r\n\t\t\t\t\t\t");

			builder.OpenElement(25, "button");
			// Creating the callback with this as receiver makes the component re-render when the
			// handler yields and when it finishes, so the disabled button and cleared text appear.
			builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendNotification));
			builder.AddAttribute(27, "class", "btn btn-primary px-4 mx-4 my-3 rounded-5 col-auto");
			// When false, Blazor leaves the disabled attribute out of the element, enabling the
			// button.
			builder.AddAttribute(28, "disabled", SubmitDisabled);
			builder.AddContent(29, "Send");
			builder.CloseElement();

			// Closes the card-body div; the timestamp below sits inside the card but outside its
			// body.
			builder.CloseElement();
			builder.AddMarkupContent(30, "\r\n\r\n\t\t\t\t\t");

			builder.OpenElement(31, "div");
			builder.AddAttribute(32, "class", "col-2 offset-10 pe-2");
			builder.OpenElement(33, "p");
			builder.AddAttribute(34, "class", "card-text");
			builder.OpenElement(35, "small");
			builder.AddAttribute(36, "class", "text-muted");
			// DateTime.Now is read on every render, so this shows when the page last re-rendered,
			// not when a message was sent.
			builder.AddContent(37, DateTime.Now.ToShortDateString());
			builder.AddContent(38, " at ");
			builder.AddContent(39, DateTime.Now.ToShortTimeString());
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			// Closes, in order, the card, col-12, col-9, row and container-fluid divs.
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		private async Task SendNotification()
		{
			// Set before the first await, so the render that runs when the handler yields already
			// shows the button disabled during the request.
			SubmitDisabled = true;

			// Encoding keeps spaces, & or # in the message from breaking the query string; the
			// body is null, so the query carries all the data.
			var req = await Http.PostAsync($"discord/SendKTNGlobalAnnouncement?message={System.Web.HttpUtility.UrlEncode(Section1)}&channelId=DISCORD_CHANNEL_ID", null);
			if (req.IsSuccessStatusCode)
			{
				SubmitDisabled = false;
				Section1 = string.Empty;
				await JSRuntime.InvokeVoidAsync("alert", "Notification sent successfully");
			}
			else
			{
				// The typed text is kept on failure so it can be resent without retyping.
				SubmitDisabled = false;
				await JSRuntime.InvokeVoidAsync("alert", "Error sending notification");
			}
		}
	}
}
