/*
 * Shows a button that turns on browser push notifications for ProfileAccount, or a notice once
 * they are on. OnInitializedAsync asks the blazorPushNotifications JavaScript object whether they
 * are already enabled. A click runs EnableNotifications, which asks the same object for a
 * subscription, tags it with the account Id and PUTs it to notification/subscribe before setting
 * the flag and re-rendering.
 */
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Net.Http.Json;

namespace Kick_Events.Shared;
public class NotificationPrompt : ComponentBase
{
    [Parameter]
    public Account? ProfileAccount { get; set; }
	[Inject]
	private HttpClient Http { get; set; }
	[Inject]
	private IJSRuntime jsr { get; set; }

    bool isNotificationEnabled = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing renders without an account, since EnableNotifications tags the subscription with
        // its Id.
        if (ProfileAccount is null)
        {
            return;
        }

        if (isNotificationEnabled)
        {
            builder.AddMarkupContent(0, "<p><span class=\"colored\">Push notifications are enabled.</span>\r\n\t\t\t<br>\r\n\t\t\tTo disable push notifications, change your browser settings.\r\n\t\t</p>\r\n\t\t<br>");
            return;
        }

        builder.OpenElement(1, "button");
        builder.AddAttribute(2, "class", "btn btn-primary px-4 rounded-5 mx-1 my-4 col-auto");
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EnableNotifications()));
        builder.AddContent(4, "Enable Push Notifications");
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        isNotificationEnabled = await jsr.InvokeAsync<bool>("blazorPushNotifications.isNotificationsEnabled");
    }

    /// <summary>
    /// async void: the click handler cannot await this, so every failure is caught here.
    /// </summary>
    private async void EnableNotifications()
    {
        if (ProfileAccount is Account)
        {
            try
            {
                var subscription = await jsr.InvokeAsync<NotificationSubscription>("blazorPushNotifications.requestSubscription");

                // A null result leaves the flag false, so the button stays with no message shown.
                if (subscription is not null)
                {
                    subscription.UserId = ProfileAccount.Id.ToString();

                    var response = await Http.PutAsJsonAsync("notification/subscribe", subscription);
                    // A non-success status throws here, so the flag is set only after the server
                    // accepts; the catch only writes to the console.
                    response.EnsureSuccessStatusCode();
                    isNotificationEnabled = true;
                    StateHasChanged();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error subscribing to notifications: " + ex.Message);
            }
        }
    }
}
