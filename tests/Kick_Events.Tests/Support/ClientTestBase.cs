using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Json;
using Blazored.LocalStorage;
using AngleSharp.Dom;
using Bunit;
using KickEventsDataTier.Auth;
using KickEventsDataTier.Enum;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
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
        DefaultWaitTimeout = TimeSpan.FromSeconds(20);
        Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["APIBaseAddress"] = ApiBase,
            ["KickChannelsAPI"] = ApiBase + "api/v1/channels/",
            ["KickPlayerURL"] = ApiBase + "player/",
            ["DiscordWebhookUrl"] = ApiBase + "api/webhooks/applications/stand-in-token"
        }).Build());
        Program.AddServices(Services, ApiBase, () => api.Server.CreateHandler());
        var storage = new MemoryLocalStorage();
        Services.AddSingleton<ILocalStorageService>(storage);
        Services.AddSingleton<ISyncLocalStorageService>(storage);
        Services.AddCascadingAuthenticationState();
        // bUnit's stand-in authorization is replaced by the real one the program registers.
        Services.RemoveAll<IAuthorizationService>();
        Services.RemoveAll<IAuthorizationPolicyProvider>();
        Services.AddAuthorizationCore();
    }

    /// <summary>
    /// Finds an element and dispatches an event to it in one step on the renderer, so no render
    /// lands between the two, as soon as the page shows the element; then awaits the page's handler.
    /// </summary>
    protected static async Task ActAsync<T>(IRenderedComponent<T> page, Func<IElement> find, Func<IElement, Task> dispatch) where T : IComponent
    {
        Task handled = null;
        await page.WaitForAssertionAsync(() => handled = dispatch(find()));
        await handled;
    }

    protected static Task ClickAsync<T>(IRenderedComponent<T> page, Func<IElement> find) where T : IComponent =>
        ActAsync(page, find, e => e.ClickAsync());

    protected static Task ChangeAsync<T, TValue>(IRenderedComponent<T> page, Func<IElement> find, TValue value) where T : IComponent =>
        ActAsync(page, find, e => e.ChangeAsync(value));

    protected static Task InputAsync<T>(IRenderedComponent<T> page, Func<IElement> find, string value) where T : IComponent =>
        ActAsync(page, find, e => e.InputAsync(value));

    protected static Task SubmitAsync<T>(IRenderedComponent<T> page) where T : IComponent =>
        ActAsync(page, () => page.Find("form"), e => e.SubmitAsync());

    /// <summary>The first button labelled <paramref name="text"/>, in the last table row showing <paramref name="row"/> when given.</summary>
    protected static IElement Button<T>(IRenderedComponent<T> page, string text, string row = null) where T : IComponent =>
        (row == null ? page.FindAll("button") : page.FindAll("tr").Last(r => r.TextContent.Contains(row)).QuerySelectorAll("button"))
            .First(b => b.TextContent.Trim() == text);

    protected static Task ClickAsync<T>(IRenderedComponent<T> page, string button, string row = null) where T : IComponent =>
        ClickAsync(page, () => Button(page, button, row));

    /// <summary>Picks an account in the page's AccountSearch box as its drop-down does.</summary>
    protected static Task PickAccountAsync<T>(IRenderedComponent<T> page, Guid accountId, string name) where T : class, IComponent =>
        page.InvokeAsync(async () =>
        {
            var search = page.FindComponent<Kick_Events.Shared.AccountSearch>().Instance;
            await search.ValueChanged.InvokeAsync(name);
            await search.AccountIdChanged.InvokeAsync(accountId);
        });

    /// <summary>
    /// Retries an assertion on what no render announces (an alert, a stored record, the hub's
    /// state) until it passes or the wait times out.
    /// </summary>
    protected static async Task EventuallyAsync(Action assertion)
    {
        for (var end = DateTime.UtcNow + DefaultWaitTimeout; ; await Task.Delay(50))
        {
            try
            {
                assertion();
                return;
            }
            catch (Exception) when (DateTime.UtcNow < end) { }
        }
    }

    protected IEnumerable<string> Alerts => JSInterop.Invocations["alert"].Select(i => i.Arguments[0]?.ToString()).ToList();

    /// <summary>Replaces the shared hub with one whose address the stand-in does not serve, so starting it fails.</summary>
    protected void UseUnreachableHub() =>
        Services.AddScoped(_ => new HubConnectionBuilder().WithUrl(ApiBase + "nohub", o =>
        {
            o.HttpMessageHandlerFactory = _ => Api.Server.CreateHandler();
            o.Transports = Microsoft.AspNetCore.Http.Connections.HttpTransportType.LongPolling;
        }).Build());

    /// <summary>The hub connection the pages share, once a page has connected it.</summary>
    protected async Task<HubConnection> ConnectedHubAsync()
    {
        var hub = Services.GetRequiredService<HubConnection>();
        await EventuallyAsync(() => Assert.Equal(HubConnectionState.Connected, hub.State));
        return hub;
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

    /// <summary>An HttpClient of the stand-in, signed in as the account, for what another page would have done.</summary>
    protected async Task<HttpClient> ClientAsAsync(string email, string password = "Passw0rd!")
    {
        var http = Api.CreateClient();
        var reply = await http.PostAsJsonAsync("api/auth/login", new LoginModel { email = email, password = password });
        http.DefaultRequestHeaders.Authorization = new("Bearer", (await reply.Content.ReadFromJsonAsync<LoginResult>()).jwtBearer);
        return http;
    }
}
