#pragma warning disable 1591

namespace Kick_Events.Pages.Social_Pages
{
    #line hidden
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Components;
#nullable restore
#line 5 "D:\Visual Studio 2022\Kick_Events\Kick_Events\_Imports.razor"
using System.Net.Http;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "D:\Visual Studio 2022\Kick_Events\Kick_Events\_Imports.razor"
using Microsoft.AspNetCore.Authorization;

#line default
#line hidden
#nullable disable
#nullable restore
#line 8 "D:\Visual Studio 2022\Kick_Events\Kick_Events\_Imports.razor"
using System.Net.Http.Json;

#line default
#line hidden
#nullable disable
#nullable restore
#line 9 "D:\Visual Studio 2022\Kick_Events\Kick_Events\_Imports.razor"
using Microsoft.AspNetCore.Components.Forms;

#line default
#line hidden
#nullable disable
#nullable restore
#line 10 "D:\Visual Studio 2022\Kick_Events\Kick_Events\_Imports.razor"
using Microsoft.AspNetCore.Components.Routing;

#line default
#line hidden
#nullable disable
#nullable restore
#line 11 "D:\Visual Studio 2022\Kick_Events\Kick_Events\_Imports.razor"
using Microsoft.AspNetCore.Components.Web;

#line default
#line hidden
#nullable disable
#nullable restore
#line 12 "D:\Visual Studio 2022\Kick_Events\Kick_Events\_Imports.razor"
using static Microsoft.AspNetCore.Components.Web.RenderMode;

#line default
#line hidden
#nullable disable
#nullable restore
#line 13 "D:\Visual Studio 2022\Kick_Events\Kick_Events\_Imports.razor"
using Microsoft.AspNetCore.Components.Web.Virtualization;

#line default
#line hidden
#nullable disable
#nullable restore
#line 14 "D:\Visual Studio 2022\Kick_Events\Kick_Events\_Imports.razor"
using Microsoft.JSInterop;

#line default
#line hidden
#nullable disable
#nullable restore
#line 15 "D:\Visual Studio 2022\Kick_Events\Kick_Events\_Imports.razor"
using Microsoft.AspNetCore.Components.QuickGrid;

#line default
#line hidden
#nullable disable
#nullable restore
#line 16 "D:\Visual Studio 2022\Kick_Events\Kick_Events\_Imports.razor"
using Blazored.LocalStorage;

#line default
#line hidden
#nullable disable
#nullable restore
#line 17 "D:\Visual Studio 2022\Kick_Events\Kick_Events\_Imports.razor"
using Kick_Events.Services;

#line default
#line hidden
#nullable disable
#nullable restore
#line 18 "D:\Visual Studio 2022\Kick_Events\Kick_Events\_Imports.razor"
using Kick_Events;

#line default
#line hidden
#nullable disable
#nullable restore
#line 19 "D:\Visual Studio 2022\Kick_Events\Kick_Events\_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 20 "D:\Visual Studio 2022\Kick_Events\Kick_Events\_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 21 "D:\Visual Studio 2022\Kick_Events\Kick_Events\_Imports.razor"
using KickEventsDataTier.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line 22 "D:\Visual Studio 2022\Kick_Events\Kick_Events\_Imports.razor"
using Kick_Events.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "D:\Visual Studio 2022\Kick_Events\Kick_Events\Pages\Social_Pages\Profile.razor"
using Microsoft.AspNetCore.Components.Authorization;

#line default
#line hidden
#nullable disable
    [Microsoft.AspNetCore.Components.RouteAttribute("/OldProfile")]
    public class OldProfile : Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<br>\r\n<br>\r\n<br>\r\n<br>\r\n<br>\r\n\r\n\r\n\r\n");
            __builder.OpenElement(1, "div");
            __builder.AddAttribute(2, "class", "container text-center");
            __builder.AddMarkupContent(3, "<div class=\"col-12 text-center\"><h1>User Profile</h1></div>\r\n\r\n\t");
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "col-12 d-flex justify-content-center mt-5");
#nullable restore
#line 42 "D:\Visual Studio 2022\Kick_Events\Kick_Events\Pages\Social_Pages\Profile.razor"
     if (string.IsNullOrEmpty(profileAccount.ProfilePicURL))
    {

#line default
#line hidden
#nullable disable
            __builder.AddMarkupContent(6, "<img style=\"border-radius: 50%; width: 140px; height: 140px; object-fit: cover;\" src=\"images/DefaultProfile.png\">");
#nullable restore
#line 44 "D:\Visual Studio 2022\Kick_Events\Kick_Events\Pages\Social_Pages\Profile.razor"
    }
    else
    {

#line default
#line hidden
#nullable disable
            __builder.OpenElement(7, "img");
            __builder.AddAttribute(8, "style", "border-radius: 50%; width: 140px; height: 140px; object-fit: cover;");
            __builder.AddAttribute(9, "src", 
#nullable restore
#line 48 "D:\Visual Studio 2022\Kick_Events\Kick_Events\Pages\Social_Pages\Profile.razor"
                                                                                                              profileAccount.ProfilePicURL

#line default
#line hidden
#nullable disable
            );
            __builder.CloseElement();
#nullable restore
#line 49 "D:\Visual Studio 2022\Kick_Events\Kick_Events\Pages\Social_Pages\Profile.razor"
    }

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
            __builder.AddMarkupContent(10, "\r\n\r\n\t");
            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "col-12 text-center");
            __builder.OpenElement(13, "p");
            __builder.AddAttribute(14, "class", "fs-3 mt-3 mb-0");
