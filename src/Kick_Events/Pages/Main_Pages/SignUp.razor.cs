/*
 * Registers a user from the sign-up form. If the chosen platform is Kick, it first fetches the
 * channel record from the configured channels endpoint and copies its profile picture URL into the
 * form model; a failed lookup only logs, and registration goes on. It then posts the model to the
 * register endpoint, shows the server's message, and goes to the login page on success. isDisabled
 * is set before the post and cleared on every outcome that doesn't navigate away.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using KickEventsDataTier.Auth;
using KickEventsDataTier.Enum;
using KickEventsDataTier.Models.Kick;

namespace Kick_Events.Pages.Main_Pages;

public partial class SignUp : ComponentBase
{
    [Inject]
    private HttpClient Http { get; set; }
    [Inject]
    private NavigationManager NavigationManager { get; set; }
    [Inject]
    private IConfiguration Configuration { get; set; }
    /// <summary>
    /// Every text field starts empty and the platform defaults to Kick, so the picture lookup runs
    /// unless the user picks another platform.
    /// </summary>
    private RegModel reg = new RegModel()
    {
        FirstName = string.Empty,
        LastName = string.Empty,
        email = string.Empty,
        password = string.Empty,
        confirmpwd = string.Empty,
        PlatformUsername = string.Empty,
        ProfilePicURL = string.Empty,
        StreamingPlatform = StreamingPlatformEnum.Kick
    };
    private string message = string.Empty;
    private bool isDisabled = false;
    
    private async Task OnValid()
    {
        if (reg.StreamingPlatform == StreamingPlatformEnum.Kick)
        {
            try
            {
                // Only a Kick account gets a profile lookup; the username is
                // appended unescaped, so an empty handle requests the bare channels path.
                KickEventsDataTier.Models.Kick.Channel response = await Http.GetFromJsonAsync<Channel>($"{Configuration["KickChannelsAPI"]}" + reg.PlatformUsername);
                if (response != null)
                {
                    reg.ProfilePicURL = response.user.profile_pic;
                }
            }
            catch (Exception)
            {
                Console.WriteLine("Unable to get kick profile picture");
            }
        }
        try
        {
            // A null picture from the channel response is turned into an empty string before
            // posting.
            if (reg.ProfilePicURL == null)
            {
                reg.ProfilePicURL = string.Empty;
            }

            // Set before the awaited post so the form stays disabled until the request settles.
            isDisabled = true;
            var response = await Http.PostAsJsonAsync("/api/auth/register", reg).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                LoginResult loginResult = await response.Content.ReadFromJsonAsync<LoginResult>();
                message = loginResult.message;
                if (loginResult.success)
                {
                    NavigationManager.NavigateTo("/login");
                }
                else
                {
                    isDisabled = false;
                }
            }
            else
            {
                // On a non-success status the form is re-enabled but message keeps its earlier
                // text.
                isDisabled = false;
            }
        }
        catch (Exception e)
        {
            // Failures from the post or from reading the result body land here, and the exception
            // text is shown to the user.
            message = "Error completing registration. " + e.Message;
            isDisabled = false;
        }
    }
}
