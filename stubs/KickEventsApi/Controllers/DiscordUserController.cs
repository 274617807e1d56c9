// Stand-in for the missing Kick_Events backend API: the Discord bot's member lookup. The stand-in's
// Discord server has as members the Discord names of the accounts it knows.
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

public class DiscordUserController : ApiControllerBase
{
    [HttpGet("Discord/users/{discordName}")]
    public async Task<IActionResult> Get(string discordName)
    {
        var account = await Db.Accounts.FirstOrDefaultAsync(a => a.DiscordName.ToLower() == discordName.ToLower());
        if (account == null)
            return NotFound("No member of the Discord server has this name.");
        return Ok(new { username = account.DiscordName });
    }
}
