namespace KickEventsDataTier.Models;

/// <summary>
/// Links a tag to a game (an element of <see cref="Game.Tags"/>).
/// </summary>
public class GameTag
{
    public Guid Id { get; set; }
    public Tag Tag { get; set; }
}
