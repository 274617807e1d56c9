namespace KickEventsDataTier.Models.Kick;

/// <summary>
/// A channel as returned by the public Kick API (https://kick.com/api/v1/channels/{name}).
/// Only the parts the site reads are mapped.
/// </summary>
public class Channel
{
    public ChannelUser user { get; set; }

    /// <summary>Verification details; null when the channel is not a verified partner.</summary>
    public object verified { get; set; }
}

/// <summary>
/// The user object of a Kick <see cref="Channel"/>.
/// </summary>
public class ChannelUser
{
    public string profile_pic { get; set; }
}
