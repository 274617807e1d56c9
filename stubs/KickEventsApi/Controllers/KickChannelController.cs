// Stand-in for the missing Kick_Events backend API: the Kick channel lookup, answered from the
// channel records the stand-in keeps (seeded from Data/kick-channels.json).
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

[Route("api/v1/channels")]
public class KickChannelController : ApiControllerBase
{
    [HttpGet("{name}")]
    public async Task<IActionResult> Get(string name)
    {
        var channel = await Db.KickChannels.FirstOrDefaultAsync(c => c.Slug.ToLower() == name.ToLower());
        if (channel == null)
            return NotFound();
        return Ok(new
        {
            slug = channel.Slug,
            user = new { username = channel.Slug, profile_pic = channel.ProfilePic },
            verified = channel.Verified ? new { id = 1 } : null,
            livestream = channel.IsLive
                ? new
                {
                    session_title = channel.SessionTitle,
                    is_live = true,
                    categories = string.IsNullOrEmpty(channel.Category) ? Array.Empty<object>() : new object[] { new { name = channel.Category } }
                }
                : null
        });
    }
}
