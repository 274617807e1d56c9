namespace KickEventsDataTier.Enum;

/// <summary>
/// The streaming platform an account streams on. Kick is the default (0).
/// </summary>
public enum StreamingPlatformEnum
{
    Kick = 0,
    Twitch = 1,
    YouTube = 2,
    Facebook = 3
}
