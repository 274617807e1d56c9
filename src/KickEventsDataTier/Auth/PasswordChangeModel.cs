namespace KickEventsDataTier.Auth;

/// <summary>
/// A signed-in user's new password.
/// </summary>
public class PasswordChangeModel
{
    public string email { get; set; }
    public string newpwd { get; set; }
    public string confirmpwd { get; set; }
}
