using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using KickEventsApi.Data;
using KickEventsDataTier.DTO;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Kick_Events.Tests.Support;

/// <summary>
/// The results pages also read events, registrations, teams and ranked fields, which other areas of
/// the stand-in serve. Until those endpoints are in this tree, this answers the few reads the
/// results tests need, from the same database; it runs only for requests no stand-in endpoint took,
/// so once the real endpoints exist they answer instead.
/// </summary>
public class OtherAreasFallback : IStartupFilter
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { ReferenceHandler = ReferenceHandler.IgnoreCycles };

    public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
    {
        next(app);
        app.Run(async context =>
        {
            var db = context.RequestServices.GetRequiredService<ApiDbContext>();
            var path = context.Request.Path.Value.Trim('/').ToLowerInvariant();
            var me = Guid.TryParse(context.User.FindFirst("jti")?.Value, out var id) ? id : Guid.Empty;
            object reply = context.Request.Method != "GET" ? NotFound : await ReadAsync(db, path, me);
            if (reply == NotFound)
            {
                context.Response.StatusCode = 404;
                return;
            }
            context.Response.ContentType = "application/json";
            // "No registration" is an empty body; any other missing record is a JSON null.
            await context.Response.WriteAsync(reply == null && path.StartsWith("eventregistration/account/") ? "" : JsonSerializer.Serialize(reply, Json));
        });
    };

    private static readonly object NotFound = new();

    private static IQueryable<Team> Teams(ApiDbContext db) =>
        db.Teams.Include(t => t.TeamOwner).Include(t => t.Event).Include(t => t.Members).ThenInclude(m => m.Account);

    private static async Task<object> ReadAsync(ApiDbContext db, string path, Guid me)
    {
        Match m;
        if (path == "event/upcoming")
            return await db.Events.Include(e => e.EventType).ThenInclude(t => t.Game).Where(e => !e.EventCompleted).ToListAsync();
        if ((m = Regex.Match(path, @"^event/([0-9a-f-]{36})$")).Success)
            return await db.Events.Include(e => e.EventType).ThenInclude(t => t.Game).Include(e => e.GameAccountType)
                .FirstOrDefaultAsync(e => e.Id == Guid.Parse(m.Groups[1].Value)) ?? NotFound;
        if ((m = Regex.Match(path, @"^event/([0-9a-f-]{36})/staff$")).Success)
            return (await db.EventStaff.Where(s => s.EventId == Guid.Parse(m.Groups[1].Value)).ToListAsync())
                .Select(s => new EventStaffDTO { EventId = s.EventId, AccountId = s.AccountId, StaffType = (KickEventsDataTier.Enum.StaffTypeEnum)s.StaffType }).ToList();
        if ((m = Regex.Match(path, @"^eventtype/([0-9a-f-]{36})/rankedfields$")).Success)
            return await db.RankedFields.Where(f => f.EventType.Id == Guid.Parse(m.Groups[1].Value)).OrderBy(f => f.DisplayOrder).ToListAsync();
        if ((m = Regex.Match(path, @"^team/event/([0-9a-f-]{36})(/qualified)?$")).Success)
            return await Teams(db).Where(t => t.Event.Id == Guid.Parse(m.Groups[1].Value)).ToListAsync();
        if (path == "team/owned")
            return await Teams(db).Where(t => t.TeamOwner.Id == me).ToListAsync();
        if (path == "team/joined")
            return await Teams(db).Where(t => t.Members.Any(x => x.AccountId == me)).ToListAsync();
        if ((m = Regex.Match(path, @"^team/joined/([0-9a-f-]{36})/event/([0-9a-f-]{36})$")).Success)
            return await Teams(db).FirstOrDefaultAsync(t => t.Event.Id == Guid.Parse(m.Groups[2].Value)
                && (t.TeamOwner.Id == Guid.Parse(m.Groups[1].Value) || t.Members.Any(x => x.AccountId == Guid.Parse(m.Groups[1].Value))));
        if ((m = Regex.Match(path, @"^team/teamfilter/(.+)$")).Success)
            return await db.Teams.Where(t => t.Name.ToLower().Contains(m.Groups[1].Value)).ToListAsync();
        if ((m = Regex.Match(path, @"^account/accountfilter/(.+)$")).Success)
            return await db.Accounts.Where(a => a.PlatformUsername.ToLower().Contains(m.Groups[1].Value)).ToListAsync();
        if ((m = Regex.Match(path, @"^eventregistration/eventwithaccount/([0-9a-f-]{36})$")).Success)
            return await db.EventRegistrations.Include(r => r.Account).Where(r => r.Event.Id == Guid.Parse(m.Groups[1].Value)).ToListAsync();
        if ((m = Regex.Match(path, @"^eventregistration/account/([0-9a-f-]{36})/event/([0-9a-f-]{36})$")).Success)
        {
            var registration = await db.EventRegistrations.FirstOrDefaultAsync(r => r.Account.Id == Guid.Parse(m.Groups[1].Value) && r.Event.Id == Guid.Parse(m.Groups[2].Value));
            return registration == null ? null : new EventRegistrationDTO
            {
                Id = registration.Id, AccountId = Guid.Parse(m.Groups[1].Value), EventId = Guid.Parse(m.Groups[2].Value),
                IsConfirmed = db.Entry(registration).Property<bool>(Shadow.IsConfirmed).CurrentValue
            };
        }
        return NotFound;
    }
}

/// <summary>The stand-in with <see cref="OtherAreasFallback"/> behind its own endpoints.</summary>
public class ResultsApiFactory : ApiFactory
{
    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        base.ConfigureWebHost(builder);
        builder.ConfigureServices(services => services.AddTransient<IStartupFilter, OtherAreasFallback>());
    }
}
