namespace KickEventsDataTier.Enum;

/// <summary>
/// Permission role of an account. The member names are the role names issued in the JWT
/// ("Admin", "Caster", "Gamemaster", ...). User (0) is an ordinary account with no extra role.
/// </summary>
public enum AccountPermissionRolesEnum
{
    User = 0,
    Admin = 1,
    Gamemaster = 2,
    Caster = 3,
    Scorekeeper = 4
}
