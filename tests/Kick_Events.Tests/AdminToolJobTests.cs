/*
 * Signs in as the seeded admin account and exercises the admin tool pages: Discord announcements,
 * Guardian report review, the raw SQL page and the per-player rank statistics page. Setup rows go
 * straight into the API's database through Api.WithDb, and then the page is rendered with bUnit.
 * Results are checked in three places: the markup, the Alerts list and the database. The SQL test
 * afterwards signs in as an ordinary account on the same rendered page, which shows the page is
 * refused for that role.
 */
using Bunit;
using Kick_Events.Pages.Admin_Pages;
using Kick_Events.Tests.Support;
using KickEventsApi.Data;
using KickEventsDataTier.Models;
using Microsoft.EntityFrameworkCore;

namespace Kick_Events.Tests;

/// <summary>
/// The Discord announcement, Guardian and SQL admin pages through the real pages and the
/// in-process stand-in.
/// </summary>
public class AdminToolJobTests : ClientTestBase
{
    public AdminToolJobTests(ApiFactory api) : base(api) { }

    [Fact]
    public async Task Discord_announcement_reaches_the_stand_in_and_an_empty_one_is_refused()
    {
        await SignInAsync(ApiFactory.AdminEmail, ApiFactory.AdminPassword);
        var page = Render<AdminDiscordNotifs>();
        // Clicking the button while the textarea is still empty must produce the error alert and
        // post nothing.
        await ClickAsync(page, () => page.Find("button"));
        await EventuallyAsync(() => Assert.Contains("Error sending notification", Alerts));

        await ChangeAsync(page, () => page.Find("textarea"), "Finals start Saturday & everyone is welcome");
        await ClickAsync(page, () => page.Find("button"));
        await EventuallyAsync(() => Assert.Contains("Notification sent successfully", Alerts));
        // Single throws unless exactly one announcement is stored, so this also proves the empty
        // attempt posted nothing.
        var kept = Api.WithDb(db => db.WebhookMessages.Single(m => m.Channel.StartsWith("announcement:")));
        // Channel and body are compared together as a tuple, and the ampersand must come through
        // unchanged.
        Assert.Equal(("announcement:DISCORD_CHANNEL_ID", "Finals start Saturday & everyone is welcome"), (kept.Channel, kept.Body));
    }

    [Fact]
    public async Task Guardian_lists_waiting_reports_with_download_links_validates_deletes_and_sorts_a_pasted_process_list()
    {
        var player = await CreateAccountAsync("guarded@example.com", platformUsername: "GuardedOne");
        // Seeds two reports for the same account, the second one hour newer. Their ids are kept so
        // the test can check which report each action touched.
        var (first, second) = Api.WithDb(db =>
        {
            var account = db.Accounts.Find(player);
            var a = new GuardianValidation { Id = Guid.NewGuid(), Account = account, FileName = "report-a.zip", SubmitDateTime = DateTime.UtcNow.AddHours(-2) };
            var b = new GuardianValidation { Id = Guid.NewGuid(), Account = account, FileName = "report-b.zip", SubmitDateTime = DateTime.UtcNow.AddHours(-1) };
            db.GuardianValidations.AddRange(a, b);
            db.SaveChanges();
            return (a.Id, b.Id);
        });
        await SignInAsync(ApiFactory.AdminEmail, ApiFactory.AdminPassword);
        // Deleting a report asks for confirmation through JS interop; answering true lets the
        // delete go ahead.
        JSInterop.Setup<bool>("confirm", _ => true).SetResult(true);
        var page = Render<GuardianAdmin>();
        page.WaitForAssertion(() => Assert.Contains("report-a.zip", page.Markup));
        Assert.Contains("GuardedOne", page.Markup);
        // Each download link is the API base address plus the uploads/guardian path and the stored
        // file name.
        Assert.Contains(page.FindAll("a"), a => a.GetAttribute("href") == ApiBase + "/uploads/guardian/report-b.zip");

        // Newest first: the first Validate button is report-b's.
        await ClickAsync(page, () => page.FindAll("button").First(b => b.TextContent == "Validate"));
        // The validation must be confirmed by an alert before the database is read.
        await EventuallyAsync(() => Assert.Contains("Validation Successful", Alerts));
        // IsValidated is a shadow property, so it is read through the change tracker entry rather
        // than through a property on the entity.
        Assert.True(Api.WithDb(db => db.Entry(db.GuardianValidations.Find(second)).Property<bool>(Shadow.IsValidated).CurrentValue));

        // Report-b still comes first, so its Delete is the first one. Afterwards the database must
        // hold only the older report's id.
        await ClickAsync(page, () => page.FindAll("button").First(b => b.TextContent == "Delete"));
        page.WaitForAssertion(() => Assert.DoesNotContain("report-b.zip", page.Markup));
        Assert.Contains("report-a.zip", page.Markup);
        Assert.Equal(new[] { first }, Api.WithDb(db => db.GuardianValidations.Select(v => v.Id).ToList()));

        // The pasted list mixes camel-case and Pascal-case property names, so the page has to read
        // both forms.
        await ChangeAsync(page, () => page.FindAll("textarea").Last(), "[{\"processName\":\"cheatengine\",\"id\":9},{\"ProcessName\":\"explorer\",\"Id\":4},{\"ProcessName\":\"Discord\",\"Id\":7}]");
        await ClickAsync(page, () => page.FindAll("button").Single(b => b.TextContent == "Process JSON"));
        // Returns the first-cell texts of the table under the given heading, joined with commas in
        // displayed order; an empty table gives an empty string.
        string Column(string heading) => string.Join(",", page.FindAll("div.col-4").Single(d => d.TextContent.Contains(heading)).QuerySelectorAll("tbody td:first-child").Select(td => td.TextContent));
        // Safe lists Discord before explorer, the reverse of the pasted order, so that list is
        // sorted by name. cheatengine matches neither list and lands under Unknown.
        Assert.Equal(("Discord,explorer", "", "cheatengine"), (Column("Safe"), Column("Unsafe"), Column("Unknown")));
        // The second button in the Unknown table moves that process to Unsafe, which empties
        // Unknown.
        await ClickAsync(page, () => page.FindAll("div.col-4").Single(d => d.TextContent.Contains("Unknown")).QuerySelectorAll("button")[1]);
        Assert.Equal(("Discord,explorer", "cheatengine", ""), (Column("Safe"), Column("Unsafe"), Column("Unknown")));
    }

