namespace KickEventsDataTier.Models;

/// <summary>
/// Bracket assignments and results saved together.
/// </summary>
public class TeamAssignmentsAndResults
{
    public List<TeamAssignment> TeamAssignments { get; set; } = new();
    public List<LeaderboardResult> LeaderboardResults { get; set; } = new();
}