#nullable restore
#line 53 "D:\Visual Studio 2022\Kick_Events\Kick_Events\Pages\Social_Pages\Profile.razor"
             if (profileAccount?.PlatformVerifiedPartner == true && profileAccount.StreamingPlatform == KickEventsDataTier.Enum.StreamingPlatformEnum.Kick)
            {

#line default
#line hidden
#nullable disable
            __builder.AddMarkupContent(15, "<svg width=\"40\" height=\"40\" viewBox=\"0 0 16 16\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\" aria-label=\"Kick Verified\"><title>Kick Verified</title>\r\n\t\t\t\t\t<path d=\"M13.9925 7.0331L12.2948 5.60899L11.9088 3.42786H9.69394L7.99625 2L6.29856 3.42411H4.0837L3.69769 5.60525L2 7.0331L3.10931 8.95191L2.7233 11.133L4.807 11.8901L5.9163 13.8089L8 13.0518L10.0837 13.8089L11.193 11.8901L13.2767 11.133L12.8907 8.95191L14 7.0331H13.9925ZM6.86821 11.208L4.09119 8.42723L5.15178 7.36665L6.86821 9.08682L10.4622 5.49282L11.5228 6.5534L6.87195 11.2042L6.86821 11.208Z\" fill=\"#53fc18\"></path></svg>");
#nullable restore
#line 59 "D:\Visual Studio 2022\Kick_Events\Kick_Events\Pages\Social_Pages\Profile.razor"
            }

#line default
#line hidden
#nullable disable
#nullable restore
#line 60 "D:\Visual Studio 2022\Kick_Events\Kick_Events\Pages\Social_Pages\Profile.razor"
             __builder.AddContent(16, profileAccount?.PlatformUsername);

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
            __builder.CloseElement();
#nullable restore
#line 62 "D:\Visual Studio 2022\Kick_Events\Kick_Events\Pages\Social_Pages\Profile.razor"
            if (profileAccount.ShowFullNameOnPublicProfile)
            {

#line default
#line hidden
#nullable disable
            __builder.OpenElement(17, "h2");
            __builder.AddAttribute(18, "style", "font-size: 16px;");
#nullable restore
#line 63 "D:\Visual Studio 2022\Kick_Events\Kick_Events\Pages\Social_Pages\Profile.razor"
                                             __builder.AddContent(19, profileAccount?.FirstName);

#line default
#line hidden
#nullable disable
            __builder.AddContent(20, " ");
#nullable restore
#line 63 "D:\Visual Studio 2022\Kick_Events\Kick_Events\Pages\Social_Pages\Profile.razor"
                                                                           __builder.AddContent(21, profileAccount?.LastName);

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
#nullable restore
#line 64 "D:\Visual Studio 2022\Kick_Events\Kick_Events\Pages\Social_Pages\Profile.razor"
            }

#line default
#line hidden
#nullable disable
            __builder.OpenElement(22, "p");
            __builder.AddAttribute(23, "class", "text-muted");
