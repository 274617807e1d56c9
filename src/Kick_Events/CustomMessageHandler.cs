/*
 * Runs each outgoing HttpClient request through an injected Polly policy, attaching a bearer token
 * when the current authentication state reports a signed-in user, and navigating to /Logout when
 * the reply is 401. It also maps streaming-platform enum values to display names, profile URL
 * prefixes and icon URLs, and reads an enum value's Description attribute.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
using Polly;
using System.Net;

namespace Kick_Events;

public class CustomMessageHandler : DelegatingHandler
{
    private readonly NavigationManager _navigationManager;
    private readonly HubConnection _hub;
    private readonly CustomAuthenticationStateProvider _authStateProvider;
    /// <summary>
    /// The policy wraps the whole send, so each attempt re-reads the authentication state and token
    /// before resending the same request object.
    /// </summary>
    private readonly IAsyncPolicy<HttpResponseMessage> _retryPolicy;

    public CustomMessageHandler(
        NavigationManager navigationManager,
        HubConnection hub,
        CustomAuthenticationStateProvider authStateProvider,
        IAsyncPolicy<HttpResponseMessage> retryPolicy)
    {
        // Every dependency is required; a null throws at construction rather than at first
        // request.
        _navigationManager = navigationManager ?? throw new ArgumentNullException(nameof(navigationManager));
        _hub = hub ?? throw new ArgumentNullException(nameof(hub));
        _authStateProvider = authStateProvider ?? throw new ArgumentNullException(nameof(authStateProvider));
        _retryPolicy = retryPolicy ?? throw new ArgumentNullException(nameof(retryPolicy));
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // The policy's own token is passed into the lambda and on to the inner handler, so
        // cancellation reaches every attempt.
        return await _retryPolicy.ExecuteAsync(
            async (ct) =>
            {
                var authState = await _authStateProvider.GetAuthenticationStateAsync();
                var user = authState.User;

                // Anonymous or missing identities are sent without an Authorization header.
                if (user is not null && user.Identity is not null && user.Identity.IsAuthenticated is true)
                {
                    var token = await _authStateProvider.GetTokenAsync();

                    // Removing first keeps exactly one Authorization value when the same request
                    // is resent on a retry, since Add would append a second value.
                    request.Headers.Remove("Authorization");
                    request.Headers.Add("Authorization", $"Bearer {token}");
                }

                var response = await base.SendAsync(request, ct);

                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // The 401 response is still returned to the caller after navigating; whether
                    // the policy retries it depends on how the policy was built.
                    _navigationManager.NavigateTo("/Logout", forceLoad: false, false);
                }

                return response;
            }, cancellationToken);
    }
}

public static class Utils
{
    /// <summary>
    /// Any value not listed falls back to Kick, as in the two methods below.
    /// </summary>
    public static string GetStreamingPlatformName(KickEventsDataTier.Enum.StreamingPlatformEnum platform)
    {
        return platform switch
        {
            KickEventsDataTier.Enum.StreamingPlatformEnum.Kick => "Kick",
            KickEventsDataTier.Enum.StreamingPlatformEnum.Twitch => "Twitch",
            KickEventsDataTier.Enum.StreamingPlatformEnum.YouTube => "YouTube",
            KickEventsDataTier.Enum.StreamingPlatformEnum.Facebook => "Facebook",
            _ => "Kick"
        };
    }

    public static string GetStreamingPlatformURL(KickEventsDataTier.Enum.StreamingPlatformEnum platform)
    {
        return platform switch
        {
            KickEventsDataTier.Enum.StreamingPlatformEnum.Kick => "https://kick.com/",
            KickEventsDataTier.Enum.StreamingPlatformEnum.Twitch => "https://twitch.tv/",
            KickEventsDataTier.Enum.StreamingPlatformEnum.YouTube => "https://youtube.com/@",
            KickEventsDataTier.Enum.StreamingPlatformEnum.Facebook => "https://facebook.com/",
            _ => "https://kick.com/"
        };
    }

    public static string GetStreamingPlatformIcon(KickEventsDataTier.Enum.StreamingPlatformEnum platform)
    {
        return platform switch
        {
            KickEventsDataTier.Enum.StreamingPlatformEnum.Kick => "https://kick.com/favicon.ico",
            KickEventsDataTier.Enum.StreamingPlatformEnum.Twitch => "https://static.twitchcdn.net/assets/favicon-32-e29e246c157142c94346.png",
            KickEventsDataTier.Enum.StreamingPlatformEnum.YouTube => "https://www.youtube.com/favicon.ico",
            KickEventsDataTier.Enum.StreamingPlatformEnum.Facebook => "https://www.facebook.com/favicon.ico",
            _ => "https://kick.com/favicon.ico"
        };
    }

    /// <summary>
    /// The field is looked up by ToString(), so a combined flags value such as "A, B" matches no
    /// field and falls back to that string, as does a field without a Description attribute.
    /// </summary>
    public static string GetEnumDescription(Enum value)
    {
        return (value.GetType()
            .GetField(value.ToString()) // get field info about the enum type
            ?.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false) // get attributes decorated with the given Attribute
            as System.ComponentModel.DescriptionAttribute[])?.FirstOrDefault()?.Description // get the first item in the array of description attributes or null if the array is empty
            ?? value.ToString(); // return the string of the value
    }
}
