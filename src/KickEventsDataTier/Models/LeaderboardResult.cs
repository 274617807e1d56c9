/*
 * Records two teams' scores for one round and match of an event's bracket, and whether approval
 * was automatic or which account approved it, and when.
 */
namespace KickEventsDataTier.Models;

/// <summary>
/// The approved result of one bracket matchup.
/// </summary>
public class LeaderboardResult
{
    public Guid Id { get; set; }
    public Event Event { get; set; }
    public int Round { get; set; }
    public int Match { get; set; }

    public Team TeamA { get; set; }
    public int TeamAScore { get; set; }
    public Team TeamB { get; set; }
    public int TeamBScore { get; set; }

    public bool AutoApproved { get; set; }
    public Account ApprovedBy { get; set; }
    public DateTime ApprovedDateTime { get; set; }
}
