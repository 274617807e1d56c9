using KickEventsDataTier.Enum;

namespace KickEventsDataTier.DTO;

/// <summary>
/// A staff member (caster, analyst) assigned to an event.
/// </summary>
public class EventStaffDTO
{
    public Guid EventId { get; set; }
    public Guid AccountId { get; set; }
    public string KickName { get; set; }
    public StaffTypeEnum StaffType { get; set; }
}
