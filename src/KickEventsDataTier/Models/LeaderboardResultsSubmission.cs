namespace KickEventsDataTier.Models;

/// <summary>
/// A team owner's submitted result of one bracket matchup, waiting for approval.
/// </summary>
public class LeaderboardResultsSubmission
{
    public Guid Id { get; set; }
    public Event Event { get; set; }
    public int Round { get; set; }
    public int Match { get; set; }

    public Team TeamA { get; set; }
    public int TeamAScore { get; set; }
    public Team TeamB { get; set; }
    public int TeamBScore { get; set; }

    public string ProofURL { get; set; }
    public Account SubmittedBy { get; set; }
    public DateTime SubmittedDateTime { get; set; }
    public Account Approver { get; set; }
}
