// Stand-in for the missing Kick_Events backend API: the list of YouTube video ids.
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

[Route("YouTubeVideo")]
public class YouTubeVideoController : ApiControllerBase
{
    [HttpGet]
    public async Task<List<YouTubeVideo>> All() => await Db.YouTubeVideos.OrderBy(v => v.Title).ToListAsync();

    /// <summary>The YouTube id is the record's key, so it must be given and not be listed yet.</summary>
    [Authorize(Roles = "Admin")]
    [HttpPost]
    public async Task<IActionResult> Add([FromBody] YouTubeVideo video)
    {
        if (string.IsNullOrWhiteSpace(video?.Id))
            return BadRequest("A video needs its YouTube id.");
        var id = video.Id.Trim();
        if (await Db.YouTubeVideos.AnyAsync(v => v.Id == id))
            return Conflict("The video is already listed.");
        var saved = new YouTubeVideo { Id = id, Title = video.Title };
        Db.YouTubeVideos.Add(saved);
        await Db.SaveChangesAsync();
        return Ok(saved);
    }

    [Authorize(Roles = "Admin")]
    [HttpPatch]
    public async Task<IActionResult> Update([FromBody] YouTubeVideo video)
    {
        var saved = string.IsNullOrWhiteSpace(video?.Id) ? null : await Db.YouTubeVideos.FindAsync(video.Id.Trim());
        if (saved == null)
            return NotFound("Video not found.");
        saved.Title = video.Title;
        await Db.SaveChangesAsync();
        return Ok(saved);
    }

    [Authorize(Roles = "Admin")]
    [HttpDelete("{id}")]
    public async Task<IActionResult> Delete(string id)
    {
        var video = await Db.YouTubeVideos.FindAsync(id);
        if (video == null)
            return NotFound("Video not found.");
        Db.YouTubeVideos.Remove(video);
        await Db.SaveChangesAsync();
        return Ok();
    }
}
