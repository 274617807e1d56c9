// Stand-in for the missing Kick_Events backend API: events, their tags and their staff.
using KickEventsApi.Data;
using KickEventsDataTier.DTO;
using KickEventsDataTier.Enum;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

[Route("Event")]
public class EventController : ApiControllerBase
{
    private const string Organisers = "Admin,Gamemaster";

    /// <summary>Events with what the pages read from them: type (and its game), platform and tags.</summary>
    private IQueryable<Event> Events => Db.Events
        .Include(e => e.EventType).ThenInclude(t => t.Game)
        .Include(e => e.GameAccountType)
        .Include(e => e.Tags).ThenInclude(t => t.Tag);

    /// <summary>
    /// Upcoming: not marked completed and starting today (the server's local day) or later, soonest first.
    /// </summary>
    public static IQueryable<Event> Upcoming(IQueryable<Event> events) =>
        events.Where(e => !e.EventCompleted && e.StartDateTime >= DateTime.Today).OrderBy(e => e.StartDateTime);

    /// <summary>Completed: marked completed, the latest start first.</summary>
    private static IQueryable<Event> Completed(IQueryable<Event> events) =>
        events.Where(e => e.EventCompleted).OrderByDescending(e => e.StartDateTime);

    [HttpGet]
    public async Task<List<Event>> GetAll() => await Events.ToListAsync();

    /// <summary>An unknown event answers a JSON null, which the pages report as "not found".</summary>
    [HttpGet("{eventId:guid}")]
    public async Task<IActionResult> Get(Guid eventId) =>
        new JsonResult(await Events.FirstOrDefaultAsync(e => e.Id == eventId));

    [HttpGet("upcoming")]
    public async Task<List<Event>> GetUpcoming() => await Upcoming(Events).ToListAsync();

    [HttpGet("upcoming/{count:int}")]
    public async Task<List<Event>> GetUpcoming(int count) => await Upcoming(Events).Take(count).ToListAsync();

    [HttpGet("upcoming/team")]
    public async Task<List<Event>> GetUpcomingTeam() =>
        await Upcoming(Events.Where(e => e.EventType != null && e.EventType.AllowTeams)).ToListAsync();

    [HttpGet("completed/{count:int}")]
    public async Task<List<Event>> GetCompleted(int count) => await Completed(Events).Take(count).ToListAsync();

    [HttpGet("completed/{count:int}/game/{gameId:guid}")]
    public async Task<List<Event>> GetCompleted(int count, Guid gameId) =>
        await Completed(Events.Where(e => e.EventType != null && e.EventType.Game != null && e.EventType.Game.Id == gameId)).Take(count).ToListAsync();

    /// <summary>Saves a new event and answers it with the Id it was given.</summary>
    [Authorize(Roles = Organisers)]
    [HttpPost]
    public async Task<IActionResult> Post([FromBody] Event sent)
    {
        if (sent == null || string.IsNullOrWhiteSpace(sent.Name))
            return BadRequest("An event needs a name.");
        var saved = new Event { Id = sent.Id == Guid.Empty ? Guid.NewGuid() : sent.Id };
        if (await Db.Events.AnyAsync(e => e.Id == saved.Id))
            return BadRequest("An event with this Id already exists.");
        Db.Events.Add(saved);
        if (await CopyAsync(sent, saved) is string problem)
            return BadRequest(problem);
        await Db.SaveChangesAsync();
        await EventsChanged();
        return Ok(await Events.FirstAsync(e => e.Id == saved.Id));
    }

    [Authorize(Roles = Organisers)]
    [HttpPatch]
    public async Task<IActionResult> Patch([FromBody] Event sent)
    {
        if (sent == null || string.IsNullOrWhiteSpace(sent.Name))
            return BadRequest("An event needs a name.");
        var saved = await Db.Events.Include(e => e.EventType).Include(e => e.GameAccountType).FirstOrDefaultAsync(e => e.Id == sent.Id);
        if (saved == null)
            return NotFound("Event not found.");
        if (await CopyAsync(sent, saved) is string problem)
            return BadRequest(problem);
        await Db.SaveChangesAsync();
        await EventsChanged();
        return Ok();
    }

