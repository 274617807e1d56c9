/*
 * Resets a password using the user id and security id given in the "u" and "s" query parameters.
 * The two typed passwords are compared locally first. A PasswordResetModel is then posted to
 * "account/resetpassword". On success the page alerts and moves to Login; otherwise it alerts with
 * the response body or the exception message.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;

using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

using KickEventsDataTier.Auth;
namespace Kick_Events.Pages.Forms
{
    [Route("/Reset")]
    public partial class Reset : ComponentBase
    {
        [Inject] private HttpClient Http { get; set; }
        [Inject] private IJSRuntime jsr { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }

        private string pwd { get; set; } = string.Empty;
        private string pwdConfirm { get; set; } = string.Empty;

        [Parameter]
        [SupplyParameterFromQuery(Name = "u")]
        public string UserId { get; set; }

        [Parameter]
        [SupplyParameterFromQuery(Name = "s")]
        public string SecurityId { get; set; }

        public async void ResetPassword()
        {
            try
            {
                // The comparison is exact and case-sensitive, and a mismatch returns before any
                // request is made; two empty entries pass this check.
                if (pwd != pwdConfirm)
                {
                    //Display that passwords do not match
                    await jsr.InvokeVoidAsync("alert", "The passwords do not match.");
                    return;
                }
                // new Guid throws when UserId is null or not GUID text, so a bad "u" parameter
                // goes straight to the catch alert without posting.
                var resetRequest = new PasswordResetModel { accountId = new Guid(UserId), securityId = SecurityId, newpwd = pwd, confirmpwd = pwdConfirm };

                var response = await Http.PostAsJsonAsync("account/resetpassword", resetRequest);

                if (response.IsSuccessStatusCode)
                {
                    await jsr.InvokeVoidAsync("alert", "Your password has been reset.");
                    NavigationManager.NavigateTo($"/Login", false, false);
                }
                else
                {
                                        // The body of the failed response is added to the message
                                        // so the user sees the server's reason.
                                        await jsr.InvokeVoidAsync("alert", "There was an error resetting your password. " + await response.Content.ReadAsStringAsync() + " ");

                }
            }
            catch (Exception ex)
            {
                                await jsr.InvokeVoidAsync("alert", "There was an error resetting your password. " + ex.Message + " ");

            }
        }
    }
}
