using KickEventsDataTier.Enum;

namespace KickEventsDataTier.Auth;

/// <summary>
/// Result of a login or sign-up. On a successful login jwtBearer holds the JWT.
/// </summary>
public class LoginResult
{
    public bool success { get; set; }
    public string message { get; set; }
    public string jwtBearer { get; set; }
    public string PlatformUsername { get; set; }
    public StreamingPlatformEnum StreamingPlatform { get; set; }
}
