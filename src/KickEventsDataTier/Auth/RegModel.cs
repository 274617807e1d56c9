/*
 * Holds the fields a new user fills in to sign up, with the password entered twice (password and
 * confirmpwd) and the streaming platform chosen from StreamingPlatformEnum.
 */
using KickEventsDataTier.Enum;

namespace KickEventsDataTier.Auth;

/// <summary>
/// Sign-up form sent to the register endpoint.
/// </summary>
public class RegModel
{
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string email { get; set; }
    public string password { get; set; }
    public string confirmpwd { get; set; }
    public string DiscordName { get; set; }
    public string PlatformUsername { get; set; }
    public StreamingPlatformEnum StreamingPlatform { get; set; }
    public string ProfilePicURL { get; set; }
}
