using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Json;
using Bunit;
using Kick_Events.Pages.Main_Pages;
using Kick_Events.Shared;
using Kick_Events.Tests.Support;
using KickEventsDataTier.Auth;
using KickEventsDataTier.Enum;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;

namespace Kick_Events.Tests;

/// <summary>
/// Sign up, sign in and sign out through the real pages and the in-process stand-in.
/// </summary>
public class AccountJobTests : ClientTestBase
{
    public AccountJobTests(ApiFactory api) : base(api) { }

    private static void Fill(IRenderedComponent<SignUp> page, string email, string password, string confirm)
    {
        Act(() => page.Find("input[placeholder=Username][type=test]").Change("newplayer"));
        Act(() => page.Find("input[type=email]").Change(email));
        Act(() => page.FindAll("input[type=password]")[0].Change(password));
        Act(() => page.FindAll("input[type=password]")[1].Change(confirm));
        Act(() => page.Find("form").Submit());
    }

    [Fact]
    public void SignUp_creates_an_account_and_refuses_a_used_email_or_mismatched_passwords()
    {
        var page = Render<SignUp>();
        Fill(page, "new.player@example.com", "Secret123!", "Secret123!");
        page.WaitForAssertion(() => Assert.EndsWith("/login", Services.GetRequiredService<NavigationManager>().Uri));
        Assert.True(Api.WithDb(db => db.Accounts.Any(a => a.Email == "new.player@example.com" && a.DiscordName == "newplayer")));
        Assert.DoesNotContain("Secret123!", Api.WithDb(db => db.Credentials.Select(c => c.PasswordHash).ToList()));

        var again = Render<SignUp>();
        Fill(again, "NEW.player@example.com", "Secret123!", "Secret123!");
        again.WaitForAssertion(() => Assert.Contains("already exists", again.Markup));

        var mismatch = Render<SignUp>();
        Fill(mismatch, "other.player@example.com", "Secret123!", "Secret999!");
        mismatch.WaitForAssertion(() => Assert.Contains("do not match", mismatch.Markup));
        Assert.False(Api.WithDb(db => db.Accounts.Any(a => a.Email == "other.player@example.com")));
    }

    [Fact]
    public async Task Login_signs_in_shows_it_in_the_nav_bar_and_connects_the_hub_and_logout_signs_out()
    {
        var id = await CreateAccountAsync("login.player@example.com");
        var nav = Render<TopNavBar>();
        Assert.Contains("Log In", nav.Markup);

        var navigation = Services.GetRequiredService<NavigationManager>();
        navigation.NavigateTo("/Login");
        var cache = Services.GetRequiredService<Kick_Events.Services.CacheService>();
        await cache.SetCacheItemAsync("/Account/me", new KickEventsDataTier.Models.Account { Id = Guid.NewGuid() }, TimeSpan.FromMinutes(10));
        var page = Render<Login>();
        Act(() => page.Find("input[type=email]").Change("login.player@example.com"));
        Act(() => page.Find("input[type=password]").Change("Passw0rd!"));
        Act(() => page.Find("form").Submit());

        page.WaitForAssertion(() => Assert.Equal("http://localhost/", navigation.Uri), TimeSpan.FromSeconds(10));
        var user = (await Services.GetRequiredService<CustomAuthenticationStateProvider>().GetAuthenticationStateAsync()).User;
        Assert.Equal(id.ToString(), user.FindFirst("jti").Value);
        nav.WaitForAssertion(() => Assert.Contains("Profile", nav.Markup));
        Assert.DoesNotContain("Log In", nav.Markup);
        var hub = Services.GetRequiredService<HubConnection>();
        for (var i = 0; i < 100 && hub.State != HubConnectionState.Connected; i++) await Task.Delay(100);
        Assert.Equal(HubConnectionState.Connected, hub.State);

        // An earlier account's cached profile is gone once this one signs in.
        Assert.Null(await cache.GetCacheItemAsync<KickEventsDataTier.Models.Account>("/Account/me"));
        await cache.SetCacheItemAsync("/Account/me", new KickEventsDataTier.Models.Account { Id = id }, TimeSpan.FromMinutes(10));
        Assert.NotNull(Services.GetRequiredService<HttpClient>().DefaultRequestHeaders.Authorization);

        Render<Logout>();
        nav.WaitForAssertion(() => Assert.Contains("Log In", nav.Markup));
        Assert.False((await Services.GetRequiredService<CustomAuthenticationStateProvider>().GetAuthenticationStateAsync()).User.Identity.IsAuthenticated);
        Assert.Equal(HubConnectionState.Disconnected, Services.GetRequiredService<HubConnection>().State);
        // The next account on this browser gets neither the cached profile nor the old header.
        for (var i = 0; i < 50 && await cache.GetCacheItemAsync<KickEventsDataTier.Models.Account>("/Account/me") != null; i++) await Task.Delay(100);
        Assert.Null(await cache.GetCacheItemAsync<KickEventsDataTier.Models.Account>("/Account/me"));
        Assert.Null(Services.GetRequiredService<HttpClient>().DefaultRequestHeaders.Authorization);
    }

    [Fact]
    public async Task Login_with_a_wrong_password_or_unknown_email_shows_the_message()
    {
        await CreateAccountAsync("wrong.password@example.com");
        foreach (var (email, password) in new[] { ("wrong.password@example.com", "nope"), ("nobody@example.com", "Passw0rd!") })
        {
            var page = Render<Login>();
            Act(() => page.Find("input[type=email]").Change(email));
            Act(() => page.Find("input[type=password]").Change(password));
            Act(() => page.Find("form").Submit());
            page.WaitForAssertion(() => Assert.Contains("Incorrect e-mail or password.", page.Markup));
            Assert.False((await Services.GetRequiredService<CustomAuthenticationStateProvider>().GetAuthenticationStateAsync()).User.Identity.IsAuthenticated);
        }
    }

    [Fact]
    public async Task The_token_carries_the_account_id_its_role_and_an_expiry_and_banned_accounts_are_refused()
    {
        var id = await CreateAccountAsync("gamemaster@example.com", role: AccountPermissionRolesEnum.Gamemaster);
        var http = Api.CreateClient();
        var result = await (await http.PostAsJsonAsync("api/auth/login", new LoginModel { email = "gamemaster@example.com", password = "Passw0rd!" }))
            .Content.ReadFromJsonAsync<LoginResult>();
        var token = new JwtSecurityTokenHandler().ReadJwtToken(result.jwtBearer);
        Assert.Equal(id.ToString(), token.Id);
        Assert.Equal(new[] { "Gamemaster" }, token.Claims.Where(c => c.Type == "role").Select(c => c.Value));
        Assert.InRange(token.ValidTo, DateTime.UtcNow.AddHours(1), DateTime.UtcNow.AddDays(2));

        http.DefaultRequestHeaders.Authorization = new("Bearer", result.jwtBearer);
        Assert.Equal(id, (await http.GetFromJsonAsync<KickEventsDataTier.Models.Account>("Account/me")).Id);
        http.DefaultRequestHeaders.Authorization = null;
        Assert.Equal(System.Net.HttpStatusCode.Unauthorized, (await http.GetAsync("Account/me")).StatusCode);

        Api.WithDb(db => { db.Accounts.Single(a => a.Id == id).IsBanned = true; return db.SaveChanges(); });
        var banned = await (await http.PostAsJsonAsync("api/auth/login", new LoginModel { email = "gamemaster@example.com", password = "Passw0rd!" }))
            .Content.ReadFromJsonAsync<LoginResult>();
        Assert.False(banned.success);
        Assert.Null(banned.jwtBearer);
    }
}
