// Stand-in for the missing Kick_Events backend API: accounts and profiles.
using KickEventsDataTier.Enum;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

[Route("Account")]
public partial class AccountController : ApiControllerBase
{
    [Authorize]
    [HttpGet("me")]
    public async Task<ActionResult<Account>> Me()
    {
        var account = await Db.Accounts.FindAsync(CurrentAccountId);
        return account == null ? NotFound() : account;
    }

    [Authorize(Roles = "Admin")]
    [HttpGet]
    public async Task<List<Account>> List() => await Db.Accounts.OrderBy(a => a.Email).ToListAsync();

    /// <summary>
    /// Accounts whose platform name starts with the text, ignoring case (the nav bar's search).
    /// </summary>
    [HttpGet("AccountFilter/{filter}")]
    public async Task<List<Account>> Filter(string filter) =>
        await Db.Accounts.Where(a => a.PlatformUsername.ToLower().StartsWith(filter.ToLower()))
            .OrderBy(a => a.PlatformUsername).ToListAsync();

    /// <summary>
    /// An Admin deletes an account with its sign-in data and game accounts; records that name it
    /// lose the reference or go with it (see ApiDbContext).
    /// </summary>
    [Authorize(Roles = "Admin")]
    [HttpDelete("{accountId:guid}")]
    public async Task<IActionResult> Delete(Guid accountId)
    {
        var account = await Db.Accounts.FindAsync(accountId);
        if (account == null)
            return NotFound("Account not found.");
        Db.Credentials.RemoveRange(Db.Credentials.Where(c => c.AccountId == accountId));
        Db.UserGameAccounts.RemoveRange(Db.UserGameAccounts.Where(g => g.Account.Id == accountId));
        Db.Accounts.Remove(account);
        await Db.SaveChangesAsync();
        return Ok();
    }

    [HttpGet("{accountId:guid}")]
    public async Task<ActionResult<Account>> Get(Guid accountId)
    {
        var account = await Db.Accounts.FindAsync(accountId);
        return account == null ? NotFound() : account;
    }

    /// <summary>
    /// An account saves its own profile; an Admin saves any, and only an Admin changes the role,
    /// the lock and the ban.
    /// </summary>
    [Authorize]
    [HttpPatch]
    public async Task<IActionResult> Patch([FromBody] Account changed)
    {
        var isAdmin = User.IsInRole(nameof(AccountPermissionRolesEnum.Admin));
        if (changed == null)
            return BadRequest("No account was sent.");
        if (changed.Id != CurrentAccountId && !isAdmin)
            return Forbid();
        var account = await Db.Accounts.FindAsync(changed.Id);
        if (account == null)
            return NotFound("Account not found.");
        if (!string.IsNullOrWhiteSpace(changed.Email) && !string.Equals(changed.Email, account.Email, StringComparison.OrdinalIgnoreCase)
            && await Db.Accounts.AnyAsync(a => a.Id != account.Id && a.Email.ToLower() == changed.Email.ToLower()))
            return BadRequest("Another account already uses this e-mail.");

        var role = account.Role;
        var locked = account.IsLocked;
        var banned = account.IsBanned;
        var attempts = account.LoginAttempts;
        Db.Entry(account).CurrentValues.SetValues(changed);
        if (string.IsNullOrWhiteSpace(changed.Email))
            account.Email = Db.Entry(account).OriginalValues.GetValue<string>(nameof(Account.Email));
        if (!isAdmin)
        {
            account.Role = role;
            account.IsLocked = locked;
            account.IsBanned = banned;
            account.LoginAttempts = attempts;
        }
        await Db.SaveChangesAsync();
        await Hub.ClearCachePath("/account/me", account.Id);
        return Ok();
    }
}
