// Stand-in for the missing Kick_Events backend API: the in-game account names (gamer tags) of accounts.
using KickEventsDataTier.Enum;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

public class UserGameAccountController : ApiControllerBase
{
    private IQueryable<UserGameAccount> WithParts => Db.UserGameAccounts.Include(g => g.Account).Include(g => g.GameAccountType);

    [HttpGet("UserGameAccounts/user/{accountId:guid}")]
    public async Task<List<UserGameAccount>> ForAccount(Guid accountId) =>
        await WithParts.Where(g => g.Account.Id == accountId).OrderBy(g => g.GameAccountType.Name).ToListAsync();

    /// <summary>
    /// The account's name for one game account type. When it has none, a blank one (no Id, empty
    /// name) for that account and type: the event registration and score pages each start from such
    /// a blank one.
    /// </summary>
    [HttpGet("UserGameAccounts/user/{accountId:guid}/gameaccounttype/{gameAccountTypeId:guid}")]
    [HttpGet("UserGameAccount/user/{accountId:guid}/gameaccounttype/{gameAccountTypeId:guid}")]
    public async Task<ActionResult<UserGameAccount>> ForAccountAndType(Guid accountId, Guid gameAccountTypeId)
    {
        var found = await WithParts.FirstOrDefaultAsync(g => g.Account.Id == accountId && g.GameAccountType.Id == gameAccountTypeId);
        if (found != null)
            return found;
        var account = await Db.Accounts.FindAsync(accountId);
        var type = await Db.GameAccountTypes.FindAsync(gameAccountTypeId);
        if (account == null || type == null)
            return NotFound();
        return new UserGameAccount { Account = account, GameAccountType = type, GameAccountName = string.Empty, ShowOnProfile = true };
    }

    /// <summary>
    /// The names of one game account type for the listed accounts (?accountids=guid,guid).
    /// </summary>
    [HttpGet("UserGameAccounts/gameaccounttype/{gameAccountTypeId:guid}")]
    public async Task<List<UserGameAccount>> ForTypeAndAccounts(Guid gameAccountTypeId, [FromQuery] string accountids)
    {
        var ids = (accountids ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(s => Guid.TryParse(s, out var id) ? id : Guid.Empty).ToList();
        return await WithParts.Where(g => g.GameAccountType.Id == gameAccountTypeId && ids.Contains(g.Account.Id)).ToListAsync();
    }

    /// <summary>
    /// Saves the sent names: an account saves its own, an Admin anyone's. An account has one name
    /// per type; a new blank name is not stored.
    /// </summary>
    [Authorize]
    [HttpPatch("UserGameAccounts")]
    public async Task<IActionResult> Save([FromBody] List<UserGameAccount> sent)
    {
        var isAdmin = User.IsInRole(nameof(AccountPermissionRolesEnum.Admin));
        foreach (var item in sent ?? new List<UserGameAccount>())
        {
            var accountId = item.Account?.Id ?? CurrentAccountId;
            if (accountId != CurrentAccountId && !isAdmin)
                return Forbid();
            if (item.GameAccountType == null || !await Db.GameAccountTypes.AnyAsync(t => t.Id == item.GameAccountType.Id))
                return BadRequest("Unknown game account type.");
            var stored = await Db.UserGameAccounts.FirstOrDefaultAsync(g => g.Account.Id == accountId && g.GameAccountType.Id == item.GameAccountType.Id);
            if (stored == null)
            {
                if (string.IsNullOrWhiteSpace(item.GameAccountName))
                    continue;
                stored = new UserGameAccount
                {
                    Id = Guid.NewGuid(),
                    Account = await Db.Accounts.FindAsync(accountId),
                    GameAccountType = await Db.GameAccountTypes.FindAsync(item.GameAccountType.Id)
                };
                if (stored.Account == null)
                    return NotFound("Account not found.");
                Db.UserGameAccounts.Add(stored);
            }
            stored.GameAccountName = item.GameAccountName?.Trim();
            stored.ShowOnProfile = item.ShowOnProfile;
        }
        await Db.SaveChangesAsync();
        return Ok();
    }
}