#nullable restore
#line 66 "D:\Visual Studio 2022\Kick_Events\Kick_Events\Pages\Social_Pages\Profile.razor"
             if (profileAccount.Role == KickEventsDataTier.Enum.AccountPermissionRolesEnum.Admin)
            {

#line default
#line hidden
#nullable disable
            __builder.AddMarkupContent(24, "<span class=\"badge bg-danger text-dark mt-0\">Admin</span>");
#nullable restore
#line 68 "D:\Visual Studio 2022\Kick_Events\Kick_Events\Pages\Social_Pages\Profile.razor"
            }
            else if (profileAccount.Role == KickEventsDataTier.Enum.AccountPermissionRolesEnum.Gamemaster)
            {

#line default
#line hidden
#nullable disable
            __builder.AddMarkupContent(25, "<span class=\"badge bg-purple mt-0\">Gamemaster</span>");
#nullable restore
#line 70 "D:\Visual Studio 2022\Kick_Events\Kick_Events\Pages\Social_Pages\Profile.razor"
            }
            else if (profileAccount.Role == KickEventsDataTier.Enum.AccountPermissionRolesEnum.Caster)
            {

#line default
#line hidden
#nullable disable
            __builder.AddMarkupContent(26, "<span class=\"badge bg-warning text-dark mt-0\">Caster</span>");
#nullable restore
#line 72 "D:\Visual Studio 2022\Kick_Events\Kick_Events\Pages\Social_Pages\Profile.razor"
            }
            else
            {

#line default
#line hidden
#nullable disable
            __builder.AddMarkupContent(27, "<span class=\"badge bg-secondary mt-0\">User</span>");
#nullable restore
#line 74 "D:\Visual Studio 2022\Kick_Events\Kick_Events\Pages\Social_Pages\Profile.razor"
            }

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
            __builder.AddMarkupContent(28, "\r\n\r\n\t\r\n\t");
            __builder.OpenElement(29, "a");
            __builder.AddAttribute(30, "style", "color: #46b531;");
            __builder.AddAttribute(31, "href", "" + (
#nullable restore
#line 78 "D:\Visual Studio 2022\Kick_Events\Kick_Events\Pages\Social_Pages\Profile.razor"
                              Utils.GetStreamingPlatformURL(profileAccount.StreamingPlatform) + profileAccount?.PlatformUsername

#line default
#line hidden
#nullable disable
            ));
            __builder.AddAttribute(32, "target", "_blank");
            __builder.AddContent(33, 
#nullable restore
#line 78 "D:\Visual Studio 2022\Kick_Events\Kick_Events\Pages\Social_Pages\Profile.razor"
                                                                                                            Utils.GetStreamingPlatformURL(profileAccount.StreamingPlatform) + profileAccount?.PlatformUsername

#line default
#line hidden
#nullable disable
            );
            __builder.CloseElement();
            __builder.AddMarkupContent(34, "\r\n\r\n\t");
            __builder.OpenElement(35, "div");
            __builder.AddAttribute(36, "class", "row mb-2 mt-4");
            __builder.OpenElement(37, "div");
            __builder.AddAttribute(38, "class", "col-6 mx-auto d-block");
