// Stand-in for the missing Kick_Events backend API: games and their tags.
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

[Route("Game")]
public class GameController : ApiControllerBase
{
    [HttpGet]
    public async Task<List<Game>> All() =>
        await Db.Games.Include(g => g.Tags).ThenInclude(t => t.Tag).OrderBy(g => g.Name).ToListAsync();

    /// <summary>Stores the game's own fields (tags are sent separately) and returns it with its new Id.</summary>
    [Authorize(Roles = "Admin")]
    [HttpPost]
    public async Task<IActionResult> Add([FromBody] Game game)
    {
        if (string.IsNullOrWhiteSpace(game?.Name))
            return BadRequest("A game needs a name.");
        var saved = new Game { Id = Guid.NewGuid(), Name = game.Name, Description = game.Description, GameLogoURL = game.GameLogoURL };
        Db.Games.Add(saved);
        await Db.SaveChangesAsync();
        return Ok(saved);
    }

    [Authorize(Roles = "Admin")]
    [HttpPatch]
    public async Task<IActionResult> Update([FromBody] Game game)
    {
        if (string.IsNullOrWhiteSpace(game?.Name))
            return BadRequest("A game needs a name.");
        var saved = await Db.Games.FindAsync(game.Id);
        if (saved == null)
            return NotFound("Game not found.");
        saved.Name = game.Name;
        saved.Description = game.Description;
        saved.GameLogoURL = game.GameLogoURL;
        await Db.SaveChangesAsync();
        return Ok(saved);
    }

    /// <summary>
    /// A game that event types are built on stays; otherwise its tag links and widgets go with it.
    /// </summary>
    [Authorize(Roles = "Admin")]
    [HttpDelete("{gameId:guid}")]
    public async Task<IActionResult> Delete(Guid gameId)
    {
        var game = await Db.Games.Include(g => g.Tags).FirstOrDefaultAsync(g => g.Id == gameId);
        if (game == null)
            return NotFound("Game not found.");
        var usedBy = await Db.EventTypes.Where(t => t.Game.Id == gameId).Select(t => t.Name).ToListAsync();
        if (usedBy.Count > 0)
            return Conflict("The game is used by the event types: " + string.Join(", ", usedBy));
        Db.GameTags.RemoveRange(game.Tags);
        Db.Widgets.RemoveRange(Db.Widgets.Where(w => w.Game.Id == gameId));
        Db.Games.Remove(game);
        await Db.SaveChangesAsync();
        return Ok();
    }

    /// <summary>Replaces the game's tags with the given game tags.</summary>
    [Authorize(Roles = "Admin")]
    [HttpPost("{gameId:guid}/tags")]
    public async Task<IActionResult> ReplaceTags(Guid gameId, [FromBody] List<Tag> tags)
    {
        var game = await Db.Games.Include(g => g.Tags).FirstOrDefaultAsync(g => g.Id == gameId);
        if (game == null)
            return NotFound("Game not found.");
        var ids = (tags ?? new()).Select(t => t.Id).Distinct().ToList();
        var found = await Db.Tags.Where(t => ids.Contains(t.Id) && t.TagType == TagType.Game).ToListAsync();
        if (found.Count != ids.Count)
            return BadRequest("Only existing game tags can be put on a game.");
        Db.GameTags.RemoveRange(game.Tags);
        game.Tags = found.Select(t => new GameTag { Id = Guid.NewGuid(), Tag = t }).ToList();
        Db.GameTags.AddRange(game.Tags);
        await Db.SaveChangesAsync();
        return Ok();
    }
}
