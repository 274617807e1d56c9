// Stand-in for the missing Kick_Events backend API: what every controller shares.
using KickEventsApi.Data;
using KickEventsApi.Services;
using Microsoft.AspNetCore.Mvc;

namespace KickEventsApi.Controllers;

[ApiController]
public abstract class ApiControllerBase : ControllerBase
{
    protected ApiDbContext Db => HttpContext.RequestServices.GetRequiredService<ApiDbContext>();
    protected HubMessenger Hub => HttpContext.RequestServices.GetRequiredService<HubMessenger>();

    /// <summary>The roles that run events and teams: approve scores, assign and manage teams.</summary>
    public const string StaffRoles = "Admin,Caster,Gamemaster,Scorekeeper";

    protected bool IsStaff => StaffRoles.Split(',').Any(User.IsInRole);

    /// <summary>
    /// The caller's account id from the token's "jti" claim; empty when not signed in.
    /// </summary>
    protected Guid CurrentAccountId =>
        Guid.TryParse(User.FindFirst("jti")?.Value, out var id) ? id : Guid.Empty;
}
