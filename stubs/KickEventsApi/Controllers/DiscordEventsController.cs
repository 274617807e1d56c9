// Stand-in for the missing Kick_Events backend API: the Discord set-up calls of the event pages.
using KickEventsApi.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace KickEventsApi.Controllers;

/// <summary>Answers through <see cref="StandInDiscordEvents"/>, which only says what it would do.</summary>
[Route("Discord")]
public class DiscordEventsController : ResultsControllerBase
{
    private StandInDiscordEvents Bot => new(Db, Hub, HttpContext.RequestServices.GetRequiredService<ILogger<StandInDiscordEvents>>());

    [Authorize(Roles = StaffRoles)]
    [HttpGet("IsDoingSetup")]
    public bool IsDoingSetup() => StandInDiscordEvents.IsDoingSetup;

    [Authorize(Roles = "Admin")]
    [HttpPost("Ranked/Setup")]
    public async Task<string> RankedSetup([FromQuery] Guid eventId) => await Bot.RankedSetupAsync(eventId);

    [Authorize(Roles = "Admin")]
    [HttpPost("Tournament/Setup")]
    public async Task<string> TournamentSetup([FromQuery] Guid eventId) => await Bot.TournamentSetupAsync(eventId);

    [Authorize(Roles = "Admin")]
    [HttpDelete("Tournament")]
    public async Task<string> Reset() => await Bot.ResetAsync();

    [Authorize(Roles = "Admin")]
    [HttpDelete("Tournament/competitors")]
    public async Task<string> ClearCompetitors() => await Bot.ClearCompetitorsAsync();

    [Authorize(Roles = "Admin")]
    [HttpDelete("Tournament/voicechat")]
    public async Task<string> ClearVoiceChat() => await Bot.ClearVoiceChatAsync();
}
