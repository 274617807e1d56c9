namespace KickEventsDataTier.Models;

/// <summary>
/// What a tag applies to. The names are the option values of the tag editor.
/// </summary>
public enum TagType
{
    Game = 0,
    Event = 1
}
