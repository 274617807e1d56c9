// Stand-in for the missing Kick_Events backend API: Overwatch player stats, answered from the
// records the stand-in keeps (OverwatchRecords: battletag as "Name-1234", the stats JSON).
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

public class GameStatsController : ApiControllerBase
{
    /// <summary>
    /// A player with no record answers with an error, as the stats service does for an unknown or
    /// private profile.
    /// </summary>
    [HttpGet("GameStats/Overwatch/{battletag}")]
    public async Task<IActionResult> Overwatch(string battletag)
    {
        var record = await Db.OverwatchRecords.FirstOrDefaultAsync(r => r.BattleTag.ToLower() == battletag.ToLower());
        if (record == null)
            return Ok(new { error = "Player not found" });
        return Content(record.ResultJson, "application/json");
    }
}
