/*
 * Runs every application form, the report form and the clip form against the webhook endpoint of
 * the in-process API. The constructor opens an HttpListener on a free loopback port and points
 * DiscordWebhookUrl at it. RelayAsync then copies each request it receives to the in-process API
 * and copies the reply back. Received reads the stored messages for the applications channel. The
 * refusal theory first changes the URL so the API answers 404, then stops the listener so the
 * webhook cannot be reached at all.
 */
using System.Net;
using System.Net.Sockets;
using Bunit;
using Kick_Events.Pages.Forms;
using Kick_Events.Tests.Support;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Kick_Events.Tests;

/// <summary>
/// The application forms, Report and ClipSubmission post to the webhook stand-in. They use a
/// HttpClient of their own, so the webhook url points at a local listener that passes each
/// request on to the in-process stand-in.
/// </summary>
public class ApplicationFormJobTests : ClientTestBase
{
    /// <summary>
    /// Open for the life of the test instance and closed in Dispose.
    /// </summary>
    private readonly HttpListener relay = new();
    public ApplicationFormJobTests(ApiFactory api) : base(api)
    {
        // Binding to port 0 lets the operating system pick a free port. The probe is stopped at
        // once so that the HttpListener can take the same port number.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        relay.Prefixes.Add($"http://127.0.0.1:{port}/");
        relay.Start();
        // The relay loop runs unawaited for as long as the listener stays open.
        _ = RelayAsync();
        // A later registration wins when a single IConfiguration is resolved, so the forms read
        // the API base address and the webhook URL from this collection.
        Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["APIBaseAddress"] = ApiBase,
            ["DiscordWebhookUrl"] = $"http://127.0.0.1:{port}/api/webhooks/applications/token"
        }).Build());
    }

    private async Task RelayAsync()
    {
        var api = Api.CreateClient();
        while (relay.IsListening)
        {
            HttpListenerContext context;
            // GetContextAsync throws once the listener is stopped or closed, and the loop ends
            // there instead of leaving the discarded task faulted.
            try { context = await relay.GetContextAsync(); } catch (Exception) { return; }
            // Only the path and query are kept, so the request hits the same route on the client's
            // base address.
            var forward = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), context.Request.Url.PathAndQuery)
            {
                Content = new StreamContent(context.Request.InputStream)
            };
            // Content-Type has to go on the content headers. A request without one is forwarded as
            // JSON.
            forward.Content.Headers.TryAddWithoutValidation("Content-Type", context.Request.ContentType ?? "application/json");
            var reply = await api.SendAsync(forward);
            // The API's status code is passed back unchanged, so a 404 from the webhook endpoint
            // reaches the form as a 404.
            context.Response.StatusCode = (int)reply.StatusCode;
            await reply.Content.CopyToAsync(context.Response.OutputStream);
            context.Response.Close();
        }
    }

    /// <summary>
    /// Closing the relay makes the pending GetContextAsync throw, which ends RelayAsync.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        relay.Close();
        base.Dispose(disposing);
    }

    /// <summary>Send submits the form where there is one; ClipSubmission has a plain Send button.</summary>
    private static async Task SendAsync<T>(IRenderedComponent<T> page) where T : IComponent
    {
        if (page.FindAll("form").Count > 0)
            await SubmitAsync(page);
        else
            await ClickAsync(page, () => page.FindAll("button").Single(b => b.TextContent.Trim() == "Send"));
    }

    /// <summary>
    /// Bodies posted to the applications channel, oldest first, so the last one is the newest.
    /// </summary>
    private List<string> Received() => Api.WithDb(db => db.WebhookMessages.Where(m => m.Channel == "applications").OrderBy(m => m.ReceivedUtc).Select(m => m.Body).ToList());

    /// <summary>
    /// Each row is a form component and the alert it shows after a successful post. xUnit runs the
    /// theory once per row.
    /// </summary>
    public static TheoryData<Type, string> Forms => new()
    {
        { typeof(CasterApplication), "Your Caster application has been successfully submitted." },
        { typeof(StaffApplication), "Your Staff application has been successfully submitted." },
        { typeof(GamemasterApplication), "Your Gamemaster application has been successfully submitted." },
        { typeof(AmbassadorApplication), "Your Ambassador application has been successfully submitted." },
        { typeof(MelveNex.Pages.Forms.SponsorApplication), "Your Sponsor application has been successfully submitted." },
        { typeof(Report), "Your user report has been successfully submitted." },
        { typeof(ClipSubmission), "Your clip has been successfully submitted. It will be reviewed, and if approved, added into the clip rotation." }
    };

    [Theory]
    [MemberData(nameof(Forms))]
    public async Task A_filled_form_reaches_the_webhook_stand_in_and_Send_goes_through_the_form(Type form, string confirmation)
    {
        // Each row gets its own account, named after the component type, so no two rows share an
        // account.
        var email = $"{form.Name.ToLower()}@example.com";
        await CreateAccountAsync(email, platformUsername: "plat" + form.Name.ToLower());
        await SignInAsync(email);
        // The component type is only known at run time, so it is rendered through a render
        // fragment instead of Render<T>.
        var page = Render(b => { b.OpenComponent(0, form); b.CloseComponent(); });
        // The disabled input holding the platform username is filled once the profile loads, so
        // waiting for it means the form is ready.
        page.WaitForAssertion(() => Assert.Contains(page.FindAll("input[disabled]"), i => i.GetAttribute("value") == form.Name.ToLower()));
        // Earlier rows write to the same table, so the new message is detected by the count rising
        // by exactly one.
        var before = Received().Count;

        // Send only submits the form, so a form the browser's validation stops posts nothing.
        if (page.FindAll("form").Count > 0)
            Assert.False(page.FindAll("button").Single(b => b.TextContent.Trim() == "Send").HasAttribute("blazor:onclick"));
        // An unanswered question's placeholder is empty, so its required select stops the form.
        Assert.All(page.FindAll("select[required] option").Where(o => o.TextContent == "Select..."), o => Assert.Equal("", o.GetAttribute("value")));

        // Disabled inputs and checkboxes are skipped. Every other field gets the same text, so
        // that text can be found in the posted body.
        const string fields = "input:not([disabled]):not([type=checkbox]), textarea";
        // The element is looked up again on each pass because every change re-renders the form.
        for (var i = 0; i < page.FindAll(fields).Count; i++)
            await ChangeAsync(page, () => page.FindAll(fields)[i], "Typed answer");
        for (var i = 0; i < page.FindAll("select").Count; i++)
            await ChangeAsync(page, () => page.FindAll("select")[i], page.FindAll("select")[i].QuerySelectorAll("option")[1].GetAttribute("value"));
        await SendAsync(page);

        await EventuallyAsync(() => Assert.Equal(before + 1, Received().Count));
        var body = Received().Last();
        Assert.Contains("Typed answer", body);
        Assert.Contains(form.Name.ToLower(), body);
        await EventuallyAsync(() => Assert.Contains(JSInterop.Invocations["alert"], c => (string)c.Arguments[0] == confirmation));
        // After a successful post the form navigates to the site root.
        Assert.Equal("http://localhost/", Services.GetRequiredService<NavigationManager>().Uri);
        // The report form also puts the signed-in user's platform username into the body.
        if (form == typeof(Report))
            Assert.Contains($"Platform Username: plat{form.Name.ToLower()}", body);
    }

    /// <summary>
    /// Each row is a form component and the alert it shows when its post fails.
    /// </summary>
    public static TheoryData<Type, string> RefusedForms => new()
    {
        { typeof(CasterApplication), "There was an error submitting your Caster application. Please try again later." },
        { typeof(StaffApplication), "There was an error submitting your Staff application. Please try again later." },
        { typeof(GamemasterApplication), "There was an error submitting your Gamemaster application. Please try again later." },
        { typeof(AmbassadorApplication), "There was an error submitting your Ambassador application. Please try again later." },
        { typeof(MelveNex.Pages.Forms.SponsorApplication), "There was an error submitting your Sponsor application. Please try again later." },
        { typeof(Report), "There was an error submitting your user report. Please try again later." },
        { typeof(ClipSubmission), "There was an error submitting your clip. Please notify CALVIFEN Support via email: support@clipdesk.example" }
    };

    [Theory]
    [MemberData(nameof(RefusedForms))]
    public async Task A_form_whose_webhook_refuses_the_post_or_cannot_be_reached_says_so_and_offers_Send_again(Type form, string error)
    {
        var email = $"refused.{form.Name.ToLower()}@example.com";
        await CreateAccountAsync(email);
        await SignInAsync(email);
        // A webhook that no longer exists answers 404.
        Services.GetRequiredService<IConfiguration>()["DiscordWebhookUrl"] += "/removed";
        // The URL was changed before rendering, so the form reads the altered address.
        var page = Render(b => { b.OpenComponent(0, form); b.CloseComponent(); });

        await SendAsync(page);
        await EventuallyAsync(() => Assert.Contains(error, Alerts));
        // After a failure the Send button must be enabled again so the user can try once more.
        page.WaitForAssertion(() => Assert.Contains(page.FindAll("button"), b => b.TextContent.Trim() == "Send" && !b.HasAttribute("disabled")));

        // A webhook that cannot be reached at all is told the same way.
        relay.Stop();
        // With the listener stopped the connection itself fails, which exercises the form's other
        // failure path.
        await SendAsync(page);
        // Exactly two identical error alerts, one for each failed send.
        await EventuallyAsync(() => Assert.Equal(2, Alerts.Count(a => a == error)));
        Assert.DoesNotContain(Alerts, a => a.Contains("successfully submitted"));
        page.WaitForAssertion(() => Assert.Contains(page.FindAll("button"), b => b.TextContent.Trim() == "Send" && !b.HasAttribute("disabled")));
    }
}
