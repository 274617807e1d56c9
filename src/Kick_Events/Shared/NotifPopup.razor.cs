/*
 * Renders a fixed-position Bootstrap toast that lists the signed-in user's notifications and lets
 * the user act on or delete each one. Show sets the header and the visibility flag, then starts
 * RefreshNotifications. RefreshNotifications puts the token from the auth state provider on the
 * shared HttpClient and replaces the list from the "notification" endpoint. Each card's action
 * buttons go to ActionButton and its trash button goes to DeleteNotification. A successful action
 * or delete removes the notification on the server and fetches the list again. Close clears the
 * header and the list and hides the toast, so the next Show reloads from the server.
 */
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;
using System.Net.Http.Json;



namespace Kick_Events.Shared;

public class NotifPopup : ComponentBase
{
	[Inject]
	private IJSRuntime jsr { get; set; }
	[Parameter]
	public bool IsVisible { get; set; } = false;
	[Parameter]
	public string? HeaderText { get; set; }
	/// <summary>
	/// Replaced as a whole by each refresh rather than edited in place; an empty list makes the
	/// body show the empty-inbox message.
	/// </summary>
	private List<Notification> notifications = new List<Notification>();
	[Inject]
	private HubConnection hubConnection { get; set; }
	/// <summary>
	/// Holds the last token read by RefreshNotifications; its only use is to rebuild the
	/// Authorization header.
	/// </summary>
	private string bearer = string.Empty;
	[Inject]
	private CustomAuthenticationStateProvider authStateProvider { get; set; } = default!;

	[Inject]
	private HttpClient Http { get; set; } = default!;

	[Inject]
	private NavigationManager NavigationManager { get; set; } = default!;

