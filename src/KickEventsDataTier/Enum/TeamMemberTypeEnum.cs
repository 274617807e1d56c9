namespace KickEventsDataTier.Enum;

/// <summary>
/// The part a member plays in a team. Normal (a regular player) is the default (0), since new
/// members are posted without a type.
/// </summary>
public enum TeamMemberTypeEnum
{
    Normal = 0,
    Captain = 1,
    Substitute = 2
}
