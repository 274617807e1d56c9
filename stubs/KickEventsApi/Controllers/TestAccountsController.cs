// Stand-in for the missing Kick_Events backend API: the Admin page's test accounts.
using KickEventsApi.Data;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

[Route("api/auth")]
public class TestAccountsController : ApiControllerBase
{
    /// <summary>
    /// Makes the accounts testuser0..testuser49@tournaments.example that do not exist yet, with the
    /// password of the TestAccounts:Password setting (TEST_ACCOUNT_PASSWORD when unset).
    /// </summary>
    [Authorize(Roles = "Admin")]
    [HttpGet("generatetestusers")]
    public async Task<IActionResult> Generate([FromServices] IConfiguration config)
    {
        var password = config["TestAccounts:Password"] ?? "TEST_ACCOUNT_PASSWORD";
        // One salted hash serves all fifty: hashing is slow on purpose.
        var hash = AuthController.Hasher.HashPassword(null, password);
        for (var i = 0; i < 50; i++)
        {
            var email = $"testuser{i}@tournaments.example";
            if (await Db.Accounts.AnyAsync(a => a.Email == email))
                continue;
            var account = new Account
            {
                Id = Guid.NewGuid(),
                Email = email,
                FirstName = "Test",
                LastName = $"User {i}",
                PlatformUsername = $"TestUser{i}",
                DiscordName = $"testuser{i}"
            };
            Db.Accounts.Add(account);
            Db.Credentials.Add(new Credential { Id = Guid.NewGuid(), AccountId = account.Id, PasswordHash = hash });
        }
        await Db.SaveChangesAsync();
        return Ok();
    }
}
