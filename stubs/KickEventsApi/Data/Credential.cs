// Stand-in for the missing Kick_Events backend API: sign-in data kept beside each account.
namespace KickEventsApi.Data;

/// <summary>
/// The hashed password and the one-time password-reset id of an account. Kept apart from
/// Account so no reply ever carries them.
/// </summary>
public class Credential
{
    public Guid Id { get; set; }
    public Guid AccountId { get; set; }
    public string PasswordHash { get; set; }
    public string ResetSecurityId { get; set; }
    public DateTime? ResetExpiresUtc { get; set; }
}

/// <summary>
/// A Kick channel the stand-in answers for at api/v1/channels/{name}.
/// </summary>
public class KickChannelRecord
{
    public Guid Id { get; set; }
    public string Slug { get; set; }
    public string ProfilePic { get; set; }
    public bool Verified { get; set; }
    public bool IsLive { get; set; }
    public string SessionTitle { get; set; }
    public string Category { get; set; }
}