    [Fact]
    public async Task SQL_runs_on_the_stand_in_database_and_shows_the_rows_and_errors_and_other_roles_are_refused()
    {
        await CreateAccountAsync("sql.user@example.com", platformUsername: "SqlUser");
        await SignInAsync(ApiFactory.AdminEmail, ApiFactory.AdminPassword);
        var page = Render<SQLAdmin>();
        // The query runs against the API's actual database, so the table and column names must
        // match its schema.
        await ChangeAsync(page, () => page.Find("textarea"), "select PlatformUsername from Accounts where PlatformUsername like 'Sql%'");
        await ClickAsync(page, () => page.Find("button"));
        page.WaitForAssertion(() => Assert.Contains("<td>SqlUser</td>", page.Markup));
        Assert.Contains("<th>PlatformUsername</th>", page.Markup);
        // The page shows the header row, the data cell and a row count for a select.
        Assert.Contains("1 row(s).", page.Markup);

        await ChangeAsync(page, () => page.Find("textarea"), "update Accounts set Bio = 'Edited' where PlatformUsername = 'SqlUser'");
        await ClickAsync(page, () => page.Find("button"));
        page.WaitForAssertion(() => Assert.Contains("1 row(s) affected.", page.Markup));
        // AsNoTracking reads Bio from the database rather than from an entity that is already
        // tracked.
        Assert.Equal("Edited", Api.WithDb(db => db.Accounts.AsNoTracking().Single(a => a.PlatformUsername == "SqlUser").Bio));

        await ChangeAsync(page, () => page.Find("textarea"), "select * from NoSuchTable");
        await ClickAsync(page, () => page.Find("button"));
        await EventuallyAsync(() => Assert.Contains("Error running query", Alerts));
        // The database's own error text appears on the page as well as in the alert.
        page.WaitForAssertion(() => Assert.Contains("no such table", page.Markup));

        // Passing only an address switches the session to the ordinary account while the same page
        // stays rendered.
        await SignInAsync("sql.user@example.com");
        await ChangeAsync(page, () => page.Find("textarea"), "delete from Accounts");
        await ClickAsync(page, () => page.Find("button"));
        // A second identical error alert shows that the non-admin's statement was refused.
        await EventuallyAsync(() => Assert.Equal(2, Alerts.Count(a => a == "Error running query")));
        // At least the admin and the SQL user accounts remain, so the delete never ran.
        Assert.True(Api.WithDb(db => db.Accounts.Count()) >= 2);
    }

    [Fact]
    public async Task OverwatchStats_lists_the_ranks_of_the_latest_completed_Overwatch_events_registrants()
    {
        var player = await CreateAccountAsync("owplayer@example.com", platformUsername: "TankMain");
        Api.WithDb(db =>
        {
            // Seeds a completed event of a game, a registrant with a linked game account, and a
            // stored record whose key is the account name with the hash replaced by a dash. The
            // page joins these to show the ranks.
            var battleNet = new GameAccountType { Id = Guid.NewGuid(), Name = "Battle.net" };
            var type = new EventType { Id = Guid.NewGuid(), Name = "OW Cup", Game = new Game { Id = Guid.NewGuid(), Name = "Overwatch" } };
            var cup = new Event { Id = Guid.NewGuid(), Name = "OW Cup 1", StartDateTime = DateTime.UtcNow.AddDays(-1), EventCompleted = true, EventType = type, GameAccountType = battleNet };
            var account = db.Accounts.Find(player);
            db.AddRange(cup, new EventRegistration { Id = Guid.NewGuid(), Event = cup, Account = account, RegistrationDateTime = DateTime.UtcNow.AddDays(-2) },
                new UserGameAccount { Id = Guid.NewGuid(), Account = account, GameAccountType = battleNet, GameAccountName = "Tank#1234" },
                new OverwatchRecord { Id = Guid.NewGuid(), BattleTag = "Tank-1234", ResultJson = """{"summary":{"competitive":{"pc":{"tank":{"division":"diamond"},"support":{"division":"gold"}}}}}""" });
            return db.SaveChanges();
        });
        await SignInAsync(ApiFactory.AdminEmail, ApiFactory.AdminPassword);
        var page = Render<Kick_Events.Pages.Admin_Pages.OverwatchStats>();
        page.WaitForAssertion(() => Assert.Contains("TankMain (Tank#1234)", page.Markup));
        // Cells come in column order: the name with its game account, then one cell per role. The
        // middle role has no entry in the record, so its cell is empty.
        Assert.Equal(new[] { "TankMain (Tank#1234)", "diamond", "", "gold" }, page.FindAll("tr td").Select(td => td.TextContent));
    }
}
