namespace KickEventsDataTier.Models;

/// <summary>
/// A Guardian report file an account submitted for validation.
/// </summary>
public class GuardianValidation
{
    public Guid Id { get; set; }
    public Account Account { get; set; }
    public string FileName { get; set; }
    public DateTime SubmitDateTime { get; set; }
}
