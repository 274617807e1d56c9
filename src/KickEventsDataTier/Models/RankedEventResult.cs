namespace KickEventsDataTier.Models;

/// <summary>
/// One competitor's submitted stats for one match of a Ranked event. SubmittedResultsJson holds
/// the field values keyed by <see cref="RankedEventTypeResultFields.FieldName"/>; the server
/// turns them into <see cref="CalculatedScore"/>.
/// </summary>
public class RankedEventResult
{
    public Guid Id { get; set; }
    public Event Event { get; set; }
    public int Match { get; set; }

    public Account Competitor { get; set; }
    public Team Team { get; set; }

    public string SubmittedResultsJson { get; set; }
    public decimal CalculatedScore { get; set; }
    public string ProofUrl { get; set; }
    public DateTime DateSubmitted { get; set; }

    public bool IsApproved { get; set; }
    public Account Approver { get; set; }
    public DateTime? DateReviewed { get; set; }
}
