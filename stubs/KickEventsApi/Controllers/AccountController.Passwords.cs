// Stand-in for the missing Kick_Events backend API: password change and the one-time reset link.
using System.Security.Cryptography;
using KickEventsApi.Services;
using KickEventsDataTier.Auth;
using KickEventsDataTier.Enum;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

public partial class AccountController
{
    private static readonly TimeSpan ResetLinkLifetime = TimeSpan.FromHours(24);

    /// <summary>
    /// Sets a new password for the account with the given e-mail: the caller's own, or any for an Admin.
    /// </summary>
    [Authorize]
    [HttpPost("changepassword")]
    public async Task<IActionResult> ChangePassword([FromBody] PasswordChangeModel model)
    {
        if (model == null || string.IsNullOrEmpty(model.newpwd))
            return BadRequest("A new password is required.");
        if (model.newpwd != model.confirmpwd)
            return BadRequest("The passwords do not match.");
        var account = await Db.Accounts.FirstOrDefaultAsync(a => a.Email.ToLower() == (model.email ?? string.Empty).ToLower());
        if (account == null)
            return NotFound("Account not found.");
        if (account.Id != CurrentAccountId && !User.IsInRole(nameof(AccountPermissionRolesEnum.Admin)))
            return Forbid();
        var credential = await Db.Credentials.FirstAsync(c => c.AccountId == account.Id);
        credential.PasswordHash = AuthController.Hasher.HashPassword(credential, model.newpwd);
        await Db.SaveChangesAsync();
        return Ok();
    }

    /// <summary>
    /// Mails the reset link (written to the log by the e-mail stand-in).
    /// </summary>
    [HttpPost("forgotpassword")]
    public async Task<IActionResult> ForgotPassword([FromBody] string email, [FromServices] StandInMail mail, [FromServices] IConfiguration config)
    {
        var account = await Db.Accounts.FirstOrDefaultAsync(a => a.Email.ToLower() == (email ?? string.Empty).Trim().ToLower());
        if (account == null)
            return NotFound("No account uses this e-mail address.");
        var link = await NewResetLink(account.Id, config);
        mail.SendEmail(account.Email, "Reset your password",
            $"A password reset was asked for your account. Open this link to set a new password (it works once, for {ResetLinkLifetime.TotalHours} hours):\n{link}");
        return Ok();
    }

    /// <summary>
    /// An Admin gets the reset link of an account as plain text, to pass it on.
    /// </summary>
    [Authorize(Roles = "Admin")]
    [HttpPost("forgotpasswordlink")]
    public async Task<IActionResult> ForgotPasswordLink([FromBody] string accountId, [FromServices] IConfiguration config)
    {
        if (!Guid.TryParse(accountId, out var id) || !await Db.Accounts.AnyAsync(a => a.Id == id))
            return NotFound("Account not found.");
        return Content(await NewResetLink(id, config), "text/plain");
    }

    /// <summary>
    /// Sets the new password when the link's security id matches and has not expired; the id then
    /// stops working.
    /// </summary>
    [HttpPost("resetpassword")]
    public async Task<IActionResult> ResetPassword([FromBody] PasswordResetModel model)
    {
        var credential = model == null ? null : await Db.Credentials.FirstOrDefaultAsync(c => c.AccountId == model.accountId);
        if (credential == null || string.IsNullOrEmpty(model.securityId) || credential.ResetSecurityId != model.securityId
            || credential.ResetExpiresUtc < DateTime.UtcNow)
            return BadRequest("This reset link is not valid or has already been used.");
        if (string.IsNullOrEmpty(model.newpwd) || model.newpwd != model.confirmpwd)
            return BadRequest("The passwords do not match.");
        credential.PasswordHash = AuthController.Hasher.HashPassword(credential, model.newpwd);
        credential.ResetSecurityId = null;
        credential.ResetExpiresUtc = null;
        await Db.SaveChangesAsync();
        return Ok();
    }

    /// <summary>
    /// A new one-time security id replaces any earlier one; the link opens the client's /Reset page
    /// (the first of the ClientOrigins setting).
    /// </summary>
    private async Task<string> NewResetLink(Guid accountId, IConfiguration config)
    {
        var credential = await Db.Credentials.FirstAsync(c => c.AccountId == accountId);
        credential.ResetSecurityId = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLower();
        credential.ResetExpiresUtc = DateTime.UtcNow.Add(ResetLinkLifetime);
        await Db.SaveChangesAsync();
        var origin = (config.GetSection("ClientOrigins").Get<string[]>()?.FirstOrDefault() ?? string.Empty).TrimEnd('/');
        return $"{origin}/Reset?u={accountId}&s={credential.ResetSecurityId}";
    }
}