    /// <summary>Deletes the event with its tags, staff and registrations.</summary>
    [Authorize(Roles = Organisers)]
    [HttpDelete("{eventId:guid}")]
    public async Task<IActionResult> Delete(Guid eventId)
    {
        var saved = await Db.Events.Include(e => e.Tags).FirstOrDefaultAsync(e => e.Id == eventId);
        if (saved == null)
            return NotFound("Event not found.");
        Db.EventTags.RemoveRange(saved.Tags);
        Db.EventStaff.RemoveRange(Db.EventStaff.Where(s => s.EventId == eventId));
        Db.EventRegistrations.RemoveRange(Db.EventRegistrations.Where(r => r.Event.Id == eventId));
        Db.Events.Remove(saved);
        await Db.SaveChangesAsync();
        await EventsChanged();
        return Ok();
    }

    [HttpGet("{eventId:guid}/staff")]
    public async Task<List<EventStaffDTO>> GetStaff(Guid eventId) =>
        await (from s in Db.EventStaff
               join a in Db.Accounts on s.AccountId equals a.Id
               where s.EventId == eventId
               orderby a.PlatformUsername
               select new EventStaffDTO { EventId = s.EventId, AccountId = s.AccountId, KickName = a.PlatformUsername, StaffType = (StaffTypeEnum)s.StaffType })
            .ToListAsync();

    /// <summary>The sent list becomes the event's whole staff.</summary>
    [Authorize(Roles = Organisers)]
    [HttpPost("{eventId:guid}/replacestaff")]
    public async Task<IActionResult> ReplaceStaff(Guid eventId, [FromBody] List<EventStaffDTO> staff)
    {
        if (!await Db.Events.AnyAsync(e => e.Id == eventId))
            return NotFound("Event not found.");
        staff ??= new();
        var accountIds = staff.Select(s => s.AccountId).Distinct().ToList();
        if (await Db.Accounts.CountAsync(a => accountIds.Contains(a.Id)) != accountIds.Count)
            return BadRequest("A staff member has no account; choose each one from the search.");
        Db.EventStaff.RemoveRange(Db.EventStaff.Where(s => s.EventId == eventId));
        Db.EventStaff.AddRange(staff.Select(s => new EventStaffRecord { Id = Guid.NewGuid(), EventId = eventId, AccountId = s.AccountId, StaffType = (int)s.StaffType }));
        await Db.SaveChangesAsync();
        return Ok();
    }

    /// <summary>The sent tags become the event's whole tag list.</summary>
    [Authorize(Roles = Organisers)]
    [HttpPost("{eventId:guid}/tags")]
    public async Task<IActionResult> ReplaceTags(Guid eventId, [FromBody] List<Tag> tags)
    {
        var saved = await Db.Events.Include(e => e.Tags).FirstOrDefaultAsync(e => e.Id == eventId);
        if (saved == null)
            return NotFound("Event not found.");
        var tagIds = (tags ?? new()).Select(t => t.Id).Distinct().ToList();
        var found = await Db.Tags.Where(t => tagIds.Contains(t.Id)).ToListAsync();
        if (found.Count != tagIds.Count)
            return BadRequest("Tag not found.");
        Db.EventTags.RemoveRange(saved.Tags);
        saved.Tags.Clear();
        foreach (var tag in found)
        {
            var link = new EventTag { Id = Guid.NewGuid(), Tag = tag };
            Db.EventTags.Add(link);
            saved.Tags.Add(link);
        }
        await Db.SaveChangesAsync();
        await EventsChanged();
        return Ok();
    }

    /// <summary>
    /// Copies the sent values onto the stored event; the type and the platform are attached by Id.
    /// </summary>
    private async Task<string> CopyAsync(Event sent, Event saved)
    {
        saved.Name = sent.Name;
        saved.Description = sent.Description;
        saved.StartDateTime = sent.StartDateTime;
        saved.EventCompleted = sent.EventCompleted;
        saved.EventLogoURL = sent.EventLogoURL;
        saved.BackgroundYouTubeVideo = sent.BackgroundYouTubeVideo;
        saved.VODLink = sent.VODLink;
        saved.EventRules = sent.EventRules;
        saved.EventType = sent.EventType == null ? null : await Db.EventTypes.FindAsync(sent.EventType.Id);
        if (sent.EventType != null && saved.EventType == null)
            return "Event type not found.";
        saved.GameAccountType = sent.GameAccountType == null ? null : await Db.GameAccountTypes.FindAsync(sent.GameAccountType.Id);
        if (sent.GameAccountType != null && saved.GameAccountType == null)
            return "Game account type not found.";
        return null;
    }

    /// <summary>The pages cache event lists under "/Event/..." and single events under "event/...".</summary>
    private async Task EventsChanged()
    {
        await Hub.ClearCachePath("/event");
        await Hub.ClearCachePath("event");
    }
}
