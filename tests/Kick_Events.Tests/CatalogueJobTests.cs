using System.Net;
using System.Net.Http.Json;
using AngleSharp.Dom;
using Bunit;
using Kick_Events.Pages.Admin_Pages;
using Kick_Events.Shared;
using Kick_Events.Tests.Support;
using KickEventsDataTier.DTO;
using KickEventsDataTier.Enum;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Kick_Events.Tests;

/// <summary>
/// The catalogue admin pages (tags, games, event types, game account types, YouTube list, staff)
/// through the real pages and the in-process stand-in.
/// </summary>
public class CatalogueJobTests : ClientTestBase
{
    private static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3 };

    public CatalogueJobTests(ApiFactory api) : base(api)
    {
        JSInterop.Setup<bool>("confirm", _ => true).SetResult(true);
        DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        // The tests of this class share one stand-in database: each starts from an empty catalogue.
        Api.WithDb(db => db.Staff.ExecuteDelete() + db.Widgets.ExecuteDelete() + db.RankedFields.ExecuteDelete() + db.GameTags.ExecuteDelete()
            + db.EventTypes.ExecuteDelete() + db.Games.ExecuteDelete() + db.Tags.ExecuteDelete() + db.GameAccountTypes.ExecuteDelete() + db.YouTubeVideos.ExecuteDelete());
    }

    private string ImagesFolder => Path.Combine(Api.Services.GetRequiredService<IWebHostEnvironment>().WebRootPath, "uploads", "images");

    private static IElement Row<T>(IRenderedComponent<T> page, string text, string selector = "tbody tr") where T : Microsoft.AspNetCore.Components.IComponent =>
        page.FindAll(selector).First(r => r.TextContent.Contains(text));

    private static void ClickIn(IElement row, string button) =>
        row.QuerySelectorAll("button").First(b => b.TextContent == button).Click();

    /// <summary>Finds and acts in one step on the renderer, so no render lands in between.</summary>
    private static void Act<T>(IRenderedComponent<T> page, Action act) where T : Microsoft.AspNetCore.Components.IComponent =>
        page.InvokeAsync(act).GetAwaiter().GetResult();

    /// <summary>Polls a check that no render signals (an alert, a stored record).</summary>
    private static void Eventually(Action check)
    {
        for (var i = 0; ; i++)
            try { check(); return; }
            catch when (i < 50) { Thread.Sleep(100); }
    }

    /// <summary>Waits until the page's own loads have landed, so found elements stay current.</summary>
    private static IRenderedComponent<T> Settled<T>(IRenderedComponent<T> page) where T : Microsoft.AspNetCore.Components.IComponent
    {
        int seen;
        do { seen = page.RenderCount; Thread.Sleep(200); } while (page.RenderCount != seen);
        return page;
    }

    private IEnumerable<string> Alerts => JSInterop.Invocations["alert"].Select(i => i.Arguments[0]?.ToString());

    private async Task<HttpClient> AdminClientAsync()
    {
        await SignInAsync(ApiFactory.AdminEmail, ApiFactory.AdminPassword);
        var http = Api.CreateClient();
        http.DefaultRequestHeaders.Authorization = new("Bearer", await Services.GetRequiredService<CustomAuthenticationStateProvider>().GetTokenAsync());
        return http;
    }

    private Guid AddTag(string name, TagType type) => Api.WithDb(db =>
    {
        var tag = new Tag { Id = Guid.NewGuid(), Name = name, TagType = type };
        db.Tags.Add(tag);
        db.SaveChanges();
        return tag.Id;
    });

    [Fact]
    public async Task Tags_page_adds_edits_and_deletes_tags_and_refuses_an_empty_name()
    {
        await AdminClientAsync();
        var page = Settled(Render<TagsAdmin>());
        Act(page, () => page.Find("form").Submit());
        page.WaitForAssertion(() => Assert.Contains("The Name field is required.", page.Markup));
        Assert.False(Api.WithDb(db => db.Tags.Any()));

        Act(page, () => page.Find("input[placeholder='Tag Name']").Change("Shooter"));
        Act(page, () => page.Find("form select").Change("Game"));
        Act(page, () => page.Find("form").Submit());
        page.WaitForAssertion(() => Assert.Contains("Shooter", Row(page, "Shooter").TextContent));
        Act(page, () => page.Find("input[placeholder='Tag Name']").Change("Weekly"));
        Act(page, () => page.Find("form select").Change("Event"));
        Act(page, () => page.Find("form").Submit());
        page.WaitForAssertion(() => Assert.Contains("Event", Row(page, "Weekly").TextContent));

        Act(page, () => ClickIn(Row(page, "Shooter"), "Edit"));
        Settled(page);
        Act(page, () => page.Find("input[placeholder='Tag Name']").Change("Shooters"));
        Act(page, () => page.Find("form").Submit());
        page.WaitForAssertion(() => Assert.Contains("Add Tag", page.Markup));
        var reloaded = Settled(Render<TagsAdmin>());
        reloaded.WaitForAssertion(() => Assert.Equal(new[] { "Shooters Game", "Weekly Event" },
            reloaded.FindAll("tbody tr").Select(r => string.Join(" ", r.QuerySelectorAll("td").Take(2).Select(td => td.TextContent)))));

        Act(reloaded, () => ClickIn(Row(reloaded, "Shooters"), "Delete"));
        reloaded.WaitForAssertion(() => Assert.Single(reloaded.FindAll("tbody tr")));
        Assert.Equal(new[] { ("Weekly", TagType.Event) }, Api.WithDb(db => db.Tags.Select(t => new { t.Name, t.TagType }).ToList()).Select(t => (t.Name, t.TagType)));
    }

    [Fact]
    public async Task Games_page_adds_a_game_with_logo_tags_and_widgets_edits_it_and_deletes_it_with_its_logo()
    {
        await AdminClientAsync();
        AddTag("Battle Royale", TagType.Game);
        AddTag("Weekly Cup", TagType.Event);
        var page = Settled(Render<GamesAdmin>());
        page.WaitForAssertion(() => Assert.Contains("Battle Royale", page.Markup));
        Assert.DoesNotContain("Weekly Cup", page.Markup);

        Act(page, () => page.Find("input[placeholder='Game Name']").Change("Apex"));
        Act(page, () => page.Find("textarea[placeholder='Game Description']").Change("Squads"));
        Act(page, () => page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(Png, "apex.png")));
        Act(page, () => page.FindAll("form label").First(l => l.TextContent.Contains("Battle Royale")).QuerySelector("input").Change(true));
        Act(page, () => page.Find("form table tbody tr:last-child td:nth-child(1) input").Change("Players"));
        Act(page, () => page.Find("form table tbody tr:last-child td:nth-child(2) input").Change("60"));
        Act(page, () => page.FindAll("form table button").First(b => b.TextContent == "Add").Click());
        Act(page, () => page.Find("form").Submit());
        page.WaitForAssertion(() => Assert.Contains("Apex", page.Find("tbody").TextContent));

        var game = Api.WithDb(db => db.Games.Include(g => g.Tags).ThenInclude(t => t.Tag).Single());
        Assert.Equal(new[] { "Battle Royale" }, game.Tags.Select(t => t.Tag.Name));
        Assert.Equal(new[] { "Players=60" }, Api.WithDb(db => db.Widgets.Where(w => w.Game.Id == game.Id).Select(w => w.Name + "=" + w.Value).ToList()));
        var logo = Path.Combine(ImagesFolder, Path.GetFileName(game.GameLogoURL));
        Assert.StartsWith(ApiBase, game.GameLogoURL);
        Assert.Equal(Png, File.ReadAllBytes(logo));
        Assert.Equal(Png, await Api.CreateClient().GetByteArrayAsync(game.GameLogoURL));

        var reloaded = Settled(Render<GamesAdmin>());
        reloaded.WaitForAssertion(() => Assert.Contains("Battle Royale", Row(reloaded, "Apex").TextContent));
        Act(reloaded, () => ClickIn(Row(reloaded, "Apex"), "Edit"));
        reloaded.WaitForAssertion(() => Assert.Contains("Players", reloaded.Find("form table").TextContent));
        Settled(reloaded);
        Act(reloaded, () => reloaded.Find("textarea[placeholder='Game Description']").Change("Trios"));
        Act(reloaded, () => reloaded.FindAll("form table button").First(b => b.TextContent == "Delete").Click());
        Act(reloaded, () => reloaded.Find("form").Submit());
        // The form edits the listed game itself, so the saved state is read from the stand-in.
        Eventually(() => Assert.False(Api.WithDb(db => db.Widgets.Any())));
        Assert.Equal("Trios", Api.WithDb(db => db.Games.Single().Description));

        Act(reloaded, () => ClickIn(Row(reloaded, "Apex"), "Delete"));
        reloaded.WaitForAssertion(() => Assert.Empty(reloaded.Find("tbody").Children));
        Assert.False(File.Exists(logo));
        Assert.False(Api.WithDb(db => db.Games.Any() || db.GameTags.Any()));
    }

    [Fact]
    public async Task Event_types_page_adds_a_ranked_type_with_widgets_and_fields_edits_and_deletes_it()
    {
        await AdminClientAsync();
        var gameId = Api.WithDb(db => { var g = new Game { Id = Guid.NewGuid(), Name = "Apex" }; db.Games.Add(g); db.SaveChanges(); return g.Id; });
        var page = Settled(Render<EventTypeAdmin>());
        page.WaitForAssertion(() => Assert.Contains("Apex", page.Find("form select").TextContent));
        Act(page, () => page.Find("form").Submit());
        page.WaitForAssertion(() => Assert.Contains("The Name field is required.", page.Markup));

        Act(page, () => page.Find("input[placeholder='Event Type Name']").Change("Ranked Solo"));
        Act(page, () => page.FindAll("form select")[0].Change(gameId.ToString()));
        Act(page, () => page.FindAll("form select")[1].Change("Ranked"));
        var widgets = () => page.FindAll("form table")[0];
        var fields = () => page.FindAll("form table")[1];
        Act(page, () => widgets().QuerySelector("tbody tr:last-child td:nth-child(1) input").Change("Map"));
        Act(page, () => widgets().QuerySelectorAll("button").First(b => b.TextContent == "Add").Click());
        foreach (var name in new[] { "Kills", "Placement" })
        {
            Act(page, () => fields().QuerySelector("tbody tr:last-child td:nth-child(1) input").Change(name));
            Act(page, () => fields().QuerySelectorAll("button").First(b => b.TextContent == "Add").Click());
        }
        Act(page, () => page.Find("form").Submit());
        page.WaitForAssertion(() => Assert.Contains("Ranked Solo", page.Find("tbody").TextContent));
        // The next type starts without this one's widgets.
        page.WaitForAssertion(() => Assert.Single(page.Find("form table").QuerySelectorAll("tbody tr")));
        var typeId = Api.WithDb(db => db.EventTypes.Single().Id);
        Assert.Equal(new[] { "Kills", "Placement" }, Api.WithDb(db => db.RankedFields.Where(f => f.EventType.Id == typeId).Select(f => f.FieldName).OrderBy(n => n).ToList()));

        var reloaded = Settled(Render<EventTypeAdmin>());
        reloaded.WaitForAssertion(() => Assert.Contains("Apex", Row(reloaded, "Ranked Solo").TextContent));
        Act(reloaded, () => ClickIn(Row(reloaded, "Ranked Solo"), "Edit"));
        reloaded.WaitForAssertion(() => Assert.Contains("Placement", reloaded.FindAll("form table")[1].TextContent));
        Settled(reloaded);
        Assert.Contains("Map", reloaded.FindAll("form table")[0].TextContent);
        Act(reloaded, () => reloaded.Find("input[placeholder='Event Type Name']").Change("Ranked Duo"));
        Act(reloaded, () => reloaded.FindAll("form table")[1].QuerySelectorAll("tr").First(r => r.TextContent.Contains("Kills")).QuerySelectorAll("button")[1].Click());
        Act(reloaded, () => reloaded.Find("form").Submit());
        reloaded.WaitForAssertion(() => Assert.Equal(new[] { "Placement" }, Api.WithDb(db => db.RankedFields.Select(f => f.FieldName).ToList())));
        Assert.Equal("Ranked Duo", Api.WithDb(db => db.EventTypes.Single().Name));
        Assert.Equal(new[] { "Map" }, Api.WithDb(db => db.Widgets.Where(w => w.EventType.Id == typeId).Select(w => w.Name).ToList()));

        Act(reloaded, () => ClickIn(Row(reloaded, "Ranked Duo"), "Delete"));
        reloaded.WaitForAssertion(() => Assert.Empty(reloaded.Find("tbody").Children));
        Assert.False(Api.WithDb(db => db.EventTypes.Any() || db.RankedFields.Any() || db.Widgets.Any()));
    }

    [Fact]
    public async Task Game_account_types_page_adds_with_an_icon_edits_and_deletes_with_the_icon()
    {
        await AdminClientAsync();
        var page = Settled(Render<GamesAccountTypes>());
        Act(page, () => page.Find("form").Submit());
        Eventually(() => Assert.Contains("Please enter a name for the game account type.", Alerts));

        // Two types added on one page keep their own icons.
        foreach (var name in new[] { "Steam", "Riot" })
        {
            Act(page, () => page.Find("input[placeholder='Game Account Type Name']").Change(name));
            Act(page, () => page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(name.Select(c => (byte)c).ToArray(), name + ".png")));
            Act(page, () => page.Find("form").Submit());
            page.WaitForAssertion(() => Assert.Contains(name, page.Find("tbody").TextContent));
            Settled(page);
        }
        var icons = Api.WithDb(db => db.GameAccountTypes.ToList()).ToDictionary(t => t.Name, t => Path.Combine(ImagesFolder, Path.GetFileName(t.IconURL)));
        Assert.Equal("Steam", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(icons["Steam"])));
        Assert.Equal("Riot", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(icons["Riot"])));

        Act(page, () => ClickIn(Row(page, "Steam"), "Edit"));
        Settled(page);
        Act(page, () => page.Find("textarea[placeholder='Game Description']").Change("Valve"));
        Act(page, () => page.Find("form").Submit());
        Eventually(() => Assert.Equal("Valve", Api.WithDb(db => db.GameAccountTypes.Single(t => t.Name == "Steam").Description)));
        var reloaded = Settled(Render<GamesAccountTypes>());
        reloaded.WaitForAssertion(() => Assert.Contains("Valve", Row(reloaded, "Steam").TextContent));

        Act(reloaded, () => ClickIn(Row(reloaded, "Riot"), "Delete"));
        reloaded.WaitForAssertion(() => Assert.Single(reloaded.Find("tbody").Children));
        Assert.False(File.Exists(icons["Riot"]));
        Assert.True(File.Exists(icons["Steam"]));
        Act(reloaded, () => ClickIn(Row(reloaded, "Steam"), "Delete"));
        reloaded.WaitForAssertion(() => Assert.Empty(reloaded.Find("tbody").Children));
        Assert.False(File.Exists(icons["Steam"]));
    }

    [Fact]
    public async Task YouTube_list_page_adds_edits_and_deletes_videos()
    {
        await AdminClientAsync();
        var page = Settled(Render<YouTubeListAdmin>());
        Act(page, () => page.Find("textarea[placeholder='Video Id']").Change("dQw4w9WgXcQ"));
        Act(page, () => page.Find("textarea[placeholder='Video Description']").Change("Hero"));
        Act(page, () => page.Find("form").Submit());
        page.WaitForAssertion(() => Assert.Contains("dQw4w9WgXcQ", page.Find("tbody").TextContent));

        var reloaded = Settled(Render<YouTubeListAdmin>());
        reloaded.WaitForAssertion(() => Assert.Contains("Hero", Row(reloaded, "dQw4w9WgXcQ").TextContent));
        Act(reloaded, () => ClickIn(Row(reloaded, "dQw4w9WgXcQ"), "Edit"));
        Settled(reloaded);
        Act(reloaded, () => reloaded.Find("textarea[placeholder='Video Description']").Change("Background"));
        Act(reloaded, () => reloaded.Find("form").Submit());
        reloaded.WaitForAssertion(() => Assert.Equal("Background", Api.WithDb(db => db.YouTubeVideos.Single().Title)));

        Act(reloaded, () => ClickIn(Row(reloaded, "dQw4w9WgXcQ"), "Delete"));
        reloaded.WaitForAssertion(() => Assert.Empty(reloaded.Find("tbody").Children));
        Assert.False(Api.WithDb(db => db.YouTubeVideos.Any()));
    }

    [Fact]
    public async Task Staff_page_adds_edits_and_deletes_staff_and_OurStaff_shows_them_by_category()
    {
        await AdminClientAsync();
        var caster = await CreateAccountAsync("caster.one@example.com", platformUsername: "CasterOne");
        var page = Settled(Render<StaffAdmin>());
        Act(page, () => page.Find("form").Submit());
        Eventually(() => Assert.Contains("Please select a staff member.", Alerts));

        var search = page.FindComponent<AccountSearch>();
        await page.InvokeAsync(() => search.Instance.ValueChanged.InvokeAsync("CasterOne"));
        await page.InvokeAsync(() => search.Instance.AccountIdChanged.InvokeAsync(caster));
        Act(page, () => page.Find("textarea[placeholder='Staff Description']").Change("Play by play"));
        Act(page, () => page.Find("form select").Change(StaffCategoryEnum.Casters.ToString()));
        Act(page, () => page.Find("form").Submit());
        page.WaitForAssertion(() => Assert.Contains("CasterOne", page.Find("tbody").TextContent));
        Assert.Equal(StaffCategoryEnum.Casters, Api.WithDb(db => db.Staff.Single().Category));

        var staffPage = Settled(Render<OurStaff>());
        staffPage.WaitForAssertion(() => Assert.Contains("CasterOne", staffPage.Markup));
        var headings = staffPage.FindAll("h1").Select(h => h.TextContent).ToList();
        Assert.Equal("Casters", headings[staffPage.FindAll("h1").ToList().FindIndex(h => h.ParentElement.TextContent.Contains("CasterOne"))]);

        var reloaded = Settled(Render<StaffAdmin>());
        reloaded.WaitForAssertion(() => Assert.Contains("Play by play", Row(reloaded, "CasterOne").TextContent));
        Act(reloaded, () => ClickIn(Row(reloaded, "CasterOne"), "Edit"));
        Settled(reloaded);
        Act(reloaded, () => reloaded.Find("textarea[placeholder='Staff Description']").Change("Lead gamemaster"));
        Act(reloaded, () => reloaded.Find("form select").Change(StaffCategoryEnum.Gamemasters.ToString()));
        Act(reloaded, () => reloaded.Find("form").Submit());
        reloaded.WaitForAssertion(() => Assert.Equal(StaffCategoryEnum.Gamemasters, Api.WithDb(db => db.Staff.Single().Category)));
        Assert.Equal(("Lead gamemaster", caster), Api.WithDb(db => db.Staff.Include(s => s.Account).Select(s => new { s.Description, s.Account.Id }).ToList().Select(s => (s.Description, s.Id)).Single()));

        Act(reloaded, () => ClickIn(Row(reloaded, "CasterOne"), "Delete"));
        reloaded.WaitForAssertion(() => Assert.Empty(reloaded.Find("tbody").Children));
        Assert.True(Api.WithDb(db => !db.Staff.Any() && db.Accounts.Any(a => a.Id == caster)));
    }

    [Fact]
    public async Task Tags_go_by_kind_and_widgets_and_ranked_fields_are_replaced_as_a_set()
    {
        var http = await AdminClientAsync();
        var gameTag = AddTag("Co-op", TagType.Game);
        var eventTag = AddTag("Monthly", TagType.Event);
        Assert.Equal(new[] { "Co-op" }, (await http.GetFromJsonAsync<List<Tag>>("Tag/game")).Select(t => t.Name));
        Assert.Equal(new[] { "Monthly" }, (await http.GetFromJsonAsync<List<Tag>>("Tag/event")).Select(t => t.Name));

        var game = await (await http.PostAsJsonAsync("Game", new Game { Name = "Rocket" })).Content.ReadFromJsonAsync<Game>();
        Assert.Equal(HttpStatusCode.BadRequest, (await http.PostAsJsonAsync($"Game/{game.Id}/tags", new[] { new Tag { Id = eventTag } })).StatusCode);
        Assert.True((await http.PostAsJsonAsync($"Game/{game.Id}/tags", new[] { new Tag { Id = gameTag } })).IsSuccessStatusCode);
        // A deleted tag comes off the game, so the games list still renders its tags.
        Assert.True((await http.DeleteAsync($"Tag/{gameTag}")).IsSuccessStatusCode);
        Assert.Empty((await http.GetFromJsonAsync<List<Game>>("Game")).Single().Tags);

        await http.PostAsJsonAsync($"Widget/replacegame/{game.Id}", new[] { new Widget { Name = "A", Order = 2 }, new Widget { Name = "B", Order = 1 } });
        Assert.Equal(new[] { "B", "A" }, (await http.GetFromJsonAsync<List<Widget>>($"Widget/game/{game.Id}")).Select(w => w.Name));
        await http.PostAsJsonAsync($"Widget/replacegame/{game.Id}", new[] { new Widget { Name = "C" } });
        Assert.Equal(new[] { "C" }, (await http.GetFromJsonAsync<List<Widget>>($"Widget/game/{game.Id}")).Select(w => w.Name));

        var type = await (await http.PostAsJsonAsync("EventType", new EventType { Name = "League", Game = game })).Content.ReadFromJsonAsync<EventType>();
        Assert.Equal(game.Id, type.Game.Id);
        await http.PostAsJsonAsync($"EventType/{type.Id}/RankedFields", new[] { new RankedEventTypeResultFields { FieldName = "Kills" } });
        await http.PostAsJsonAsync($"EventType/{type.Id}/RankedFields", new[] { new RankedEventTypeResultFields { FieldName = "Deaths", DisplayOrder = 2 }, new RankedEventTypeResultFields { FieldName = "Wins", DisplayOrder = 1 } });
        Assert.Equal(new[] { "Wins", "Deaths" }, (await http.GetFromJsonAsync<List<RankedEventTypeResultFields>>($"EventType/{type.Id}/RankedFields")).Select(f => f.FieldName));
        Assert.Equal(HttpStatusCode.BadRequest, (await http.PostAsJsonAsync("EventType", new EventType { Name = "No game" })).StatusCode);
    }

    [Fact]
    public async Task Each_upload_keeps_its_own_file_and_in_use_records_and_other_roles_are_refused()
    {
        var http = await AdminClientAsync();
        var page = Settled(Render<GamesAdmin>());
        foreach (var name in new[] { "First", "Second" })
        {
            Act(page, () => page.Find("input[placeholder='Game Name']").Change(name));
            Act(page, () => page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(name.Select(c => (byte)c).ToArray(), name + ".png")));
            Act(page, () => page.Find("form").Submit());
            page.WaitForAssertion(() => Assert.Contains(name, page.Find("tbody").TextContent));
        }
        var logos = Api.WithDb(db => db.Games.OrderBy(g => g.Name).Select(g => g.GameLogoURL).ToList());
        Assert.Equal(new[] { "First", "Second" }, logos.Select(u => new string(File.ReadAllBytes(Path.Combine(ImagesFolder, Path.GetFileName(u))).Select(b => (char)b).ToArray())));

        Act(page, () => ClickIn(Row(page, "Second"), "Delete"));
        page.WaitForAssertion(() => Assert.DoesNotContain("Second", page.Find("tbody").TextContent));
        Assert.True(File.Exists(Path.Combine(ImagesFolder, Path.GetFileName(logos[0]))));
        Assert.False(File.Exists(Path.Combine(ImagesFolder, Path.GetFileName(logos[1]))));

        // A game that an event type is built on stays, and the page shows why.
        var first = Api.WithDb(db => db.Games.Single());
        Assert.True((await http.PostAsJsonAsync("EventType", new EventType { Name = "Cup", Game = first })).IsSuccessStatusCode);
        Act(page, () => ClickIn(Row(page, "First"), "Delete"));
        Eventually(() => Assert.Contains(Alerts, a => a.Contains("Cup")));
        Assert.True(Api.WithDb(db => db.Games.Any()));
        File.Delete(Path.Combine(ImagesFolder, Path.GetFileName(logos[0])));

        await CreateAccountAsync("plain.user@example.com");
        await SignInAsync("plain.user@example.com");
        var user = Api.CreateClient();
        user.DefaultRequestHeaders.Authorization = new("Bearer", await Services.GetRequiredService<CustomAuthenticationStateProvider>().GetTokenAsync());
        Assert.Equal(HttpStatusCode.Forbidden, (await user.PostAsJsonAsync("Tag", new Tag { Name = "Nope" })).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await user.PostAsJsonAsync("File", new FileUploadDTO { Name = "x.png", FileData = Png })).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await Api.CreateClient().DeleteAsync($"Game/{first.Id}")).StatusCode);
        Assert.True((await Api.CreateClient().GetAsync("Staff")).IsSuccessStatusCode);
    }
}
