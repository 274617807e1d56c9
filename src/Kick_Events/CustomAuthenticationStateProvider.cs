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

    private readonly ILocalStorageService localStorage;

    public CustomAuthenticationStateProvider(ILocalStorageService localStorage)
    {
        this.localStorage = localStorage;
    }

    public override async Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        var token = await GetTokenAsync();
        if (string.IsNullOrEmpty(token))
            return SignedOut;

        var expiry = await localStorage.GetItemAsync<DateTime?>(ExpiryKey);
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

    public async Task<string> GetTokenAsync()
    {
        return await localStorage.GetItemAsStringAsync(TokenKey) ?? string.Empty;
    }

    /// <summary>
    /// Stores the token and its expiry and tells every listener; an empty token signs out.
    /// </summary>
    public async Task SetTokenAsync(string token, DateTime expiryUtc)
    {
        if (string.IsNullOrEmpty(token))
        {
            await localStorage.RemoveItemAsync(TokenKey);
            await localStorage.RemoveItemAsync(ExpiryKey);
        }
        else
        {
            await localStorage.SetItemAsStringAsync(TokenKey, token);
            await localStorage.SetItemAsync(ExpiryKey, expiryUtc);
        }
        NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());
    }
}
