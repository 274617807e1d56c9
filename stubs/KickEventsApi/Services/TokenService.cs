// Stand-in for the missing Kick_Events backend API: issues the JWT the client stores.
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using KickEventsDataTier.Models;
using Microsoft.IdentityModel.Tokens;

namespace KickEventsApi.Services;

public class TokenService
{
    private readonly IConfiguration config;

    public TokenService(IConfiguration config)
    {
        this.config = config;
    }

    /// <summary>
    /// Claims: "jti" is the account id, "exp" the expiry, one "role" claim for the account's role.
    /// </summary>
    public string Issue(Account account)
    {
        var claims = new List<Claim>
        {
            new(JwtRegisteredClaimNames.Jti, account.Id.ToString()),
            new(JwtRegisteredClaimNames.UniqueName, account.PlatformUsername ?? account.Email ?? string.Empty),
            new("role", account.Role.ToString())
        };
        var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(config["Jwt:Key"]));
        var token = new JwtSecurityToken(
            issuer: config["Jwt:Issuer"],
            claims: claims,
            expires: DateTime.UtcNow.AddHours(config.GetValue("Jwt:HoursValid", 12)),
            signingCredentials: new SigningCredentials(key, SecurityAlgorithms.HmacSha256));
        return new JwtSecurityTokenHandler().WriteToken(token);
    }
}