#nullable restore
#line 82 "D:\Visual Studio 2022\Kick_Events\Kick_Events\Pages\Social_Pages\Profile.razor"
             __builder.AddContent(39, profileAccount?.Bio);

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(40, "\r\n\r\n\r\n\t");
            __builder.OpenElement(41, "div");
            __builder.AddAttribute(42, "class", "container mt-5 text-center justify-content-center");
            __builder.OpenElement(43, "div");
            __builder.AddAttribute(44, "class", "row justify-content-center");
            __builder.OpenElement(45, "div");
            __builder.AddAttribute(46, "class", "col-auto mb-4");
            __builder.AddMarkupContent(47, "<label for class=\"form-label\">Discord Username</label>\r\n\t\t\t\t");
            __builder.OpenElement(48, "div");
            __builder.AddAttribute(49, "class", "input-group");
            __builder.OpenElement(50, "input");
            __builder.AddAttribute(51, "type", "text");
            __builder.AddAttribute(52, "class", "form-control bg-dark text-light border-0 glow-min text-center");
            __builder.AddAttribute(53, "placeholder", "\u0394Discord Username \u03942");
            __builder.AddAttribute(54, "value", 
#nullable restore
#line 95 "D:\Visual Studio 2022\Kick_Events\Kick_Events\Pages\Social_Pages\Profile.razor"
                                                                          profileAccount.ShowDiscordOnPublicProfile ? profileAccount?.DiscordName : string.Empty

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(55, "disabled", true);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(56, "\r\n\r\n\r\n\t\t");
            __builder.OpenElement(57, "div");
            __builder.AddAttribute(58, "class", "row justify-content-center");
#nullable restore
#line 103 "D:\Visual Studio 2022\Kick_Events\Kick_Events\Pages\Social_Pages\Profile.razor"
             foreach (var accountType in gameAccountTypes)
            {
                var userAccount = userGameAccounts.Where(x => x.Account.Id == profileAccount.Id && x.GameAccountType.Id == accountType.Id).FirstOrDefault();
                if (userAccount == null)
                {
                    userAccount = new UserGameAccount()
                    {
                        Account = profileAccount,
                        GameAccountType = accountType,
                        GameAccountName = string.Empty,
                        ShowOnProfile = true
                    };

                    userGameAccounts.Add(userAccount);
                }

#line default
#line hidden
#nullable disable
            __builder.OpenElement(59, "div");
            __builder.AddAttribute(60, "class", "col-auto");
            __builder.OpenElement(61, "label");
            __builder.AddAttribute(62, "for", true);
            __builder.AddAttribute(63, "class", "form-label mt-5");
#nullable restore
#line 124 "D:\Visual Studio 2022\Kick_Events\Kick_Events\Pages\Social_Pages\Profile.razor"
                __builder.AddContent(64, accountType.Name);

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
            __builder.AddMarkupContent(65, "\r\n\t\t\t\t\t");
            __builder.OpenElement(66, "div");
            __builder.AddAttribute(67, "class", "input-group");
            __builder.OpenElement(68, "input");
            __builder.AddAttribute(69, "type", "text");
            __builder.AddAttribute(70, "class", "form-control bg-dark text-light border-0 glow-min text-center");
            __builder.AddAttribute(71, "placeholder", "\u0394Discord Username \u03942");
            __builder.AddAttribute(72, "value", 
#nullable restore
#line 128 "D:\Visual Studio 2022\Kick_Events\Kick_Events\Pages\Social_Pages\Profile.razor"
                                                                          userAccount.ShowOnProfile ? userAccount.GameAccountName : string.Empty

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(73, "disabled", true);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
#nullable restore
#line 131 "D:\Visual Studio 2022\Kick_Events\Kick_Events\Pages\Social_Pages\Profile.razor"
            }

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
#nullable restore
#line 133 "D:\Visual Studio 2022\Kick_Events\Kick_Events\Pages\Social_Pages\Profile.razor"
             if (showEditButton)
            {

#line default
#line hidden
#nullable disable
            __builder.OpenElement(74, "button");
            __builder.AddAttribute(75, "class", "btn btn-primary px-4 rounded-5 mx-1 my-5 col-auto");
            __builder.AddAttribute(76, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 133 "D:\Visual Studio 2022\Kick_Events\Kick_Events\Pages\Social_Pages\Profile.razor"
                                                                                                              NavigateToTeamManager

#line default
#line hidden
#nullable disable
            ));
            __builder.AddContent(77, "Team Manager");
            __builder.CloseElement();
            __builder.AddMarkupContent(78, "\r\n\t\t\t");
            __builder.OpenElement(79, "button");
            __builder.AddAttribute(80, "class", "btn btn-primary px-4 rounded-5 mx-1 my-5 col-auto");
            __builder.AddAttribute(81, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 134 "D:\Visual Studio 2022\Kick_Events\Kick_Events\Pages\Social_Pages\Profile.razor"
                                                                                                                NavigateToEditProfile

#line default
#line hidden
#nullable disable
            ));
            __builder.AddContent(82, "Edit Profile");
            __builder.CloseElement();
#nullable restore
#line 135 "D:\Visual Studio 2022\Kick_Events\Kick_Events\Pages\Social_Pages\Profile.razor"
            }

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(83, "\r\n\r\n\r\n\r\n<br>\r\n<br>\r\n<br>\r\n<br>");
        }
        #pragma warning restore 1998
