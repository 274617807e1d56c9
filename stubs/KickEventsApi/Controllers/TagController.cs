// Stand-in for the missing Kick_Events backend API: game and event tags.
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

[Route("Tag")]
public class TagController : ApiControllerBase
{
    [HttpGet]
    public async Task<List<Tag>> All() => await Db.Tags.OrderBy(t => t.Name).ToListAsync();

    [HttpGet("game")]
    public async Task<List<Tag>> GameTags() => await Db.Tags.Where(t => t.TagType == TagType.Game).OrderBy(t => t.Name).ToListAsync();

    [HttpGet("event")]
    public async Task<List<Tag>> EventTags() => await Db.Tags.Where(t => t.TagType == TagType.Event).OrderBy(t => t.Name).ToListAsync();

    [Authorize(Roles = "Admin")]
    [HttpPost]
    public async Task<IActionResult> Add([FromBody] Tag tag)
    {
        if (string.IsNullOrWhiteSpace(tag?.Name))
            return BadRequest("A tag needs a name.");
        var saved = new Tag { Id = Guid.NewGuid(), Name = tag.Name, TagType = tag.TagType };
        Db.Tags.Add(saved);
        await Db.SaveChangesAsync();
        return Ok(saved);
    }

    [Authorize(Roles = "Admin")]
    [HttpPatch]
    public async Task<IActionResult> Update([FromBody] Tag tag)
    {
        if (string.IsNullOrWhiteSpace(tag?.Name))
            return BadRequest("A tag needs a name.");
        var saved = await Db.Tags.FindAsync(tag.Id);
        if (saved == null)
            return NotFound("Tag not found.");
        saved.Name = tag.Name;
        saved.TagType = tag.TagType;
        await Db.SaveChangesAsync();
        return Ok(saved);
    }

    /// <summary>
    /// Also takes the tag off every game and event that carries it.
    /// </summary>
    [Authorize(Roles = "Admin")]
    [HttpDelete("{tagId:guid}")]
    public async Task<IActionResult> Delete(Guid tagId)
    {
        var tag = await Db.Tags.FindAsync(tagId);
        if (tag == null)
            return NotFound("Tag not found.");
        Db.GameTags.RemoveRange(Db.GameTags.Where(g => g.Tag.Id == tagId));
        Db.EventTags.RemoveRange(Db.EventTags.Where(e => e.Tag.Id == tagId));
        Db.Tags.Remove(tag);
        await Db.SaveChangesAsync();
        return Ok();
    }
}
