// Stand-in for the missing Kick_Events backend API: the Discord webhook the application forms post to; it keeps each message.
using System.Text;
using KickEventsApi.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

/// <summary>
/// Shaped like a Discord webhook url (api/webhooks/{id}/{token}). A POST keeps the JSON body and
/// answers 204 No Content as a webhook does; a GET on the same url reads the kept messages back,
/// oldest first.
/// </summary>
[Route("api/webhooks/{webhookId}/{webhookToken}")]
public class WebhookController : ApiControllerBase
{
    [HttpPost]
    public async Task<IActionResult> Post(string webhookId)
    {
        using var reader = new StreamReader(Request.Body, Encoding.UTF8);
        var body = await reader.ReadToEndAsync();
        if (string.IsNullOrWhiteSpace(body))
            return BadRequest(new { message = "Cannot send an empty message", code = 50006 });
        Db.WebhookMessages.Add(new WebhookMessage { Id = Guid.NewGuid(), Channel = webhookId, Body = body, ReceivedUtc = DateTime.UtcNow });
        await Db.SaveChangesAsync();
        return NoContent();
    }

    [HttpGet]
    public async Task<List<WebhookMessage>> Get(string webhookId)
    {
        var messages = await Db.WebhookMessages.Where(m => m.Channel == webhookId).ToListAsync();
        return messages.OrderBy(m => m.ReceivedUtc).ToList();
    }
}
