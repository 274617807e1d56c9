// Stand-in for the missing Kick_Events backend API: widgets of games and event types.
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

[Route("Widget")]
public class WidgetController : ApiControllerBase
{
    [HttpGet("game/{gameId:guid}")]
    public async Task<List<Widget>> ForGame(Guid gameId) =>
        await Db.Widgets.Where(w => w.Game.Id == gameId).OrderBy(w => w.Order).ToListAsync();

    [HttpGet("eventtype/{eventTypeId:guid}")]
    public async Task<List<Widget>> ForEventType(Guid eventTypeId) =>
        await Db.Widgets.Where(w => w.EventType.Id == eventTypeId).OrderBy(w => w.Order).ToListAsync();

    [Authorize(Roles = "Admin")]
    [HttpDelete("game/{gameId:guid}")]
    public async Task<IActionResult> DeleteForGame(Guid gameId)
    {
        Db.Widgets.RemoveRange(Db.Widgets.Where(w => w.Game.Id == gameId));
        await Db.SaveChangesAsync();
        return Ok();
    }

    /// <summary>
    /// Widgets belong to games and event types, never to one event, so an event has none to remove.
    /// </summary>
    [Authorize(Roles = "Admin,Gamemaster")]
    [HttpDelete("event/{eventId:guid}")]
    public async Task<IActionResult> DeleteForEvent(Guid eventId) =>
        await Db.Events.AnyAsync(e => e.Id == eventId) ? Ok() : NotFound("Event not found.");

    /// <summary>Replaces the game's widgets with the given set.</summary>
    [Authorize(Roles = "Admin")]
    [HttpPost("replacegame/{gameId:guid}")]
    public async Task<IActionResult> ReplaceForGame(Guid gameId, [FromBody] List<Widget> widgets)
    {
        var game = await Db.Games.FindAsync(gameId);
        if (game == null)
            return NotFound("Game not found.");
        return await ReplaceAsync(Db.Widgets.Where(w => w.Game.Id == gameId), widgets, w => w.Game = game);
    }

    /// <summary>Replaces the event type's widgets with the given set.</summary>
    [Authorize(Roles = "Admin")]
    [HttpPost("replaceeventtype/{eventTypeId:guid}")]
    public async Task<IActionResult> ReplaceForEventType(Guid eventTypeId, [FromBody] List<Widget> widgets)
    {
        var eventType = await Db.EventTypes.FindAsync(eventTypeId);
        if (eventType == null)
            return NotFound("Event type not found.");
        return await ReplaceAsync(Db.Widgets.Where(w => w.EventType.Id == eventTypeId), widgets, w => w.EventType = eventType);
    }

    private async Task<IActionResult> ReplaceAsync(IQueryable<Widget> old, List<Widget> widgets, Action<Widget> owner)
    {
        if ((widgets ?? new()).Any(w => string.IsNullOrWhiteSpace(w.Name)))
            return BadRequest("Every widget needs a name.");
        Db.Widgets.RemoveRange(old);
        foreach (var w in widgets ?? new())
        {
            var saved = new Widget { Id = Guid.NewGuid(), Name = w.Name, Value = w.Value, Order = w.Order };
            owner(saved);
            Db.Widgets.Add(saved);
        }
        await Db.SaveChangesAsync();
        return Ok();
    }
}
