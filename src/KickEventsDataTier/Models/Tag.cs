using System.ComponentModel.DataAnnotations;

namespace KickEventsDataTier.Models;

/// <summary>
/// A tag that can be put on games or events, per <see cref="TagType"/>.
/// </summary>
public class Tag
{
    public Guid Id { get; set; }
    [Required]
    public string Name { get; set; }
    public TagType TagType { get; set; }
}
