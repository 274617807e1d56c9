// Stand-in for the missing Kick_Events backend API: the live state of a running event.
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

[Route("LiveEventConfig")]
public class LiveEventConfigController : ResultsControllerBase
{
    /// <summary>
    /// The event's config. When there is none, staff (the live admin page, which then creates one)
    /// get 404; everyone else (the submission pages) gets 200 with a JSON null body.
    /// </summary>
    [HttpGet("event/{eventId:guid}")]
    public async Task<ActionResult<LiveEventConfig>> GetForEvent(Guid eventId)
    {
        var config = await Db.LiveEventConfigs.FirstOrDefaultAsync(c => c.EventId == eventId);
        if (config == null)
            return IsStaff ? NotFound() : Content("null", "application/json");
        return config;
    }

    /// <summary>Creates the event's config; an event keeps one, so a second post returns the first.</summary>
    [Authorize(Roles = StaffRoles)]
    [HttpPost]
    public async Task<ActionResult<LiveEventConfig>> Post([FromBody] LiveEventConfig config)
    {
        if (config == null || !await Db.Events.AnyAsync(e => e.Id == config.EventId))
            return NotFound("Event not found.");
        var existing = await Db.LiveEventConfigs.FirstOrDefaultAsync(c => c.EventId == config.EventId);
        if (existing != null)
            return existing;
        config.Id = Guid.NewGuid();
        Db.LiveEventConfigs.Add(config);
        await Db.SaveChangesAsync();
        return config;
    }

    /// <summary>Saves the round, state and scoring round of the config the route names.</summary>
    [Authorize(Roles = StaffRoles)]
    [HttpPatch("{configId:guid}")]
    public async Task<IActionResult> Patch(Guid configId, [FromBody] LiveEventConfig changed)
    {
        if (changed == null)
            return BadRequest("No config was sent.");
        if (changed.ScoringRound < 0 || changed.CurrentRound < 0)
            return BadRequest("Rounds cannot be negative.");
        var config = await Db.LiveEventConfigs.FindAsync(configId);
        if (config == null)
            return NotFound("Live event config not found.");
        config.CurrentRound = changed.CurrentRound;
        config.CurrentEventState = changed.CurrentEventState;
        config.ScoringRound = changed.ScoringRound;
        await Db.SaveChangesAsync();
        return Ok();
    }
}
