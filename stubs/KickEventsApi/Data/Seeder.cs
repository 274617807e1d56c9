// Stand-in for the missing Kick_Events backend API: first-start data (one Admin, the site's Kick channel).
using System.Text.Json;
using KickEventsApi.Controllers;
using KickEventsDataTier.Enum;
using KickEventsDataTier.Models;

namespace KickEventsApi.Data;

public static class Seeder
{
    public static void Seed(ApiDbContext db, IConfiguration config, string contentRoot)
    {
        var admin = config.GetSection("SeedAdmin");
        var email = admin["Email"];
        if (!string.IsNullOrEmpty(email) && !db.Accounts.Any(a => a.Email == email))
        {
            AuthController.AddAccount(db, new Account
            {
                Id = Guid.NewGuid(),
                Email = email,
                FirstName = "Site",
                LastName = "Admin",
                PlatformUsername = admin["PlatformUsername"],
                DiscordName = admin["DiscordName"],
                StreamingPlatform = StreamingPlatformEnum.Kick,
                Role = AccountPermissionRolesEnum.Admin
            }, admin["Password"]);
        }

        var seedFile = Path.Combine(contentRoot, config["KickChannelSeed"] ?? "Data/kick-channels.json");
        if (!db.KickChannels.Any() && File.Exists(seedFile))
        {
            var channels = JsonSerializer.Deserialize<List<KickChannelRecord>>(File.ReadAllText(seedFile), new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip });
            foreach (var channel in channels)
            {
                channel.Id = Guid.NewGuid();
                db.KickChannels.Add(channel);
            }
        }
        db.SaveChanges();
    }
}
