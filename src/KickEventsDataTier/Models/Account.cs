/*
 * Holds one user's profile: contact names on other services, switches for what the public profile
 * shows, a permission role, and lock and ban state with admin notes. It is plain data with no
 * behaviour, so every rule about these fields lives in the code that reads and writes them.
 */
using KickEventsDataTier.Enum;

namespace KickEventsDataTier.Models;

/// <summary>
/// A user account.
/// </summary>
public class Account
{
    public Guid Id { get; set; }

    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Email { get; set; }
    public string Bio { get; set; }

    public string PlatformUsername { get; set; }
    public StreamingPlatformEnum StreamingPlatform { get; set; }
    public bool PlatformVerifiedPartner { get; set; }
    public string ProfilePicURL { get; set; }

    public string DiscordName { get; set; }
    public string XName { get; set; }
    public string TikTokName { get; set; }
    public string YouTubeName { get; set; }
    public string PayPalAccount { get; set; }

    public bool ShowFullNameOnPublicProfile { get; set; }
    public bool ShowDiscordOnPublicProfile { get; set; }

    public AccountPermissionRolesEnum Role { get; set; }

    public bool IsLocked { get; set; }
    public string LockedAdminComments { get; set; }
    public int LoginAttempts { get; set; }

    public bool IsBanned { get; set; }
    public string BannedAdminComments { get; set; }
}
