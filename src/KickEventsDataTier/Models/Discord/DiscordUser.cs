namespace KickEventsDataTier.Models.Discord;

/// <summary>
/// A Discord user found by name. The client only checks that one is returned.
/// </summary>
public class DiscordUser
{
}
