namespace KickEventsDataTier.Models;

/// <summary>
/// An in-game account name an account has linked to its profile.
/// </summary>
public class UserGameAccount
{
    public Guid Id { get; set; }
    public Account Account { get; set; }
    public GameAccountType GameAccountType { get; set; }
    public string GameAccountName { get; set; }
    public bool ShowOnProfile { get; set; }
}
