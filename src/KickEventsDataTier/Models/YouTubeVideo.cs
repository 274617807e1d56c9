namespace KickEventsDataTier.Models;

/// <summary>
/// A YouTube video in the site's video list. <see cref="Id"/> is the YouTube video id.
/// </summary>
public class YouTubeVideo
{
    public string Id { get; set; }
    public string Title { get; set; }
}
