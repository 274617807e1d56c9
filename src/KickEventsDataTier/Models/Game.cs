namespace KickEventsDataTier.Models;

/// <summary>
/// A game events are played in.
/// </summary>
public class Game
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string GameLogoURL { get; set; }
    public List<GameTag> Tags { get; set; } = new();
}