#nullable restore
#line 196 "D:\Visual Studio 2022\Kick_Events\Kick_Events\Pages\Social_Pages\Profile.razor"
       

    [SupplyParameterFromQuery]
    [Parameter]

    public Guid userid { get; set; }
    public Guid loggedInUser { get; set; }

    [Inject] private CacheService cacheService { get; set; }

    async Task CopyToClipboard(string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            await JSRuntime.InvokeVoidAsync("navigator.clipboard.writeText", value);
        }
    }

    //This will navigate to the edit profile page, if used for admins, will allow editing others, if not admin will edit own profile
    private void NavigateToEditProfile()
    {
        if (isAdmin)
        {
            if (userid == Guid.Empty)
            {
                NavigationManager.NavigateTo("/Profile/Edit", false);
                return;
            }
            NavigationManager.NavigateTo($"/Profile/Edit?userid={userid}", false);
            return;
        }
        NavigationManager.NavigateTo($"/Profile/Edit", false);
    }

    bool isAdmin = false;
    bool showEditButton { get; set; }
    [Inject] private IJSRuntime JSRuntime { get; set; }
    [Inject] AuthenticationStateProvider AuthenticationStateProvider { get; set; }


    [Inject] private HttpClient Http { get; set; }
    [Inject] private NavigationManager NavigationManager { get; set; }
    [Inject] private CustomAuthenticationStateProvider authStateProvider { get; set; }

    List<GameAccountType> gameAccountTypes = new();
    List<UserGameAccount> userGameAccounts = new();

    private Account profileAccount { get; set; } = new();

    protected override async Task OnParametersSetAsync()
    {
        await GetGameAccountTypes();
        await GetProfileData();
    }
    protected override async Task OnInitializedAsync()
    {
        await GetGameAccountTypes();
        await GetProfileData();
    }

    private async Task GetProfileData()
    {
        //Set up authentication state. If no user can be determined, redirect to index
        var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
        if (authState.User.Identity.IsAuthenticated)
        {
            var user = authState.User;
            loggedInUser = new Guid(user.Claims.FirstOrDefault(c => c.Type == "jti").Value);
        }

        if (userid == Guid.Empty)
        {
            userid = loggedInUser;
        }

        if (userid == Guid.Empty)
        {
            NavigationManager.NavigateTo("/", false);
        }
        else
        {
            try
            {
                Account? account;
                //Get the current users's profile
                if (userid == loggedInUser)
                {

                    //Get cached account for the logged in user if exist, else get the data and cache it
                    account = await cacheService.GetCacheItemAsync<Account>("/Account/me");

                    if (account == null)
                    {
                        account = await Http.GetFromJsonAsync<Account>("/Account/me");
                        if (account != null)
                        {
                            await cacheService.SetCacheItemAsync("/Account/me", account, TimeSpan.FromMinutes(10));
                        }
                    }
                }
                else
                {
                    account = await Http.GetFromJsonAsync<Account>($"/Account/{userid}");
                }

                //Check to see if account is found. if not, navigate to index
                if (account != null)
                {
                    profileAccount = account;
                    //Get the Game Accounts for the current user
                    var accounts = await Http.GetFromJsonAsync<List<UserGameAccount>>($"/UserGameAccounts/user/{userid}");
                    if (accounts == null)
                    {
                        userGameAccounts = new List<UserGameAccount>();
                    }
                    else
                    {
                        userGameAccounts = accounts;
                    }
                }

                if (profileAccount.Id == Guid.Empty)
                    NavigationManager.NavigateTo("/", false);

                if (loggedInUser != Guid.Empty)
                {

                    //Check if admin to enable editing of other profiles
                    var loggedInAccount = await Http.GetFromJsonAsync<Account>("/Account/me");

                    isAdmin = loggedInAccount != null && loggedInAccount.Role == KickEventsDataTier.Enum.AccountPermissionRolesEnum.Admin ? true : false;

                    if (authState.User.Identity.IsAuthenticated)
                    {
                        if (loggedInUser == profileAccount.Id || isAdmin == true)
                        {
                            showEditButton = true;
                        }
                        else
                        {
                            showEditButton = false;
                        }
                    }
                }

                StateHasChanged();
            }
            catch (Exception ex)
            {
                await JSRuntime.InvokeVoidAsync("alert", $"Unable to get profile data. {ex.Message}");
            }
        }
    }

    //Gets the game account types to display game accounts in profile area
    private async Task GetGameAccountTypes()
    {
        try
        {
            var result = await Http.GetFromJsonAsync<List<GameAccountType>>($"GameAccountType");
            if (result == null)
            {
                gameAccountTypes = new List<GameAccountType>();
            }
            else
            {
                gameAccountTypes = result;
            }
        }
        catch (Exception ex)
        {
            await JSRuntime.InvokeVoidAsync("alert", $"Unable to load game account types. {ex.Message}");
        }
    }

    private void NavigateToTeamManager()
    {
        NavigationManager.NavigateTo("/TeamManagement", false);
    }

#line default
#line hidden
#nullable disable
    }
}
#pragma warning restore 1591