	/// <summary>
	/// Sequence numbers are constant literals, and the ones inside the foreach repeat for every
	/// notification; new elements need numbers of their own rather than shifting existing ones,
	/// because the diff compares frames by these numbers.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// Hiding is done with CSS only, so the toast markup is built even while invisible.
		string visibilityClass = IsVisible ? "d-block" : "d-none";

		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "toast-container p-3 " + visibilityClass);
		builder.AddAttribute(2, "data-bs-autohide", "true");
		builder.AddAttribute(3, "data-bs-delay", "5000");
		builder.AddAttribute(4, "style", "position: fixed; top: 10px; right: 10px;");

		builder.OpenElement(5, "div");
		builder.AddAttribute(6, "class", "toast show");
		builder.AddAttribute(7, "role", "alert");
		builder.AddAttribute(8, "aria-live", "assertive");
		builder.AddAttribute(9, "aria-atomic", "true");

		builder.OpenElement(10, "div");
		builder.AddAttribute(11, "class", "toast-header");
		builder.OpenElement(12, "strong");
		builder.AddAttribute(13, "class", "me-auto");
		builder.AddContent(14, HeaderText);
		builder.CloseElement();
		builder.AddMarkupContent(15, "\r\n\t\t\t");
		builder.OpenElement(16, "button");
		builder.AddAttribute(17, "type", "button");
		builder.AddAttribute(18, "class", "btn-close");
		builder.AddAttribute(19, "aria-label", "Close");
		// Closing also discards the loaded list, not just the visibility.
		builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Close()));
		builder.CloseElement();
		builder.CloseElement();

		builder.AddMarkupContent(21, "\r\n\r\n\t\t");
		builder.OpenElement(22, "div");
		builder.AddAttribute(23, "class", "toast-body");
		builder.AddAttribute(24, "style", "color:#000000;");

		// The empty message and the loop are not exclusive branches; with zero items the loop
		// simply adds nothing after the message.
		if (notifications.Count == 0)
		{
			builder.AddMarkupContent(25, "<h3 style=\"color: black; font-size: 16px;\">\r\n\t\t\t\t\tYou have no notifications in your inbox.\r\n\t\t\t\t</h3>");
		}

		// Each iteration gets its own n, so every button's lambda acts on the notification that
		// card was rendered from.
		foreach (Notification n in notifications)
		{
			builder.OpenElement(26, "div");
			builder.AddAttribute(27, "class", "row");
			builder.OpenElement(28, "div");
			builder.AddAttribute(29, "class", "col-12");
			builder.OpenElement(30, "div");
			builder.AddAttribute(31, "class", "card");
			builder.OpenElement(32, "div");
			builder.AddAttribute(33, "class", "card-body");

			builder.OpenElement(34, "div");
			builder.AddAttribute(35, "class", "col-12");

			builder.OpenElement(36, "p");
			builder.AddAttribute(37, "class", "card-text");
			builder.AddAttribute(38, "style", "color:#000000; font-size: 15px;");
			builder.AddMarkupContent(39, "\r\n\t\t\t\t\t\t\t\t\t\tFrom: ");
			builder.AddContent(40, n.From);
			builder.CloseElement();

			builder.AddMarkupContent(41, "\r\n\r\n\t\t\t\t\t\t\t\t\t");
			builder.AddMarkupContent(42, "<p class=\"card-text pt-2 mb-0\" style=\"color:#000000; font-size: 15px;\">\r\n\t\t\t\t\t\t\t\t\t\tMessage:\r\n\t\t\t\t\t\t\t\t\t</p>\r\n\r\n\t\t\t\t\t\t\t\t\t");

			builder.OpenElement(43, "textarea");
			builder.AddAttribute(44, "class", "form-control small mt-0");
			builder.AddAttribute(45, "style", "font-size: 14px;");
			builder.AddAttribute(46, "id");
			builder.AddAttribute(47, "rows", "3");
			builder.AddAttribute(48, "placeholder", "Message text..");
			// A name-only attribute is rendered as a boolean attribute, which makes the message
			// box read-only.
			builder.AddAttribute(49, "disabled");
			builder.AddContent(50, n.Message);
			builder.CloseElement();

			builder.AddMarkupContent(51, "\r\n\r\n\t\t\t\t\t\t\t\t\t");
			builder.OpenElement(52, "div");
			builder.AddAttribute(53, "class", "row");
			// A button is drawn only when its URL is non-empty; the text is not checked, so a URL
			// with empty text gives a blank button.
			if (!string.IsNullOrEmpty(n.ActionButton1Url))
			{
				builder.OpenElement(54, "div");
				builder.AddAttribute(55, "class", "col");
				builder.OpenElement(56, "button");
				builder.AddAttribute(57, "class", "btn btn-primary px-3 mx-2 my-2 rounded-5 col-auto");
				builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ActionButton(n, 1)));
				builder.AddContent(59, n.ActionButton1Text);
				builder.CloseElement();
				builder.CloseElement();
			}
			if (!string.IsNullOrEmpty(n.ActionButton2Url))
			{
				builder.OpenElement(60, "div");
				builder.AddAttribute(61, "class", "col");
				builder.OpenElement(62, "button");
				builder.AddAttribute(63, "class", "btn btn-primary px-3 mx-2 my-2 rounded-5 col-auto");
				builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ActionButton(n, 2)));
				builder.AddContent(65, n.ActionButton2Text);
				builder.CloseElement();
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();

			builder.AddMarkupContent(66, "\r\n\r\n\t\t\t\t\t\t\t\t");
			builder.OpenElement(67, "div");
			builder.AddAttribute(68, "class", "row");
			builder.OpenElement(69, "div");
			builder.AddAttribute(70, "class", "col-9");
			builder.OpenElement(71, "p");
			builder.AddAttribute(72, "class", "card-text text-muted");
			builder.AddAttribute(73, "style", "font-size: 13px;");
			// Date and time use the current culture's short formats, separated by one space.
			builder.AddContent(74, n.Date.ToShortDateString());
			builder.AddContent(75, " ");
			builder.AddContent(76, n.Date.ToShortTimeString());
			builder.CloseElement();
			builder.CloseElement();

			builder.AddMarkupContent(77, "\r\n\r\n\t\t\t\t\t\t\t\t\t");
			builder.OpenElement(78, "div");
			builder.AddAttribute(79, "class", "col-3");
			builder.OpenElement(80, "button");
			builder.AddAttribute(81, "class", "btn bg-transparent text-black fw-bold mt-1");
			builder.AddAttribute(82, "style", "width: 100%");
			// The trash button deletes straight away by Id, with no confirmation step.
			builder.AddAttribute(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteNotification(n.Id)));
			builder.AddMarkupContent(84, "<i class=\"bi bi-trash3\"></i>");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
	}

	/// <summary>
	/// Nothing is awaited here and this method calls no StateHasChanged; the new header and
	/// visibility are drawn by the StateHasChanged at the end of RefreshNotifications, after its
	/// token and GET calls return.
	/// </summary>
	public async void Show()
	{
		HeaderText = "Notifications";
		IsVisible = true;
		RefreshNotifications();
	}

	/// <summary>
	/// Show goes on before this finishes; a failed GET is alerted here and keeps the old list.
	/// </summary>
	private async Task RefreshNotifications()
	{
		//Attempt to get a new authentication token
		this.bearer = await authStateProvider.GetTokenAsync();

		//Unauthorize client for HTTP protocol
		Http.DefaultRequestHeaders.Remove("Authorization");

		//Reauthorize the client with the token
		Http.DefaultRequestHeaders.Add("Authorization", "Bearer " + this.bearer);

		try
		{
			notifications = await Http.GetFromJsonAsync<List<Notification>>("notification");
		}
		catch (Exception ex)
		{
			await jsr.InvokeVoidAsync("alert", "Unable to get notifications.  " + ex.Message);
		}

		// Reached on both the success path and the alert path, so the visibility set by Show is
		// drawn even when the fetch fails.
		StateHasChanged();
	}

	/// <summary>
	/// Picks the URL and method of button 1 or 2 from the notification, then either calls that URL
	/// or, for Route, navigates. Any other button number leaves url empty and method Route. In that
	/// case "" has no "?", so it becomes "?notificationid=&lt;id&gt;" and that is navigated to.
	/// </summary>
	private async void ActionButton(Notification n, int button)
	{
		string url = string.Empty;
		NotificationButtonMethodType method = NotificationButtonMethodType.Route;
		switch (button)
		{
			case 1:
				url = n.ActionButton1Url;
				method = n.ActionButton1Method;
				break;
			case 2:
				url = n.ActionButton2Url;
				method = n.ActionButton2Method;
				break;
		}



		// Get, Post, Patch and Delete share one pattern: success deletes the notification on the
		// server and refreshes, while failure alerts the response body and leaves the notification
		// in place. Post and Patch send no body.
		switch (method)
		{
			case NotificationButtonMethodType.Get:
				HttpResponseMessage getResponse = await Http.GetAsync(url);
				string getResponseString;
				if(getResponse.IsSuccessStatusCode)
                {
					// DeleteNotification is async void, so this call is not awaited and
					// ActionButton finishes before the delete and refresh do.
					DeleteNotification(n.Id);
				}
                else
                {
					getResponseString = await getResponse.Content.ReadAsStringAsync();
					await jsr.InvokeVoidAsync("alert", "Unable to complete action.  " + getResponseString);
                }
				break;
			case NotificationButtonMethodType.Post:
				HttpResponseMessage postResponse = await Http.PostAsync(url, null);
				if (postResponse.IsSuccessStatusCode)
				{
					DeleteNotification(n.Id);
				}
				else
				{
					string postResponseString = await postResponse.Content.ReadAsStringAsync();
					await jsr.InvokeVoidAsync("alert", "Unable to complete action.  " + postResponseString);
				}
				break;
			case NotificationButtonMethodType.Patch:
				HttpResponseMessage patchResponse = await Http.PatchAsync(url, null);
				if (patchResponse.IsSuccessStatusCode)
				{
					DeleteNotification(n.Id);
				}
				else
				{
					string patchResponseString = await patchResponse.Content.ReadAsStringAsync();
					await jsr.InvokeVoidAsync("alert", "Unable to complete action.  " + patchResponseString);
				}
				break;
			case NotificationButtonMethodType.Delete:
				{
					HttpResponseMessage deleteResponse = await Http.DeleteAsync(url);
					if (deleteResponse.IsSuccessStatusCode)
					{
                        DeleteNotification(n.Id);
					}
					else
					{
						string deleteResponseString = await deleteResponse.Content.ReadAsStringAsync();
						await jsr.InvokeVoidAsync("alert", "Unable to complete action.  " + deleteResponseString);
					}
				}
				break;
			case NotificationButtonMethodType.Route:
				// The notification id is added as a query parameter, using & when the URL already
				// has a query. For example, "event?x=1" becomes "event?x=1&notificationid=<id>"
				// and "event" becomes "event?notificationid=<id>".
				if (url.Contains("?"))
				{
					url += $"&notificationid={n.Id}";
				}
				else
                {
					url += $"?notificationid={n.Id}";
                }
				// A relative URL is resolved against the app's base URI; Close then hides the
				// toast and drops the list.
				NavigationManager.NavigateTo(url);
				Close();
				break;
		}
	}

	/// <summary>
	/// async void so buttons and ActionButton can start it without awaiting; its own awaits run in
	/// order (delete, then refetch, then maybe close).
	/// </summary>
	private async void DeleteNotification(Guid id)
	{
		HttpResponseMessage response = await Http.DeleteAsync($"notification/{id}");
		if (response.IsSuccessStatusCode)
		{
			// The list is fetched again first, so the toast closes after the last one is deleted.
			await RefreshNotifications();

			if(notifications.Count == 0)
			{
				Close();
			}
		}
		else
		{
			// On failure the server's response body goes into the alert and the list is left as it
			// was.
			string responseString = await response.Content.ReadAsStringAsync();
			await jsr.InvokeVoidAsync("alert", "Unable to delete notification.  " + responseString);
		}
	}

	/// <summary>
	/// Resets all three pieces of state so the next Show starts from an empty list. StateHasChanged
	/// is needed when Close runs from DeleteNotification's async continuation, which no event
	/// callback re-renders.
	/// </summary>
	void Close()
	{
		HeaderText = string.Empty;
		notifications = new();
		IsVisible = false;
		StateHasChanged();
	}
}
