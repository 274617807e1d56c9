// Stand-in for the missing Kick_Events backend API: sign-in and sign-up.
using KickEventsApi.Data;
using KickEventsApi.Services;
using KickEventsDataTier.Auth;
using KickEventsDataTier.Enum;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

[Route("api/auth")]
public class AuthController : ApiControllerBase
{
    internal static readonly PasswordHasher<Credential> Hasher = new();
    private readonly TokenService tokens;

    public AuthController(TokenService tokens)
    {
        this.tokens = tokens;
    }

    /// <summary>
    /// Always answers 200: the client shows the message of a refused sign-in.
    /// </summary>
    [HttpPost("login")]
    public async Task<LoginResult> Login([FromBody] LoginModel model)
    {
        var email = model?.email?.Trim().ToLower() ?? string.Empty;
        var account = await Db.Accounts.FirstOrDefaultAsync(a => a.Email.ToLower() == email);
        var credential = account == null ? null : await Db.Credentials.FirstOrDefaultAsync(c => c.AccountId == account.Id);
        if (credential == null || Hasher.VerifyHashedPassword(credential, credential.PasswordHash, model.password ?? string.Empty) == PasswordVerificationResult.Failed)
        {
            if (account != null)
            {
                account.LoginAttempts++;
                await Db.SaveChangesAsync();
            }
            return new LoginResult { success = false, message = "Incorrect e-mail or password." };
        }
        if (account.IsBanned)
            return new LoginResult { success = false, message = "This account is banned." };
        if (account.IsLocked)
            return new LoginResult { success = false, message = "This account is locked." };

        account.LoginAttempts = 0;
        await Db.SaveChangesAsync();
        return new LoginResult
        {
            success = true,
            message = "Signed in.",
            jwtBearer = tokens.Issue(account),
            StreamingPlatform = account.StreamingPlatform,
            PlatformUsername = account.PlatformUsername
        };
    }

    [HttpPost("register")]
    public async Task<LoginResult> Register([FromBody] RegModel model)
    {
        if (model == null || string.IsNullOrWhiteSpace(model.email) || string.IsNullOrEmpty(model.password))
            return new LoginResult { success = false, message = "E-mail and password are required." };
        if (model.password != model.confirmpwd)
            return new LoginResult { success = false, message = "The passwords do not match." };
        var email = model.email.Trim();
        if (await Db.Accounts.AnyAsync(a => a.Email.ToLower() == email.ToLower()))
            return new LoginResult { success = false, message = "An account with this e-mail already exists." };

        var account = new Account
        {
            Id = Guid.NewGuid(),
            Email = email,
            FirstName = model.FirstName,
            LastName = model.LastName,
            DiscordName = model.DiscordName,
            PlatformUsername = model.PlatformUsername,
            ProfilePicURL = model.ProfilePicURL,
            StreamingPlatform = model.StreamingPlatform,
            Role = default
        };
        AddAccount(Db, account, model.password);
        await Db.SaveChangesAsync();
        return new LoginResult { success = true, message = "Account created. You can now log in." };
    }

    internal static void AddAccount(ApiDbContext db, Account account, string password)
    {
        var credential = new Credential { Id = Guid.NewGuid(), AccountId = account.Id };
        credential.PasswordHash = Hasher.HashPassword(credential, password);
        db.Accounts.Add(account);
        db.Credentials.Add(credential);
    }
}
