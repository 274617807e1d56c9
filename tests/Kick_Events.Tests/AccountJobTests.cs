/*
 * Drives the SignUp, Login, Logout and TopNavBar components with bUnit against the API hosted in
 * process, and checks both the rendered markup and the rows the API stores, read through
 * Api.WithDb. Each test fills inputs with ChangeAsync and posts with SubmitAsync, then waits with
 * WaitForAssertion, because the pages finish their HTTP calls after the submit returns. Sign-in
 * state is read back from CustomAuthenticationStateProvider, CacheService, HttpClient and
 * HubConnection. These come from the same service container the rendered pages resolve from, so
 * they reflect what the pages did.
 */
using Bunit;
using Kick_Events.Pages.Main_Pages;
using Kick_Events.Shared;
using Kick_Events.Tests.Support;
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

    /// <summary>
    /// Fills all four SignUp inputs and submits. The username is always the same, so only the
    /// address and the two password fields vary between calls. The password fields are told apart
    /// by position: the first is the password, the second its confirmation.
    /// </summary>
    private static async Task FillAsync(IRenderedComponent<SignUp> page, string email, string password, string confirm)
    {
        await ChangeAsync(page, () => page.Find("input[placeholder=Username][type=test]"), "newplayer");
        await ChangeAsync(page, () => page.Find("input[type=email]"), email);
        await ChangeAsync(page, () => page.FindAll("input[type=password]")[0], password);
        await ChangeAsync(page, () => page.FindAll("input[type=password]")[1], confirm);
        await SubmitAsync(page);
    }

    [Fact]
    public async Task SignUp_creates_an_account_and_refuses_a_used_email_or_mismatched_passwords()
    {
        var page = Render<SignUp>();
        await FillAsync(page, "new.player@example.com", "Secret123!", "Secret123!");
        // A successful sign-up navigates to the login page, and the URI is only checked inside
        // WaitForAssertion because that navigation follows the asynchronous post.
        page.WaitForAssertion(() => Assert.EndsWith("/login", Services.GetRequiredService<NavigationManager>().Uri));
        Assert.True(Api.WithDb(db => db.Accounts.Any(a => a.Email == "new.player@example.com" && a.DiscordName == "newplayer")));

        var again = Render<SignUp>();
        // Only the letter case differs from the first address, yet the page must still report the
        // account as existing.
        await FillAsync(again, "NEW.player@example.com", "Secret123!", "Secret123!");
        again.WaitForAssertion(() => Assert.Contains("already exists", again.Markup));

        var mismatch = Render<SignUp>();
        await FillAsync(mismatch, "other.player@example.com", "Secret123!", "Secret999!");
        mismatch.WaitForAssertion(() => Assert.Contains("do not match", mismatch.Markup));
        // Mismatched passwords must stop the sign-up before any account row is written.
        Assert.False(Api.WithDb(db => db.Accounts.Any(a => a.Email == "other.player@example.com")));
    }

    [Fact]
    public async Task Login_signs_in_and_leaves_the_page_when_the_hub_cannot_start()
    {
        // With the hub unable to start, sign-in must still complete and the page must still leave
        // for the root.
        UseUnreachableHub();
        await CreateAccountAsync("login.nohub@example.com");
        var navigation = Services.GetRequiredService<NavigationManager>();
        // Starting at /Login means the later check for the root URI can only pass if the page
        // navigated away.
        navigation.NavigateTo("/Login");
        var page = Render<Login>();
        await ChangeAsync(page, () => page.Find("input[type=email]"), "login.nohub@example.com");
        await ChangeAsync(page, () => page.Find("input[type=password]"), "Passw0rd!");
        await SubmitAsync(page);
        page.WaitForAssertion(() => Assert.Equal("http://localhost/", navigation.Uri));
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
        // Seeds the cache with a profile for a different, random account id, so the test can check
        // that signing in removes it.
        await cache.SetCacheItemAsync("/Account/me", new KickEventsDataTier.Models.Account { Id = Guid.NewGuid() }, TimeSpan.FromMinutes(10));
        var page = Render<Login>();
        await ChangeAsync(page, () => page.Find("input[type=email]"), "login.player@example.com");
        await ChangeAsync(page, () => page.Find("input[type=password]"), "Passw0rd!");
        await SubmitAsync(page);

        page.WaitForAssertion(() => Assert.Equal("http://localhost/", navigation.Uri));
        var user = (await Services.GetRequiredService<CustomAuthenticationStateProvider>().GetAuthenticationStateAsync()).User;
        // The jti claim carries the account id that CreateAccountAsync returned.
        Assert.Equal(id.ToString(), user.FindFirst("jti").Value);
        nav.WaitForAssertion(() => Assert.Contains("Profile", nav.Markup));
        Assert.DoesNotContain("Log In", nav.Markup);
        await ConnectedHubAsync();

        // An earlier account's cached profile is gone once this one signs in.
        Assert.Null(await cache.GetCacheItemAsync<KickEventsDataTier.Models.Account>("/Account/me"));
        // The cache is filled again, now with this account's own profile, so the logout below has
        // something to remove.
        await cache.SetCacheItemAsync("/Account/me", new KickEventsDataTier.Models.Account { Id = id }, TimeSpan.FromMinutes(10));
        // Signing in also sets the Authorization header on the shared HttpClient, which logout
        // must clear.
        Assert.NotNull(Services.GetRequiredService<HttpClient>().DefaultRequestHeaders.Authorization);

        // Rendering Logout is enough to sign out; no click is needed.
        Render<Logout>();
        nav.WaitForAssertion(() => Assert.Contains("Log In", nav.Markup));
        Assert.False((await Services.GetRequiredService<CustomAuthenticationStateProvider>().GetAuthenticationStateAsync()).User.Identity.IsAuthenticated);
        Assert.Equal(HubConnectionState.Disconnected, Services.GetRequiredService<HubConnection>().State);
        // The next account on this browser gets neither the cached profile nor the old header.
        await EventuallyAsync(() => Assert.Null(cache.GetCacheItemAsync<KickEventsDataTier.Models.Account>("/Account/me").Result));
        await EventuallyAsync(() => Assert.Null(Services.GetRequiredService<HttpClient>().DefaultRequestHeaders.Authorization));
    }

    [Fact]
    public async Task Login_with_a_wrong_password_or_unknown_email_shows_the_message()
    {
        await CreateAccountAsync("wrong.password@example.com");
        // A wrong password for an existing account and an address with no account must both
        // produce the same message.
        foreach (var (email, password) in new[] { ("wrong.password@example.com", "nope"), ("nobody@example.com", "Passw0rd!") })
        {
            var page = Render<Login>();
            await ChangeAsync(page, () => page.Find("input[type=email]"), email);
            await ChangeAsync(page, () => page.Find("input[type=password]"), password);
            await SubmitAsync(page);
            page.WaitForAssertion(() => Assert.Contains("Incorrect e-mail or password.", page.Markup));
            // After each failed attempt nobody is signed in.
            Assert.False((await Services.GetRequiredService<CustomAuthenticationStateProvider>().GetAuthenticationStateAsync()).User.Identity.IsAuthenticated);
        }
    }
}
