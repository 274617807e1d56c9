/*
 * Exercises the catalogue admin pages (tags, games, event types, game account types, the video
 * list and staff) plus the public OurStaff page, signed in as the seeded admin. Each test adds
 * items through the page form, edits and cancels with the row buttons, and deletes them. Results
 * are checked in the rendered rows, in the API's database through Api.WithDb and, for uploads, in
 * the files under the API's web root. The constructor clears the catalogue tables and answers
 * every confirm prompt with true. Refused deletes are caused by inserting a dependent row straight
 * into the database and removing it afterwards.
 */
using AngleSharp.Dom;
using Bunit;
using Kick_Events.Pages.Admin_Pages;
using Kick_Events.Shared;
using Kick_Events.Tests.Support;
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
    /// <summary>
    /// A small fixed byte array uploaded as a logo, compared byte for byte with the stored file.
    /// </summary>
    private static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3 };

    public CatalogueJobTests(ApiFactory api) : base(api)
    {
        // Every delete on these pages asks for confirmation through JS interop; answering true
        // lets each delete go ahead.
        JSInterop.Setup<bool>("confirm", _ => true).SetResult(true);
        // The tests of this class share one stand-in database: each starts from an empty catalogue.
        Api.WithDb(db => db.Staff.ExecuteDelete() + db.Widgets.ExecuteDelete() + db.RankedFields.ExecuteDelete() + db.GameTags.ExecuteDelete()
            + db.EventTypes.ExecuteDelete() + db.Games.ExecuteDelete() + db.Tags.ExecuteDelete() + db.GameAccountTypes.ExecuteDelete() + db.YouTubeVideos.ExecuteDelete());
    }

    /// <summary>
    /// Uploaded images land under uploads/images in the API host's web root, and stored URLs are
    /// mapped to files there by file name alone.
    /// </summary>
    private string ImagesFolder => Path.Combine(Api.Services.GetRequiredService<IWebHostEnvironment>().WebRootPath, "uploads", "images");

    /// <summary>
    /// The first body row whose text contains the given text. Of two overlapping names, such as
    /// Shooter and Shooters, the earliest listed row matches.
    /// </summary>
    private static IElement Row<T>(IRenderedComponent<T> page, string text) where T : Microsoft.AspNetCore.Components.IComponent =>
        page.FindAll("tbody tr").First(r => r.TextContent.Contains(text));

    private Task SignInAdminAsync() => SignInAsync(ApiFactory.AdminEmail, ApiFactory.AdminPassword);

    /// <summary>
    /// Adds a tag directly to the database and returns its id, for pages that offer tags as
    /// choices.
    /// </summary>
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
        await SignInAdminAsync();
        var page = Render<TagsAdmin>();
        // Submitting the empty form shows the required-field validation message and writes no tag.
        await SubmitAsync(page);
        page.WaitForAssertion(() => Assert.Contains("The Name field is required.", page.Markup));
        Assert.False(Api.WithDb(db => db.Tags.Any()));

        await ChangeAsync(page, () => page.Find("input[placeholder='Tag Name']"), "Shooter");
        // The tag type select takes the enum member name as its value.
        await ChangeAsync(page, () => page.Find("form select"), "Game");
        await SubmitAsync(page);
        // Row throws until a row containing the name exists, so WaitForAssertion retries until the
        // saved tag is listed.
        page.WaitForAssertion(() => Assert.Contains("Shooter", Row(page, "Shooter").TextContent));
        await ChangeAsync(page, () => page.Find("input[placeholder='Tag Name']"), "Weekly");
        await ChangeAsync(page, () => page.Find("form select"), "Event");
        await SubmitAsync(page);
        page.WaitForAssertion(() => Assert.Contains("Event", Row(page, "Weekly").TextContent));

        // Edit in the Shooter row loads that tag into the form, and submitting renames it.
        await ClickAsync(page, "Edit", "Shooter");
        await ChangeAsync(page, () => page.Find("input[placeholder='Tag Name']"), "Shooters");
        await SubmitAsync(page);
        // Once saved, the form returns to adding, which its Add Tag title shows.
        page.WaitForAssertion(() => Assert.Contains("Add Tag", page.Markup));
        // Cancel submits nothing, and the row shows the stored name again.
        await ClickAsync(page, "Edit", "Weekly");
        await ChangeAsync(page, () => page.Find("input[placeholder='Tag Name']"), "Monthly");
        // Cancel must be a plain button rather than a submit button, or pressing it would post the
        // form.
        Assert.Equal("button", Button(page, "Cancel").GetAttribute("type"));
        await ClickAsync(page, "Cancel");
        page.WaitForAssertion(() => Assert.Contains("Weekly", page.Find("tbody").TextContent));
        // A fresh render loads the list from the API again, so the rows show what was stored: the
        // saved rename, and no trace of the cancelled one.
        var reloaded = Render<TagsAdmin>();
        // Joins the name and type cells of each row with a space, in listed order.
        reloaded.WaitForAssertion(() => Assert.Equal(new[] { "Shooters Game", "Weekly Event" },
            reloaded.FindAll("tbody tr").Select(r => string.Join(" ", r.QuerySelectorAll("td").Take(2).Select(td => td.TextContent)))));

        await ClickAsync(reloaded, "Delete", "Shooters");
        reloaded.WaitForAssertion(() => Assert.Single(reloaded.FindAll("tbody tr")));
        // The query projects to an anonymous type first and converts to tuples after ToList,
        // because an expression tree cannot contain a tuple literal.
        Assert.Equal(new[] { ("Weekly", TagType.Event) }, Api.WithDb(db => db.Tags.Select(t => new { t.Name, t.TagType }).ToList()).Select(t => (t.Name, t.TagType)));
    }

    [Fact]
    public async Task Games_page_adds_a_game_with_logo_tags_and_widgets_edits_it_and_deletes_it_with_its_logo_once_no_event_type_uses_it()
    {
        await SignInAdminAsync();
        // One tag of each type. Only the game tag may be offered on the games page.
        AddTag("Battle Royale", TagType.Game);
        AddTag("Weekly Cup", TagType.Event);
        var page = Render<GamesAdmin>();
        page.WaitForAssertion(() => Assert.Contains("Battle Royale", page.Markup));
        Assert.DoesNotContain("Weekly Cup", page.Markup);

        await ChangeAsync(page, () => page.Find("input[placeholder='Game Name']"), "Apex");
        await ChangeAsync(page, () => page.Find("textarea[placeholder='Game Description']"), "Squads");
        // UploadFiles hands the bytes to the InputFile component as if the user had picked the
        // file.
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(Png, "apex.png"));
        // Ticking the checkbox inside the tag's label attaches that tag to the game.
        await ChangeAsync(page, () => page.FindAll("form label").First(l => l.TextContent.Contains("Battle Royale")).QuerySelector("input"), true);
        // The last row of the widget table is the entry row, and its Add button adds the typed
        // name and value to the game's widgets.
        await ChangeAsync(page, () => page.Find("form table tbody tr:last-child td:nth-child(1) input"), "Players");
        await ChangeAsync(page, () => page.Find("form table tbody tr:last-child td:nth-child(2) input"), "60");
        await ClickAsync(page, () => page.FindAll("form table button").First(b => b.TextContent == "Add"));
        await SubmitAsync(page);
        page.WaitForAssertion(() => Assert.Contains("Apex", page.Find("tbody").TextContent));

        // Single works because the constructor emptied the games table and only Apex exists so
        // far.
        var game = Api.WithDb(db => db.Games.Include(g => g.Tags).ThenInclude(t => t.Tag).Single());
        Assert.Equal(new[] { "Battle Royale" }, game.Tags.Select(t => t.Tag.Name));
        Assert.Equal(new[] { "Players=60" }, Api.WithDb(db => db.Widgets.Where(w => w.Game.Id == game.Id).Select(w => w.Name + "=" + w.Value).ToList()));
        // The stored logo URL ends in the file name used under the images folder, so the file is
        // found by that name.
        var logo = Path.Combine(ImagesFolder, Path.GetFileName(game.GameLogoURL));
        // The stored URL is absolute and starts with the API base address.
        Assert.StartsWith(ApiBase, game.GameLogoURL);
        Assert.Equal(Png, File.ReadAllBytes(logo));

        // A second game with a logo in the same session neither overwrites nor takes the first one's.
        await ChangeAsync(page, () => page.Find("input[placeholder='Game Name']"), "Valorant");
        // The second game gets different bytes, so an overwrite of the first logo would show up in
        // the check below.
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(new byte[] { 9, 9 }, "valorant.png"));
        await SubmitAsync(page);
        page.WaitForAssertion(() => Assert.Contains("Valorant", page.Find("tbody").TextContent));
        await ClickAsync(page, "Delete", "Valorant");
        page.WaitForAssertion(() => Assert.DoesNotContain("Valorant", page.Find("tbody").TextContent));
        // Deleting the second game removes only its own file, and the first logo keeps its bytes.
        Assert.Equal(Png, File.ReadAllBytes(logo));

        var reloaded = Render<GamesAdmin>();
        reloaded.WaitForAssertion(() => Assert.Contains("Battle Royale", Row(reloaded, "Apex").TextContent));
        await ClickAsync(reloaded, "Edit", "Apex");
        // Editing loads the game's existing widgets into the form table.
        reloaded.WaitForAssertion(() => Assert.Contains("Players", reloaded.Find("form table").TextContent));
        await ChangeAsync(reloaded, () => reloaded.Find("textarea[placeholder='Game Description']"), "Trios");
        // Cancel puts back what was typed over; a delete during an edit leaves nothing for Add to insert again.
        await ClickAsync(reloaded, () => reloaded.FindAll("form table button").First(b => b.TextContent == "Edit"));
        await ChangeAsync(reloaded, () => reloaded.Find("form table tbody tr:last-child td:nth-child(1) input"), "Squad size");
        await ClickAsync(reloaded, () => reloaded.FindAll("form table button").First(b => b.TextContent == "Cancel"));
        // After Cancel the first widget row shows the old name again.
        reloaded.WaitForAssertion(() => Assert.Contains("Players", reloaded.Find("form table tbody tr").TextContent));
        await ClickAsync(reloaded, () => reloaded.FindAll("form table button").First(b => b.TextContent == "Edit"));
        await ClickAsync(reloaded, () => reloaded.FindAll("form table button").First(b => b.TextContent == "Delete"));
        await ClickAsync(reloaded, () => reloaded.FindAll("form table button").First(b => b.TextContent == "Add"));
        await SubmitAsync(reloaded);
        // The form edits the listed game itself, so the saved state is read from the stand-in.
        await EventuallyAsync(() => Assert.False(Api.WithDb(db => db.Widgets.Any())));
        // The description typed before the widget edits is saved together with them.
        Assert.Equal("Trios", Api.WithDb(db => db.Games.Single().Description));
        await ClickAsync(reloaded, "Edit", "Apex");
        await ChangeAsync(reloaded, () => reloaded.Find("input[placeholder='Game Name']"), "Apex Legends");
        Assert.Equal("button", Button(reloaded, "Cancel").GetAttribute("type"));
        await ClickAsync(reloaded, "Cancel");
        // A cancelled rename must also leave the listed name unchanged.
        reloaded.WaitForAssertion(() => Assert.DoesNotContain("Apex Legends", reloaded.Find("tbody").TextContent));

        // A game that an event type is built on stays, and the page shows why.
        Api.WithDb(db => { db.EventTypes.Add(new EventType { Id = Guid.NewGuid(), Name = "Cup", Game = db.Games.Single() }); return db.SaveChanges(); });
        // The new event type references the game, so the delete is refused and the alert must name
        // that type.
        await ClickAsync(reloaded, "Delete", "Apex");
        await EventuallyAsync(() => Assert.Contains(Alerts, a => a.Contains("Cup")));
        Assert.True(Api.WithDb(db => db.Games.Any()));
        // The refused game does not take over the empty form.
        Assert.Empty(reloaded.Find("input[placeholder='Game Name']").GetAttribute("value") ?? "");

        // Once the event type is removed, the same delete goes through.
        Api.WithDb(db => db.EventTypes.ExecuteDelete());
        await ClickAsync(reloaded, "Delete", "Apex");
        reloaded.WaitForAssertion(() => Assert.Empty(reloaded.Find("tbody").Children));
        // Deleting the game also removes its logo file and its tag links.
        Assert.False(File.Exists(logo));
        Assert.False(Api.WithDb(db => db.Games.Any() || db.GameTags.Any()));
    }

    [Fact]
    public async Task Event_types_page_adds_a_ranked_type_with_widgets_and_fields_edits_and_deletes_it()
    {
        await SignInAdminAsync();
        // Inserts a game directly; its id is the value of its option in the game select.
        var gameId = Api.WithDb(db => { var g = new Game { Id = Guid.NewGuid(), Name = "Apex" }; db.Games.Add(g); db.SaveChanges(); return g.Id; });
        var page = Render<EventTypeAdmin>();
        page.WaitForAssertion(() => Assert.Contains("Apex", page.Find("form select").TextContent));
        await SubmitAsync(page);
        page.WaitForAssertion(() => Assert.Contains("The Name field is required.", page.Markup));

        await ChangeAsync(page, () => page.Find("input[placeholder='Event Type Name']"), "Ranked Solo");
        // The first select picks the game by id, the second takes the type's mode by the name
        // Ranked.
        await ChangeAsync(page, () => page.FindAll("form select")[0], gameId.ToString());
        await ChangeAsync(page, () => page.FindAll("form select")[1], "Ranked");
        // Lambdas, so each use looks the tables up again after a re-render. The first table holds
        // widgets and the second holds ranked fields.
        var widgets = () => page.FindAll("form table")[0];
        var fields = () => page.FindAll("form table")[1];
        await ChangeAsync(page, () => widgets().QuerySelector("tbody tr:last-child td:nth-child(1) input"), "Map");
        await ClickAsync(page, () => widgets().QuerySelectorAll("button").First(b => b.TextContent == "Add"));
        foreach (var name in new[] { "Kills", "Placement" })
        {
            await ChangeAsync(page, () => fields().QuerySelector("tbody tr:last-child td:nth-child(1) input"), name);
            await ClickAsync(page, () => fields().QuerySelectorAll("button").First(b => b.TextContent == "Add"));
        }
        await SubmitAsync(page);
        page.WaitForAssertion(() => Assert.Contains("Ranked Solo", page.Find("tbody").TextContent));
        // The next type starts without this one's widgets.
        page.WaitForAssertion(() => Assert.Single(page.Find("form table").QuerySelectorAll("tbody tr")));
        // Single, because the constructor emptied the table and only this type has been added.
        var typeId = Api.WithDb(db => db.EventTypes.Single().Id);
        // Field names are sorted so the check does not depend on storage order.
        Assert.Equal(new[] { "Kills", "Placement" }, Api.WithDb(db => db.RankedFields.Where(f => f.EventType.Id == typeId).Select(f => f.FieldName).OrderBy(n => n).ToList()));

        var reloaded = Render<EventTypeAdmin>();
        reloaded.WaitForAssertion(() => Assert.Contains("Apex", Row(reloaded, "Ranked Solo").TextContent));
        await ClickAsync(reloaded, "Edit", "Ranked Solo");
        // Editing loads both the ranked fields and the widgets into their tables.
        reloaded.WaitForAssertion(() => Assert.Contains("Placement", reloaded.FindAll("form table")[1].TextContent));
        Assert.Contains("Map", reloaded.FindAll("form table")[0].TextContent);
        await ChangeAsync(reloaded, () => reloaded.Find("input[placeholder='Event Type Name']"), "Ranked Duo");
        // Cancel puts back what was typed over; a delete during an edit leaves nothing for Add to insert again.
        var placement = () => reloaded.FindAll("form table")[1].QuerySelectorAll("tbody tr").First(r => r.TextContent.Contains("Placement")).QuerySelector("button");
        // The first button of the Placement row starts editing it. Typing Finish and then pressing
        // Cancel must leave the field named Placement.
        await ClickAsync(reloaded, placement);
        await ChangeAsync(reloaded, () => reloaded.FindAll("form table")[1].QuerySelector("tbody tr:last-child td:nth-child(1) input"), "Finish");
        await ClickAsync(reloaded, () => reloaded.FindAll("form table")[1].QuerySelectorAll("button").First(b => b.TextContent == "Cancel"));
        reloaded.WaitForAssertion(() => Assert.DoesNotContain("Finish", reloaded.FindAll("form table")[1].TextContent));
        await ClickAsync(reloaded, placement);
        // The second button in the Kills row deletes Kills while Placement is being edited.
        await ClickAsync(reloaded, () => reloaded.FindAll("form table")[1].QuerySelectorAll("tr").First(r => r.TextContent.Contains("Kills")).QuerySelectorAll("button")[1]);
        await ClickAsync(reloaded, () => reloaded.FindAll("form table")[1].QuerySelectorAll("button").First(b => b.TextContent == "Add"));
        // Add after that delete must leave exactly one Placement row, with Kills gone.
        reloaded.WaitForAssertion(() => Assert.Single(reloaded.FindAll("form table")[1].QuerySelectorAll("tbody tr"), r => r.TextContent.Contains("Placement")));
        await SubmitAsync(reloaded);
        // The stored fields are replaced by the edited list, so only Placement remains.
        await EventuallyAsync(() => Assert.Equal(new[] { "Placement" }, Api.WithDb(db => db.RankedFields.Select(f => f.FieldName).ToList())));
        Assert.Equal("Ranked Duo", Api.WithDb(db => db.EventTypes.Single().Name));
        Assert.Equal(new[] { "Map" }, Api.WithDb(db => db.Widgets.Where(w => w.EventType.Id == typeId).Select(w => w.Name).ToList()));

        // A refused delete leaves the form empty for the next type.
        Api.WithDb(db => { db.Events.Add(new Event { Id = Guid.NewGuid(), Name = "Duo Cup", EventType = db.EventTypes.Find(typeId) }); return db.SaveChanges(); });
        // An event now uses this type, so the delete is refused and the alert names the event.
        await ClickAsync(reloaded, "Delete", "Ranked Duo");
        await EventuallyAsync(() => Assert.Contains(Alerts, a => a.Contains("Duo Cup")));
        Assert.Empty(reloaded.Find("input[placeholder='Event Type Name']").GetAttribute("value") ?? "");
        // Removes the blocking event so the type can be deleted later.
        Api.WithDb(db => db.Events.Where(e => e.Name == "Duo Cup").ExecuteDelete());
        // Typed into the empty form, this adds a second type, Casual, rather than editing Ranked
        // Duo.
        await ChangeAsync(reloaded, () => reloaded.Find("input[placeholder='Event Type Name']"), "Casual");
        await ChangeAsync(reloaded, () => reloaded.FindAll("form select")[0], gameId.ToString());
        await SubmitAsync(reloaded);
        reloaded.WaitForAssertion(() => Assert.Contains("Casual", reloaded.Find("tbody").TextContent));

        // Cancel submits nothing and drops the edit; a delete while another type is edited keeps that edit.
        await ClickAsync(reloaded, "Edit", "Casual");
        // A rename that is then cancelled must not reach the list.
        await ChangeAsync(reloaded, () => reloaded.Find("input[placeholder='Event Type Name']"), "Casual Cup");
        Assert.Equal("button", Button(reloaded, "Cancel").GetAttribute("type"));
        await ClickAsync(reloaded, "Cancel");
        reloaded.WaitForAssertion(() => Assert.DoesNotContain("Casual Cup", reloaded.Find("tbody").TextContent));
        await ClickAsync(reloaded, "Edit", "Casual");
        await ChangeAsync(reloaded, () => reloaded.Find("input[placeholder='Event Type Name']"), "Casual Cup");
        // Deleting a different row while Casual is being edited must keep the typed name in the
        // form.
        await ClickAsync(reloaded, "Delete", "Ranked Duo");
        reloaded.WaitForAssertion(() => Assert.Single(reloaded.Find("tbody").Children));
        Assert.Equal("Casual Cup", reloaded.Find("input[placeholder='Event Type Name']").GetAttribute("value"));
        // Deleting the last type also removes its ranked fields and widgets, which the next check
        // confirms.
        await ClickAsync(reloaded, "Delete", "Casual");
        reloaded.WaitForAssertion(() => Assert.Empty(reloaded.Find("tbody").Children));
        Assert.False(Api.WithDb(db => db.EventTypes.Any() || db.RankedFields.Any() || db.Widgets.Any()));
    }

    [Fact]
    public async Task Game_account_types_page_adds_with_an_icon_edits_and_deletes_with_the_icon()
    {
        await SignInAdminAsync();
        var page = Render<GamesAccountTypes>();
        // Without a name, the page refuses through an alert rather than a validation message.
        await SubmitAsync(page);
        await EventuallyAsync(() => Assert.Contains("Please enter a name for the game account type.", Alerts));

        // Two types added on one page keep their own icons.
        foreach (var name in new[] { "Steam", "Riot" })
        {
            // Each pass types a name and uploads an icon whose bytes are that name's characters,
            // so a mixed-up file would read back as the wrong name.
            await ChangeAsync(page, () => page.Find("input[placeholder='Game Account Type Name']"), name);
            page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(name.Select(c => (byte)c).ToArray(), name + ".png"));
            await SubmitAsync(page);
            page.WaitForAssertion(() => Assert.Contains(name, page.Find("tbody").TextContent));
        }
        // Maps each type name to its icon file under the images folder.
        var icons = Api.WithDb(db => db.GameAccountTypes.ToList()).ToDictionary(t => t.Name, t => Path.Combine(ImagesFolder, Path.GetFileName(t.IconURL)));
        Assert.Equal("Steam", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(icons["Steam"])));
        Assert.Equal("Riot", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(icons["Riot"])));

        await ClickAsync(page, "Edit", "Steam");
        // On this page the description field carries the Game Description placeholder.
        await ChangeAsync(page, () => page.Find("textarea[placeholder='Game Description']"), "Valve");
        await SubmitAsync(page);
        await EventuallyAsync(() => Assert.Equal("Valve", Api.WithDb(db => db.GameAccountTypes.Single(t => t.Name == "Steam").Description)));
        // Cancel submits nothing, and the row shows the stored description again.
        await ClickAsync(page, "Edit", "Riot");
        // Changing the description and then pressing Cancel must leave the stored text in the row.
        await ChangeAsync(page, () => page.Find("textarea[placeholder='Game Description']"), "Riot Games");
        Assert.Equal("button", Button(page, "Cancel").GetAttribute("type"));
        await ClickAsync(page, "Cancel");
        page.WaitForAssertion(() => Assert.DoesNotContain("Riot Games", page.Find("tbody").TextContent));
        var reloaded = Render<GamesAccountTypes>();
        // A fresh render shows the saved description in the Steam row.
        reloaded.WaitForAssertion(() => Assert.Contains("Valve", Row(reloaded, "Steam").TextContent));

        // A refused delete leaves the form empty.
        Api.WithDb(db => { db.Events.Add(new Event { Id = Guid.NewGuid(), Name = "Riot Cup", GameAccountType = db.GameAccountTypes.Single(t => t.Name == "Riot") }); return db.SaveChanges(); });
        // An event now uses the Riot type, so its delete is refused with an alert.
        await ClickAsync(reloaded, "Delete", "Riot");
        await EventuallyAsync(() => Assert.Contains(Alerts, a => a.Contains("used by game accounts or events")));
        Assert.Empty(reloaded.Find("input[placeholder='Game Account Type Name']").GetAttribute("value") ?? "");
        Api.WithDb(db => db.Events.Where(e => e.Name == "Riot Cup").ExecuteDelete());
        // With the event removed the delete goes through, and Steam is left alone.
        await ClickAsync(reloaded, "Delete", "Riot");
        reloaded.WaitForAssertion(() => Assert.Single(reloaded.Find("tbody").Children));
        // Deleting one type removes only its own icon file.
        Assert.False(File.Exists(icons["Riot"]));
        Assert.True(File.Exists(icons["Steam"]));
        await ClickAsync(reloaded, "Delete", "Steam");
        reloaded.WaitForAssertion(() => Assert.Empty(reloaded.Find("tbody").Children));
        Assert.False(File.Exists(icons["Steam"]));
    }

    [Fact]
    public async Task YouTube_list_page_adds_edits_and_deletes_videos()
    {
        await SignInAdminAsync();
        var page = Render<YouTubeListAdmin>();
        // On this page both the video id and the description are textareas.
        await ChangeAsync(page, () => page.Find("textarea[placeholder='Video Id']"), "dQw4w9WgXcQ");
        await ChangeAsync(page, () => page.Find("textarea[placeholder='Video Description']"), "Hero");
        await SubmitAsync(page);
        page.WaitForAssertion(() => Assert.Contains("dQw4w9WgXcQ", page.Find("tbody").TextContent));

        var reloaded = Render<YouTubeListAdmin>();
        reloaded.WaitForAssertion(() => Assert.Contains("Hero", Row(reloaded, "dQw4w9WgXcQ").TextContent));
        await ClickAsync(reloaded, "Edit", "dQw4w9WgXcQ");
        await ChangeAsync(reloaded, () => reloaded.Find("textarea[placeholder='Video Description']"), "Background");
        await SubmitAsync(reloaded);
        // The description field is stored as the video's Title.
        await EventuallyAsync(() => Assert.Equal("Background", Api.WithDb(db => db.YouTubeVideos.Single().Title)));

        await ClickAsync(reloaded, "Delete", "dQw4w9WgXcQ");
        reloaded.WaitForAssertion(() => Assert.Empty(reloaded.Find("tbody").Children));
        Assert.False(Api.WithDb(db => db.YouTubeVideos.Any()));
    }

    [Fact]
    public async Task Staff_page_adds_edits_and_deletes_staff_and_OurStaff_shows_them_by_category()
    {
        await SignInAdminAsync();
        var caster = await CreateAccountAsync("caster.one@example.com", platformUsername: "CasterOne");
        var page = Render<StaffAdmin>();
        // Submitting without a chosen account produces an alert, not a saved entry.
        await SubmitAsync(page);
        await EventuallyAsync(() => Assert.Contains("Please select a staff member.", Alerts));

        await PickAccountAsync(page, caster, "CasterOne");
        await ChangeAsync(page, () => page.Find("textarea[placeholder='Staff Description']"), "Play by play");
        // The category select takes the enum member name as its value.
        await ChangeAsync(page, () => page.Find("form select"), StaffCategoryEnum.Casters.ToString());
        await SubmitAsync(page);
        page.WaitForAssertion(() => Assert.Contains("CasterOne", page.Find("tbody").TextContent));
        Assert.Equal(StaffCategoryEnum.Casters, Api.WithDb(db => db.Staff.Single().Category));

        var staffPage = Render<OurStaff>();
        staffPage.WaitForAssertion(() => Assert.Contains("CasterOne", staffPage.Markup));
        // Headings are read in page order. The index of the first heading whose parent contains
        // CasterOne selects the heading that must read Casters.
        var headings = staffPage.FindAll("h1").Select(h => h.TextContent).ToList();
        Assert.Equal("Casters", headings[staffPage.FindAll("h1").ToList().FindIndex(h => h.ParentElement.TextContent.Contains("CasterOne"))]);

        var reloaded = Render<StaffAdmin>();
        reloaded.WaitForAssertion(() => Assert.Contains("Play by play", Row(reloaded, "CasterOne").TextContent));
        await ClickAsync(reloaded, "Edit", "CasterOne");
        await ChangeAsync(reloaded, () => reloaded.Find("textarea[placeholder='Staff Description']"), "Lead gamemaster");
        // Changing the category moves the member to Gamemasters.
        await ChangeAsync(reloaded, () => reloaded.Find("form select"), StaffCategoryEnum.Gamemasters.ToString());
        await SubmitAsync(reloaded);
        await EventuallyAsync(() => Assert.Equal(StaffCategoryEnum.Gamemasters, Api.WithDb(db => db.Staff.Single().Category)));
        // The edit keeps the same linked account and stores the new description. The tuple is
        // built after ToList, as in the tags test.
        Assert.Equal(("Lead gamemaster", caster), Api.WithDb(db => db.Staff.Include(s => s.Account).Select(s => new { s.Description, s.Account.Id }).ToList().Select(s => (s.Description, s.Id)).Single()));

        await ClickAsync(reloaded, "Delete", "CasterOne");
        reloaded.WaitForAssertion(() => Assert.Empty(reloaded.Find("tbody").Children));
        // Deleting a staff entry leaves the account itself in place.
        Assert.True(Api.WithDb(db => !db.Staff.Any() && db.Accounts.Any(a => a.Id == caster)));
    }
}
