/*
 * Starts the Blazor WebAssembly client: it mounts the root components, registers the injected
 * services, then runs the host. The configured API base address is the HttpClient's base and also
 * the root of the notification hub URL. Every HttpClient request first passes through
 * CustomMessageHandler, which gets the navigation manager, the hub, the auth provider and the
 * shared retry policy, and only then reaches the inner handler.
 */
using Blazored.LocalStorage;
using Kick_Events.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.AspNetCore.SignalR.Client;
using Polly;
using Polly.Extensions.Http;

namespace Kick_Events;

public class Program
{
    public static async Task Main(string[] args)
    {
        var builder = WebAssemblyHostBuilder.CreateDefault(args);
        builder.RootComponents.Add<App>("#app");
        builder.RootComponents.Add<HeadOutlet>("head::after");

        // APIBaseAddress must be set and absolute, because new Uri throws otherwise and the host
        // never starts.
        AddServices(builder.Services, builder.Configuration["APIBaseAddress"]);

        await builder.Build().RunAsync();
    }

    /// <summary>
    /// Registers everything the pages inject. One instance of each is shared, so the token, the
    /// hub and the HttpClient's default headers are the same for every page. The optional
    /// handler factory replaces the network for the HttpClient and the hub (the tests use it).
    /// </summary>
    public static void AddServices(IServiceCollection services, string apiBaseAddress, Func<HttpMessageHandler>? networkHandler = null)
    {
        var apiBase = new Uri(apiBaseAddress);

        services.AddBlazoredLocalStorage();
        services.AddScoped<CacheService>();
        services.AddScoped<CustomAuthenticationStateProvider>();
        // Points the abstract provider at the same scoped instance, so authorisation components
        // and code asking for the custom type share one state.
        services.AddScoped<AuthenticationStateProvider>(sp => sp.GetRequiredService<CustomAuthenticationStateProvider>());
        services.AddAuthorizationCore();

        services.AddScoped(sp => new HubConnectionBuilder()
            .WithUrl(new Uri(apiBase, "notificationhub"), options =>
            {
                options.AccessTokenProvider = async () => await sp.GetRequiredService<CustomAuthenticationStateProvider>().GetTokenAsync();
                if (networkHandler != null)
                {
                    options.HttpMessageHandlerFactory = _ => networkHandler();
                    // Long polling travels as ordinary HTTP requests that the supplied handler can
                    // answer; WebSockets would not pass through it.
                    options.Transports = Microsoft.AspNetCore.Http.Connections.HttpTransportType.LongPolling;
                }
            })
            .WithAutomaticReconnect()
            .Build());

        services.AddSingleton<IAsyncPolicy<HttpResponseMessage>>(HttpPolicyExtensions
            .HandleTransientHttpError()
            .WaitAndRetryAsync(2, attempt => TimeSpan.FromMilliseconds(300 * attempt)));

        services.AddScoped(sp => new HttpClient(new CustomMessageHandler(
                sp.GetRequiredService<NavigationManager>(),
                sp.GetRequiredService<HubConnection>(),
                sp.GetRequiredService<CustomAuthenticationStateProvider>(),
                sp.GetRequiredService<IAsyncPolicy<HttpResponseMessage>>())
            {
                InnerHandler = networkHandler?.Invoke() ?? new HttpClientHandler()
            })
        {
            BaseAddress = apiBase
        });
    }
}
