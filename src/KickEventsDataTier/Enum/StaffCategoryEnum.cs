using System.ComponentModel;

namespace KickEventsDataTier.Enum;

/// <summary>
/// The group a staff member is listed under on the staff page. The descriptions are the
/// headings the page groups by, so they must stay exactly as written.
/// </summary>
public enum StaffCategoryEnum
{
    [Description("Internal Operations")]
    InternalOperations = 0,

    [Description("Forward Operations")]
    ForwardOperations = 1,

    [Description("Staff")]
    Staff = 2,

    [Description("Casters")]
    Casters = 3,

    [Description("Gamemasters")]
    Gamemasters = 4,

    [Description("Ambassadors")]
    Ambassadors = 5
}
