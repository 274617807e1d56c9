namespace KickEventsDataTier.Models;

/// <summary>
/// A kind of in-game account (e.g. Battle.net) a user can link to their profile.
/// </summary>
public class GameAccountType
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string IconURL { get; set; }
}
