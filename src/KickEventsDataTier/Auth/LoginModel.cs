namespace KickEventsDataTier.Auth;

/// <summary>
/// Login credentials.
/// </summary>
public class LoginModel
{
    public string email { get; set; }
    public string password { get; set; }
}
