using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components.Authorization;

namespace Kick_Events;

/// <summary>
/// Builds the signed-in user from the JWT kept in local storage under "authToken" (expiry under
/// "authTokenExpiry"). The "jti" claim is the account id and each "role" claim is one role. An
/// empty, unreadable or expired token is the signed-out state.
/// </summary>
public class CustomAuthenticationStateProvider : AuthenticationStateProvider
{
    private const string TokenKey = "authToken";
    private const string ExpiryKey = "authTokenExpiry";
    private static readonly AuthenticationState SignedOut = new(new ClaimsPrincipal(new ClaimsIdentity()));

    private readonly ISyncLocalStorageService localStorage;

    public CustomAuthenticationStateProvider(ISyncLocalStorageService localStorage)
    {
        this.localStorage = localStorage;
    }

    // Storage is read in-process, so each state task handed out is already complete and no view
    // waits on an older one.
    public override Task<AuthenticationState> GetAuthenticationStateAsync() => Task.FromResult(GetAuthenticationState());

    private AuthenticationState GetAuthenticationState()
    {
        var token = localStorage.GetItemAsString(TokenKey);
        if (string.IsNullOrEmpty(token))
            return SignedOut;

        var expiry = localStorage.GetItem<DateTime?>(ExpiryKey);
        if (expiry == null || expiry.Value.ToUniversalTime() <= DateTime.UtcNow)
            return SignedOut;

        JwtSecurityToken jwt;
        try
        {
            jwt = new JwtSecurityTokenHandler().ReadJwtToken(token);
        }
        catch (ArgumentException)
        {
            return SignedOut;
        }
        if (jwt.ValidTo != DateTime.MinValue && jwt.ValidTo <= DateTime.UtcNow)
            return SignedOut;

        var claims = jwt.Claims.Select(c => c.Type == ClaimTypes.Role ? new Claim("role", c.Value) : c);
        var identity = new ClaimsIdentity(claims, "jwt", JwtRegisteredClaimNames.UniqueName, "role");
        return new AuthenticationState(new ClaimsPrincipal(identity));
    }

    public Task<string> GetTokenAsync()
    {
        return Task.FromResult(localStorage.GetItemAsString(TokenKey) ?? string.Empty);
    }

    /// <summary>
    /// Stores the token and its expiry and tells every listener; an empty token signs out.
    /// </summary>
    public Task SetTokenAsync(string token, DateTime expiryUtc)
    {
        if (string.IsNullOrEmpty(token))
        {
            localStorage.RemoveItem(TokenKey);
            localStorage.RemoveItem(ExpiryKey);
        }
        else
        {
            localStorage.SetItemAsString(TokenKey, token);
            localStorage.SetItem(ExpiryKey, expiryUtc);
        }
        NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());
        return Task.CompletedTask;
    }
}
