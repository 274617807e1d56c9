/*
 * Builds the sign-in page by hand with RenderTreeBuilder calls and carries out the sign-in itself.
 * OnValid posts the form's LoginModel to the auth API, stores the returned JWT with its exp time
 * through the authentication state provider, restarts the notification hub, puts a Bearer header
 * on the shared HttpClient, and then loads the account named by the token's jti claim. For Kick
 * accounts it refreshes the profile picture and verified flag from a cached or freshly fetched
 * channel record and patches the account back. It ends by navigating to a same-site returnUrl or
 * to the home page. The user, message and showLogin fields link rendering to the event handlers.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Security.Claims;
using Blazored.LocalStorage;
using Kick_Events.Services;
using KickEventsDataTier.Auth;
using KickEventsDataTier.Enum;
using KickEventsDataTier.Models;
using KickEventsDataTier.Models.Kick;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;

namespace Kick_Events.Pages.Main_Pages
{
    [Route("/Login")]
    public class Login : ComponentBase
    {
        [Inject] private CacheService cacheService { get; set; }
        [Inject] private HubConnection hubConnection { get; set; }
        [Inject] private CustomAuthenticationStateProvider authStateProvider { get; set; }
        [Inject] HttpClient Http { get; set; }
        [Inject] IJSRuntime jsr { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private IConfiguration Configuration { get; set; }

        /// <summary>
        /// The EditForm model and both InputText callbacks point at this one instance, so
        /// validation and the login POST see exactly what was typed.
        /// </summary>
        LoginModel user = new LoginModel { email = string.Empty, password = string.Empty };
        /// <summary>
        /// Status or error text. LoginFormContent shows it in red above the fields only when it is
        /// not empty.
        /// </summary>
        String message = string.Empty;
        /// <summary>
        /// False while a sign-in is in flight. The form then shows a disabled placeholder in place
        /// of the submit button, so a second submit cannot start.
        /// </summary>
        bool showLogin = true;

        /// <summary>
        /// Sequence numbers are fixed per source position so the diffing can match frames across
        /// renders. LoginFormContent carries the numbering on from 14, and the markup after the
        /// form starts again at 50.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container");
            builder.AddMarkupContent(2, "<br><br><br><br><br>\r\n\t\r\n\t");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "row medium-margin justify-content-center mb-5");
            builder.AddMarkupContent(5, "<div class=\"col-md-12 text-center\"><h2 class=\"short-hr-center\">SIGN IN</h2>\r\n\t\t\t<p>Sign in to an existing account.</p><br></div>\r\n\r\n\t\t\r\n\t\t");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "col-md-4 mb-5");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "text-center");

            builder.OpenComponent<EditForm>(10);
            builder.AddComponentParameter(11, "Model", user);
            builder.AddComponentParameter(12, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, OnValid));
            // The child content is a RenderFragment<EditContext>, so it is rebuilt on each form
            // render and picks up the current message and showLogin.
            builder.AddAttribute(13, "ChildContent", (RenderFragment<EditContext>)LoginFormContent);
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(50, "\r\n\r\n\r\n\t<br><br><br>\r\n\r\n\r\n\t\r\n\t");

            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "row justify-content-center");
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "col-md-11 text-center");
            builder.AddMarkupContent(55, "<h2 class=\"short-hr-center mt-5\">OR</h2>\r\n\t\t\t");
            builder.AddMarkupContent(56, "<p>Create an account and experience professional community focused tournaments.</p>\r\n\t\t\t");
            builder.OpenElement(57, "button");
            builder.AddAttribute(58, "class", "btn btn-primary px-4 mx-4 my-4 rounded-5");
            builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToSignUp));
            builder.AddContent(60, "SignUp");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.AddMarkupContent(61, "\r\n\r\n\r\n\r\n\r\n<br>\r\n<br>\r\n<br>\r\n<br>\r\n<br>");
        }

        private RenderFragment LoginFormContent(EditContext context) => content =>
        {
            content.OpenComponent<DataAnnotationsValidator>(14);
            content.CloseComponent();
            content.AddMarkupContent(15, "\r\n\t\t\t\t\t");
            content.OpenComponent<ValidationSummary>(16);
            content.CloseComponent();

            if (!string.IsNullOrEmpty(message))
            {
                content.OpenElement(17, "p");
                content.AddAttribute(18, "style", "color:red");
                content.AddContent(19, message);
                content.CloseElement();
            }

            content.AddMarkupContent(20, "<label for class=\"form-label\">Email Address</label>\r\n\t\t\t\t\t");
            content.OpenComponent<InputText>(21);
            content.AddComponentParameter(22, "type", "email");
            content.AddComponentParameter(23, "class", "form-control");
            content.AddComponentParameter(24, "placeholder", "name@example.com");
            content.AddComponentParameter(25, "Value", user.email);
            // ValueChanged writes the edit back into user, and ValueExpression tells the validator
            // which field it is checking. Together with Value these give two-way binding.
            content.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { user.email = value; }));
            content.AddComponentParameter(27, "ValueExpression", (Expression<Func<string>>)(() => user.email));
            content.CloseComponent();

            content.AddMarkupContent(28, "\r\n\r\n\t\t\t\t\t<br>\r\n\r\n\t\t\t\t\t\r\n\t\t\t\t\t");

            content.AddMarkupContent(29, "<label for class=\"form-label\">Password</label>\r\n\t\t\t\t\t");
            content.OpenComponent<InputText>(30);
            content.AddComponentParameter(31, "type", "password");
            content.AddComponentParameter(32, "class", "form-control");
            content.AddComponentParameter(33, "aria-describedby", "passwordHelpBlock");
            content.AddComponentParameter(34, "Value", user.password);
            content.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { user.password = value; }));
            content.AddComponentParameter(36, "ValueExpression", (Expression<Func<string>>)(() => user.password));
            content.CloseComponent();

            content.AddMarkupContent(37, "\r\n\r\n\t\t\t\t\t");

            content.OpenElement(38, "div");
            content.AddAttribute(39, "id", "passwordHelpBlock");
            content.AddAttribute(40, "class", "form-text");
            content.AddMarkupContent(41, "<br>\r\n\r\n\t\t\t\t\t\t\r\n\t\t\t\t\t\t");

            content.OpenElement(42, "div");
            content.AddAttribute(43, "class", "d-flex justify-content-center");
            // The Log In button has no type attribute, so it defaults to submit and sets off
            // OnValidSubmit.
            if (showLogin)
            {
                content.AddMarkupContent(44, "<button class=\"btn btn-primary mx-4 my-4 rounded-5\">Log In</button>");
            }
            else
            {
                content.AddMarkupContent(45, "<button class=\"btn btn-outline-light mx-4 my-4 rounded-5\" disabled>Loggin In...</button>");
            }
            content.OpenElement(46, "button");
            // type=button keeps this click from submitting the form, so Forgot Password skips
            // validation and OnValid.
            content.AddAttribute(47, "type", "button");
            content.AddAttribute(47, "class", "btn btn-primary mx-4 my-4 rounded-5");
            content.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetPassword));
            content.AddContent(49, "Forgot Password");
            content.CloseElement();
            content.CloseElement();

            content.CloseElement();
        };

        /// <summary>
        /// Runs only after DataAnnotations validation passes. A refused or failed request shows a
        /// message and enables the button again.
        /// </summary>
        private async Task OnValid()
        {
            // The flag is set and a render is requested before the first await, so the disabled
            // button is visible while the POST runs.
            showLogin = false;
            StateHasChanged();
            HttpResponseMessage response;
            try
            {
                // A thrown exception, such as a network failure, ends the attempt with the
                // exception text and a usable button.
                response = await Http.PostAsJsonAsync("/api/auth/login", user, CancellationToken.None);
            }
            catch (Exception ex)
            {
                message = "Unable to sign in " + ex.Message;
                showLogin = true;
                return;
            }
            // A non-success HTTP status goes to the final else branch. A success status can still
            // carry a refused login in result.success.
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<LoginResult>();

                // The server's message is shown whether the login was accepted or refused.
                message = result.message;

                if (result.success)
                {
                    // MinValue remains when the token has no exp claim. Otherwise exp holds
                    // seconds since the Unix epoch and is converted to a UTC time for storage.
                    var expirationTime = DateTimeOffset.MinValue;

                    var handler = new JwtSecurityTokenHandler();

                    // Decodes the token only to read its claims.
                    var jwtToken = handler.ReadJwtToken(result.jwtBearer);

                    var tokenExpClaim = jwtToken.Claims.FirstOrDefault(claim => claim.Type.Equals("exp"));

                    if (tokenExpClaim != null)
                    {
                        expirationTime = DateTimeOffset.FromUnixTimeSeconds(long.Parse(tokenExpClaim.Value));
                    }

                    // Capture the jti claim
                    var idClaim = jwtToken.Claims.FirstOrDefault(claim => claim.Type == "jti");

                    await authStateProvider.SetTokenAsync(result.jwtBearer, expirationTime.UtcDateTime);
                    // A profile cached for an earlier account on this browser is not this one's.
                    await cacheService.RemoveCacheItemByPathAsync("/account/me");

                    // StartAsync requires a Disconnected connection, so any running one is stopped
                    // first. A failed start is only logged.
                    if (hubConnection.State is not HubConnectionState.Disconnected)
                        await hubConnection.StopAsync();

                    // The hub only pushes notifications, so signing in goes on without it.
                    try
                    {
                        await hubConnection.StartAsync();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error starting the hub connection: " + ex.Message);
                    }

                    // The header is built from the token as the provider hands it back after
                    // storing it.
                    var token = await authStateProvider.GetTokenAsync();
                    // Clear the existing authorization header
                    Http.DefaultRequestHeaders.Remove("Authorization");

                    Http.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);


                    Account? profileAccount = null;
                    try
                    {
                        // The account is looked up by the jti claim's value. A missing claim or a
                        // failed request lands in the catch, which leaves the account null and
                        // re-enables the button, yet the flow still goes on to navigation.
                        profileAccount = await Http.GetFromJsonAsync<Account>("/Account/" + idClaim.Value);
                    }
                    catch (Exception ex)
                    {
                        message = "Unable to load user profile " + ex.Message;
                        profileAccount = null;
                        showLogin = true;
                        StateHasChanged();
                    }

                    if (profileAccount != null)
                    {
                        try
                        {
                            // Only Kick accounts get their profile refreshed from platform data.
                            if (result.StreamingPlatform == StreamingPlatformEnum.Kick)
                            {
                                Channel? kickUserDetails = null;
                                //Use Cache serice to load requested accounts and content
                                kickUserDetails = await cacheService.GetCacheItemAsync<Channel>("KickUser-" + result.PlatformUsername);

                                if (kickUserDetails == null) {
                                    // The request URL is the configured KickChannelsAPI value with
                                    // the username appended directly.
                                    kickUserDetails = await Http.GetFromJsonAsync<Channel>(Configuration["KickChannelsAPI"] + result.PlatformUsername);

                                    // Only a found channel is cached, for 12 hours, so a failed
                                    // lookup is tried again at the next sign-in.
                                    if(kickUserDetails != null)
                                        await cacheService.SetCacheItemAsync<Channel>("KickUser-" + result.PlatformUsername, kickUserDetails, TimeSpan.FromHours(12));
                                }

                                if (kickUserDetails != null)
                                {
                                    profileAccount.ProfilePicURL = kickUserDetails.user.profile_pic;
                                    // Any non-null verified value counts as a verified partner.
                                    if (kickUserDetails.verified == null)
                                    {
                                        profileAccount.PlatformVerifiedPartner = false;
                                    }
                                    else
                                    {
                                        profileAccount.PlatformVerifiedPartner = true;
                                    }

                                    // The patched account is sent to the relative path account on
                                    // the shared client, which already carries the new Bearer
                                    // header.
                                    var patchResponse = await Http.PatchAsJsonAsync<Account>("account", profileAccount);

                                    // A failed patch is only logged, and sign-in still completes.
                                    if (!patchResponse.IsSuccessStatusCode)
                                    {
                                        Console.WriteLine("Error updating account profile pic url");
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception in the Kick refresh is logged, and navigation still
                            // goes ahead.
                            Console.WriteLine("Error Reading Kick Data: " + ex.ToString());
                        }
                    }

                    // returnUrl is read from the current page's query string.
                    var uri = new Uri(NavigationManager.Uri);
                    var queryParams = System.Web.HttpUtility.ParseQueryString(uri.Query);
                    var returnUrl = queryParams.Get("returnUrl");

                    // A missing or empty returnUrl, or one that ToLocalUri rejects, sends the user
                    // to the home page.
                    var localReturnUri = string.IsNullOrEmpty(returnUrl) ? null : ToLocalUri(returnUrl);

                    if (localReturnUri != null)
                    {
                        // forceLoad false keeps the app loaded, and replace false adds a history
                        // entry.
                        NavigationManager.NavigateTo(localReturnUri, false, false);
                    }
                    else
                    {

                        NavigationManager.NavigateTo("/", false, false);
                    }
                }
                else
                {
                    // The server refused the credentials. Its message was already set, so only the
                    // button is restored.
                    showLogin = true;
                    StateHasChanged();
                }
            }
            else
            {
                // The reason phrase of the HTTP status is shown, and the button is usable again.
                message = "Unable to sign in " + response.ReasonPhrase;
                showLogin = true;
            }

        }

        /// <summary>
        /// Runs outside form submission, so validation never checks the email first.
        /// </summary>
        private async void ResetPassword()
        {

            // An email is needed, so the user is told by a browser alert and nothing is sent.
            if (string.IsNullOrEmpty(user.email))
            {
                await jsr.InvokeVoidAsync("alert", "Please enter your email address to reset your password.");
                return;
            }
            else
            {
                // A render is requested before the POST so the waiting text appears while the
                // request runs.
                message = "Sending password reset email. Please wait...";
                StateHasChanged();
                try
                {
                    // The body is the email string alone, serialized as JSON.
                    var response = await Http.PostAsJsonAsync("/account/forgotpassword", user.email);

                    if (response.IsSuccessStatusCode)
                    {
                        await jsr.InvokeVoidAsync("alert", "An email with instructions to reset your password has been sent to " + user.email + ".");
                    }
                    else
                    {
                        // On failure the response body text is shown to the user in the alert.
                        var error = await response.Content.ReadAsStringAsync();
                        await jsr.InvokeVoidAsync("alert", "There was an error resetting your password. " + error + " ");
                    }
                }
                catch (Exception ex)
                {
                    await jsr.InvokeVoidAsync("alert", "There was an error resetting your password. " + ex.Message + " ");
                }

            }
        }

        private void NavigateToSignUp()
        {
            // The relative path resolves against the app's base URI.
            NavigationManager.NavigateTo("SignUp");
        }

        /// <summary>
        /// Turns returnUrl into an absolute URL and keeps it only if it lies under the app's base
        /// URI. A relative path such as Events resolves under the base and is kept, while an
        /// absolute URL on another host fails the prefix test and yields null. A malformed value
        /// throws UriFormatException, which also yields null.
        /// </summary>
        private string? ToLocalUri(string url)
        {
            try
            {
                var target = NavigationManager.ToAbsoluteUri(url).AbsoluteUri;
                // The prefix test ignores case, so a difference only in letter case still passes.
                return target.StartsWith(NavigationManager.BaseUri, StringComparison.OrdinalIgnoreCase) ? target : null;
            }
            catch (UriFormatException)
            {
                return null;
            }
        }

    }

}
