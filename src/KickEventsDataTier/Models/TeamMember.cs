using KickEventsDataTier.Enum;

namespace KickEventsDataTier.Models;

/// <summary>
/// An account's membership of a team. AcceptedInvite stays false until the account accepts.
/// </summary>
public class TeamMember
{
    public Guid Id { get; set; }

    public Guid TeamId { get; set; }

    public Guid AccountId { get; set; }
    public Account Account { get; set; }

    public TeamMemberTypeEnum TeamMemberType { get; set; }
    public bool AcceptedInvite { get; set; }
}
