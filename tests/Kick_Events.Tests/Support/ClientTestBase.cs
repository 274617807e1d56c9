using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Json;
using Blazored.LocalStorage;
using Bunit;
using KickEventsDataTier.Auth;
using KickEventsDataTier.Enum;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Kick_Events.Tests.Support;

/// <summary>
/// A bUnit context whose services are joined by the client's own Program.AddServices, with the
/// HttpClient and the hub pointed at the in-process stand-in API.
/// </summary>
public abstract class ClientTestBase : BunitContext, IClassFixture<ApiFactory>, IAsyncLifetime
{
    public const string ApiBase = "http://localhost/";
    protected ApiFactory Api { get; }

    protected ClientTestBase(ApiFactory api)
    {
        Api = api;
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["APIBaseAddress"] = ApiBase,
            ["KickChannelsAPI"] = ApiBase + "api/v1/channels/",
            ["KickPlayerURL"] = ApiBase + "player/",
            ["DiscordWebhookUrl"] = ApiBase + "api/webhooks/applications/stand-in-token"
        }).Build());
        Program.AddServices(Services, ApiBase, () => api.Server.CreateHandler());
        Services.AddSingleton<ILocalStorageService, MemoryLocalStorage>();
        Services.AddCascadingAuthenticationState();
        // bUnit's stand-in authorization is replaced by the real one the program registers.
        Services.RemoveAll<IAuthorizationService>();
        Services.RemoveAll<IAuthorizationPolicyProvider>();
        Services.AddAuthorizationCore();
    }

    /// <summary>
    /// Runs one user action (find, then change, click or submit). A page that is still loading may
    /// re-render between the find and the event; the action is then found again and repeated.
    /// </summary>
    protected static void Act(Action action)
    {
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                action();
                return;
            }
            catch (Bunit.Rendering.UnknownEventHandlerIdException) when (attempt < 40)
            {
                Thread.Sleep(50);
            }
        }
    }

    Task IAsyncLifetime.InitializeAsync() => Task.CompletedTask;

    // The hub connection can only be disposed asynchronously.
    Task IAsyncLifetime.DisposeAsync() => DisposeAsync().AsTask();

    /// <summary>Signs up through the API and, for another role, sets it in the stand-in's database.</summary>
    protected async Task<Guid> CreateAccountAsync(string email, string password = "Passw0rd!", AccountPermissionRolesEnum role = default, string platformUsername = null)
    {
        var http = Api.CreateClient();
        var reply = await http.PostAsJsonAsync("api/auth/register", new RegModel
        {
            FirstName = "Test", LastName = "User", email = email, password = password, confirmpwd = password,
            PlatformUsername = platformUsername ?? email.Split('@')[0], DiscordName = email.Split('@')[0]
        });
        var result = await reply.Content.ReadFromJsonAsync<LoginResult>();
        Assert.True(result.success, result.message);
        return Api.WithDb(db =>
        {
            var account = db.Accounts.Single(a => a.Email == email);
            account.Role = role;
            db.SaveChanges();
            return account.Id;
        });
    }

    /// <summary>Signs in through the API and stores the token as the login page does.</summary>
    protected async Task<Guid> SignInAsync(string email, string password = "Passw0rd!")
    {
        var reply = await Api.CreateClient().PostAsJsonAsync("api/auth/login", new LoginModel { email = email, password = password });
        var result = await reply.Content.ReadFromJsonAsync<LoginResult>();
        Assert.True(result.success, result.message);
        var token = new JwtSecurityTokenHandler().ReadJwtToken(result.jwtBearer);
        await Services.GetRequiredService<CustomAuthenticationStateProvider>().SetTokenAsync(result.jwtBearer, token.ValidTo);
        return Guid.Parse(token.Id);
    }
}
