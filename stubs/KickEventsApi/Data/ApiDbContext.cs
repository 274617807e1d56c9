// Stand-in for the missing Kick_Events backend API: EF Core storage on SQLite.
using KickEventsDataTier.Models;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Data;

/// <summary>
/// The shared models are stored as they are. What the stand-in keeps beyond them lives in
/// shadow properties (named in <see cref="Shadow"/>) or in its own record types.
/// </summary>
public partial class ApiDbContext : DbContext
{
    public ApiDbContext(DbContextOptions<ApiDbContext> options) : base(options) { }

    public DbSet<Account> Accounts => Set<Account>();
    public DbSet<Credential> Credentials => Set<Credential>();
    public DbSet<KickChannelRecord> KickChannels => Set<KickChannelRecord>();
    public DbSet<Team> Teams => Set<Team>();
    public DbSet<TeamMember> TeamMembers => Set<TeamMember>();
    public DbSet<Event> Events => Set<Event>();
    public DbSet<EventTag> EventTags => Set<EventTag>();
    public DbSet<EventType> EventTypes => Set<EventType>();
    public DbSet<EventRegistration> EventRegistrations => Set<EventRegistration>();
    public DbSet<EventStaffRecord> EventStaff => Set<EventStaffRecord>();
    public DbSet<Game> Games => Set<Game>();
    public DbSet<GameTag> GameTags => Set<GameTag>();
    public DbSet<GameAccountType> GameAccountTypes => Set<GameAccountType>();
    public DbSet<UserGameAccount> UserGameAccounts => Set<UserGameAccount>();
    public DbSet<Tag> Tags => Set<Tag>();
    public DbSet<Widget> Widgets => Set<Widget>();
    public DbSet<Staff> Staff => Set<Staff>();
    public DbSet<YouTubeVideo> YouTubeVideos => Set<YouTubeVideo>();
    public DbSet<LFGFreeAgent> FreeAgents => Set<LFGFreeAgent>();
    public DbSet<LFGOpenTeam> OpenTeams => Set<LFGOpenTeam>();
    public DbSet<Notification> Notifications => Set<Notification>();
    public DbSet<NotificationSubscription> NotificationSubscriptions => Set<NotificationSubscription>();
    public DbSet<RankedEventResult> RankedEventResults => Set<RankedEventResult>();
    public DbSet<RankedEventTypeResultFields> RankedFields => Set<RankedEventTypeResultFields>();
    public DbSet<LeaderboardResultsSubmission> LeaderboardSubmissions => Set<LeaderboardResultsSubmission>();
    public DbSet<LeaderboardResult> LeaderboardResults => Set<LeaderboardResult>();
    public DbSet<TeamAssignment> TeamAssignments => Set<TeamAssignment>();
    public DbSet<LiveEventConfig> LiveEventConfigs => Set<LiveEventConfig>();
    public DbSet<GuardianValidation> GuardianValidations => Set<GuardianValidation>();
    public DbSet<OverlayMessage> OverlayMessages => Set<OverlayMessage>();
    public DbSet<WebhookMessage> WebhookMessages => Set<WebhookMessage>();
    public DbSet<OverwatchRecord> OverwatchRecords => Set<OverwatchRecord>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Notification>().Property<Guid>(Shadow.AccountId);
        modelBuilder.Entity<EventRegistration>().Property<bool>(Shadow.IsConfirmed);
        modelBuilder.Entity<EventRegistration>().Property<DateTime?>(Shadow.UserConfirmationDateTime);
        modelBuilder.Entity<GuardianValidation>().Property<bool>(Shadow.IsValidated);
        modelBuilder.Entity<TeamMember>().HasOne(m => m.Account).WithMany().HasForeignKey(m => m.AccountId);

        // A deleted record takes its owned children with it; other references to it are cleared.
        foreach (var foreignKey in modelBuilder.Model.GetEntityTypes().SelectMany(e => e.GetForeignKeys()))
            foreignKey.DeleteBehavior = foreignKey.IsRequired ? DeleteBehavior.Cascade : DeleteBehavior.SetNull;
    }
}

/// <summary>
/// Names of the values the stand-in keeps beside the shared models.
/// </summary>
public static class Shadow
{
    /// <summary>The account a notification is for.</summary>
    public const string AccountId = "AccountId";
    public const string IsConfirmed = "IsConfirmed";
    public const string UserConfirmationDateTime = "UserConfirmationDateTime";
    public const string IsValidated = "IsValidated";
}

/// <summary>A staff member of one event (EventStaffDTO on the wire).</summary>
public class EventStaffRecord
{
    public Guid Id { get; set; }
    public Guid EventId { get; set; }
    public Guid AccountId { get; set; }
    public int StaffType { get; set; }
}

/// <summary>The latest overlay message sent to an account.</summary>
public class OverlayMessage
{
    public Guid Id { get; set; }
    public Guid AccountId { get; set; }
    public string Html { get; set; }
    public DateTime SentUtc { get; set; }
}

/// <summary>A message received by the Discord webhook stand-in.</summary>
public class WebhookMessage
{
    public Guid Id { get; set; }
    public string Channel { get; set; }
    public string Body { get; set; }
    public DateTime ReceivedUtc { get; set; }
}

/// <summary>Overwatch ranks the stats stand-in answers with, by battletag ("Name-1234").</summary>
public class OverwatchRecord
{
    public Guid Id { get; set; }
    public string BattleTag { get; set; }
    public string ResultJson { get; set; }
}
