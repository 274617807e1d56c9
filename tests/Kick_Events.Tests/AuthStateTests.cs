/*
 * Tests CustomAuthenticationStateProvider on its own, with an in-memory local storage and locally
 * signed tokens, without rendering any page. Token builds a signed JWT that holds a jti claim and
 * any role claims. SetTokenAsync stores that token together with a separate expiry, and
 * GetAuthenticationStateAsync reads the user back from them.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Blazored.LocalStorage;
using Kick_Events.Tests.Support;
using Microsoft.IdentityModel.Tokens;

namespace Kick_Events.Tests;

/// <summary>
/// The sign-in state CustomAuthenticationStateProvider builds from the stored token.
/// </summary>
public class AuthStateTests
{
    private static string Token(Guid id, DateTime expires, params string[] roles)
    {
        var claims = new List<Claim> { new("jti", id.ToString()) };
        claims.AddRange(roles.Select(r => new Claim("role", r)));
        var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes("a-test-signing-key-of-thirty-two-bytes!"));
        // notBefore is two hours before the expiry, so even a token that expired five minutes ago
        // is well formed.
        return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(claims: claims, notBefore: expires.AddHours(-2),
            expires: expires, signingCredentials: new SigningCredentials(key, SecurityAlgorithms.HmacSha256)));
    }

    [Fact]
    public async Task A_stored_token_signs_in_with_its_id_and_roles_and_an_empty_one_signs_out()
    {
        var provider = new CustomAuthenticationStateProvider(new MemoryLocalStorage());
        var id = Guid.NewGuid();
        var expires = DateTime.UtcNow.AddHours(1);
        var changes = 0;
        // Counts AuthenticationStateChanged events. The two SetTokenAsync calls below must raise
        // exactly two.
        provider.AuthenticationStateChanged += _ => changes++;

        await provider.SetTokenAsync(Token(id, expires, "Admin"), expires);
        var user = (await provider.GetAuthenticationStateAsync()).User;
        Assert.True(user.Identity.IsAuthenticated);
        Assert.Equal(id.ToString(), user.FindFirst("jti").Value);
        Assert.True(user.IsInRole("Admin"));
        Assert.False(user.IsInRole("Gamemaster"));

        // An empty token with the default expiry signs out and leaves an empty stored token.
        await provider.SetTokenAsync(string.Empty, default);
        Assert.False((await provider.GetAuthenticationStateAsync()).User.Identity.IsAuthenticated);
        Assert.Equal(string.Empty, await provider.GetTokenAsync());
        Assert.Equal(2, changes);
    }

    [Fact]
    public async Task An_expired_or_unreadable_token_is_signed_out()
    {
        var storage = new MemoryLocalStorage();
        var provider = new CustomAuthenticationStateProvider(storage);

        var past = DateTime.UtcNow.AddMinutes(-5);
        // Both the token's own expiry and the stored expiry are five minutes in the past.
        await provider.SetTokenAsync(Token(Guid.NewGuid(), past), past);
        Assert.False((await provider.GetAuthenticationStateAsync()).User.Identity.IsAuthenticated);

        // A string that does not parse as a JWT must give an anonymous user rather than an
        // exception.
        await provider.SetTokenAsync("not-a-token", DateTime.UtcNow.AddHours(1));
        Assert.False((await provider.GetAuthenticationStateAsync()).User.Identity.IsAuthenticated);

        // The stored expiry alone also ends the session, even while the token itself is valid.
        await provider.SetTokenAsync(Token(Guid.NewGuid(), DateTime.UtcNow.AddHours(1)), past);
        // The token itself expires in an hour, so only the past stored expiry can cause this
        // sign-out.
        Assert.False((await provider.GetAuthenticationStateAsync()).User.Identity.IsAuthenticated);
    }
}
