namespace KickEventsDataTier.Auth;

/// <summary>
/// A new password set through an emailed reset link (account id and security id from the link).
/// </summary>
public class PasswordResetModel
{
    public Guid accountId { get; set; }
    public string securityId { get; set; }
    public string newpwd { get; set; }
    public string confirmpwd { get; set; }
}
