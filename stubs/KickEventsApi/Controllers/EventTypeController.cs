// Stand-in for the missing Kick_Events backend API: event types and their ranked result fields.
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

[Route("EventType")]
public class EventTypeController : ApiControllerBase
{
    [HttpGet]
    public async Task<List<EventType>> All() =>
        await Db.EventTypes.Include(t => t.Game).OrderBy(t => t.Name).ToListAsync();

    /// <summary>Stores the type on its game (attached by Id) and returns the saved type.</summary>
    [Authorize(Roles = "Admin")]
    [HttpPost]
    public async Task<IActionResult> Add([FromBody] EventType eventType)
    {
        var saved = new EventType { Id = Guid.NewGuid() };
        var problem = await CopyAsync(eventType, saved);
        if (problem != null)
            return BadRequest(problem);
        Db.EventTypes.Add(saved);
        await Db.SaveChangesAsync();
        return Ok(saved);
    }

    [Authorize(Roles = "Admin")]
    [HttpPatch]
    public async Task<IActionResult> Update([FromBody] EventType eventType)
    {
        var saved = await Db.EventTypes.Include(t => t.Game).FirstOrDefaultAsync(t => t.Id == eventType.Id);
        if (saved == null)
            return NotFound("Event type not found.");
        var problem = await CopyAsync(eventType, saved);
        if (problem != null)
            return BadRequest(problem);
        await Db.SaveChangesAsync();
        return Ok(saved);
    }

    private async Task<string> CopyAsync(EventType from, EventType to)
    {
        if (string.IsNullOrWhiteSpace(from?.Name))
            return "An event type needs a name.";
        var game = from.Game == null ? null : await Db.Games.FindAsync(from.Game.Id);
        if (game == null)
            return "Choose the game of the event type.";
        var id = to.Id;
        Db.Entry(to).CurrentValues.SetValues(from);
        to.Id = id;
        to.Game = game;
        return null;
    }

    /// <summary>
    /// A type that events are built on stays; otherwise its widgets and ranked fields go with it.
    /// </summary>
    [Authorize(Roles = "Admin")]
    [HttpDelete("{eventTypeId:guid}")]
    public async Task<IActionResult> Delete(Guid eventTypeId)
    {
        var eventType = await Db.EventTypes.FindAsync(eventTypeId);
        if (eventType == null)
            return NotFound("Event type not found.");
        var usedBy = await Db.Events.Where(e => e.EventType.Id == eventTypeId).Select(e => e.Name).ToListAsync();
        if (usedBy.Count > 0)
            return Conflict("The event type is used by the events: " + string.Join(", ", usedBy));
        Db.Widgets.RemoveRange(Db.Widgets.Where(w => w.EventType.Id == eventTypeId));
        Db.RankedFields.RemoveRange(Db.RankedFields.Where(f => f.EventType.Id == eventTypeId));
        Db.EventTypes.Remove(eventType);
        await Db.SaveChangesAsync();
        return Ok();
    }

    [HttpGet("{eventTypeId:guid}/RankedFields")]
    public async Task<List<RankedEventTypeResultFields>> RankedFields(Guid eventTypeId) =>
        await Db.RankedFields.Where(f => f.EventType.Id == eventTypeId).OrderBy(f => f.DisplayOrder).ThenBy(f => f.FieldName).ToListAsync();

    /// <summary>Replaces the type's ranked result fields with the given set.</summary>
    [Authorize(Roles = "Admin")]
    [HttpPost("{eventTypeId:guid}/RankedFields")]
    public async Task<IActionResult> ReplaceRankedFields(Guid eventTypeId, [FromBody] List<RankedEventTypeResultFields> fields)
    {
        var eventType = await Db.EventTypes.FindAsync(eventTypeId);
        if (eventType == null)
            return NotFound("Event type not found.");
        if ((fields ?? new()).Any(f => string.IsNullOrWhiteSpace(f.FieldName)))
            return BadRequest("Every ranked field needs a name.");
        Db.RankedFields.RemoveRange(Db.RankedFields.Where(f => f.EventType.Id == eventTypeId));
        Db.RankedFields.AddRange((fields ?? new()).Select(f => new RankedEventTypeResultFields
        {
            Id = Guid.NewGuid(), EventType = eventType, FieldName = f.FieldName, FieldDescription = f.FieldDescription, DisplayOrder = f.DisplayOrder
        }));
        await Db.SaveChangesAsync();
        return Ok();
    }
}
