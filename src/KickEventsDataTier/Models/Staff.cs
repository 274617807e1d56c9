using KickEventsDataTier.Enum;

namespace KickEventsDataTier.Models;

/// <summary>
/// An account listed on the staff page.
/// </summary>
public class Staff
{
    public Guid Id { get; set; }
    public Account Account { get; set; }
    public StaffCategoryEnum Category { get; set; }
    public string Description { get; set; }
}
