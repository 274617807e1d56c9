// Stand-in for the missing Kick_Events backend API: the Kick stream player the watch pages embed,
// a plain page naming the channel and showing its state from the channel records the stand-in keeps.
using System.Net;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

[Route("player")]
public class KickPlayerController : ApiControllerBase
{
    [HttpGet("{channel}")]
    public async Task<ContentResult> Get(string channel)
    {
        var record = await Db.KickChannels.FirstOrDefaultAsync(c => c.Slug.ToLower() == channel.ToLower());
        var name = WebUtility.HtmlEncode(channel);
        var state = record is { IsLive: true }
            ? "Live: " + WebUtility.HtmlEncode(record.SessionTitle)
            : "Offline";
        return Content($"<!DOCTYPE html><html><body style=\"background:#111;color:#eee;font-family:sans-serif\">" +
            $"<h2>Kick player (stand-in): {name}</h2><p>{state}</p></body></html>", "text/html");
    }
}
