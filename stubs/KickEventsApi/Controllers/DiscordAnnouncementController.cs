// Stand-in for the missing Kick_Events backend API: the Discord bot's global announcement; it keeps each announcement and notes what it would post.
using KickEventsApi.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

/// <summary>
/// Kept as webhook messages on the channel "announcement:{channelId}"; a GET reads them back.
/// </summary>
[Authorize(Roles = "Admin")]
[Route("Discord/SendKTNGlobalAnnouncement")]
public class DiscordAnnouncementController : ApiControllerBase
{
    private readonly ILogger<DiscordAnnouncementController> logger;

    public DiscordAnnouncementController(ILogger<DiscordAnnouncementController> logger)
    {
        this.logger = logger;
    }

    [HttpPost]
    public async Task<IActionResult> Post([FromQuery] string message, [FromQuery] string channelId)
    {
        if (string.IsNullOrWhiteSpace(message))
            return BadRequest("The announcement has no message.");
        Db.WebhookMessages.Add(new WebhookMessage { Id = Guid.NewGuid(), Channel = "announcement:" + channelId, Body = message, ReceivedUtc = DateTime.UtcNow });
        await Db.SaveChangesAsync();
        logger.LogInformation("Discord stand-in would post to channel {Channel} with @everyone: {Message}", channelId, message);
        return Ok($"Would post to channel {channelId} with @everyone: {message}");
    }

    [HttpGet]
    public async Task<List<WebhookMessage>> Get()
    {
        var messages = await Db.WebhookMessages.Where(m => m.Channel.StartsWith("announcement:")).ToListAsync();
        return messages.OrderBy(m => m.ReceivedUtc).ToList();
    }
}
