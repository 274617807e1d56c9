namespace KickEventsDataTier.Models;

/// <summary>
/// One row of a Ranked scoreboard: a competitor (an account, or a team when isTeam) and its
/// total score.
/// </summary>
public class RankedScoreboardItem
{
    public Guid CompetitorId { get; set; }
    public string Name { get; set; }
    public bool isTeam { get; set; }
    public decimal Score { get; set; }
}
