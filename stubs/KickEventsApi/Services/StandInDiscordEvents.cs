// Stand-in for the missing Kick_Events backend API: the Discord bot that sets up event channels and roles.
using KickEventsApi.Data;
using KickEventsDataTier.Models;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Services;

/// <summary>
/// Sends nothing to Discord: each call answers with a note of what the bot would do, from the
/// event's data, and keeps what it "set up" so that a reset or clear can say what it would remove.
/// </summary>
public class StandInDiscordEvents
{
    private static readonly object Gate = new();
    private static string setUpEventName;
    private static List<string> voiceChannels = new();
    private static List<string> competitors = new();

    /// <summary>True while a set-up is running.</summary>
    public static bool IsDoingSetup { get; private set; }

    private readonly ApiDbContext db;
    private readonly HubMessenger hub;
    private readonly ILogger logger;

    public StandInDiscordEvents(ApiDbContext db, HubMessenger hub, ILogger logger)
    {
        this.db = db;
        this.hub = hub;
        this.logger = logger;
    }

    /// <summary>A bracket event: a voice channel per team and the competitor role for its members.</summary>
    public async Task<string> TournamentSetupAsync(Guid eventId)
    {
        var ev = await db.Events.FindAsync(eventId);
        if (ev == null)
            return await ReportAsync("Event not found: nothing would be set up.");
        var assignedTeamIds = await db.TeamAssignments.Where(a => a.Event.Id == eventId).Select(a => a.Team.Id).Distinct().ToListAsync();
        var teams = await db.Teams.Include(t => t.Members).ThenInclude(m => m.Account).Include(t => t.TeamOwner)
            .Where(t => assignedTeamIds.Contains(t.Id) || t.Event.Id == eventId).OrderBy(t => t.Name).ToListAsync();
        var lines = new List<string> { $"Would create the category \"{ev.Name}\" with a text channel \"{ev.Name} chat\"." };
        var channels = new List<string>();
        var names = new List<string>();
        foreach (var team in teams)
        {
            var members = team.Members.Where(m => m.Account != null).Select(m => m.Account.DiscordName)
                .Append(team.TeamOwner?.DiscordName).Where(n => !string.IsNullOrEmpty(n)).Distinct().ToList();
            channels.Add(team.Name);
            names.AddRange(members);
            lines.Add($"Would create the voice channel \"{team.Name}\" and give the \"{ev.Name} Competitor\" role to: {(members.Count == 0 ? "(no Discord names)" : string.Join(", ", members))}.");
        }
        if (teams.Count == 0)
            lines.Add("No teams are registered or assigned, so no team channels would be made.");
        return await SetUpAsync(ev.Name, channels, names, lines);
    }

    /// <summary>A ranked event: the competitor role for every registered account.</summary>
    public async Task<string> RankedSetupAsync(Guid eventId)
    {
        var ev = await db.Events.FindAsync(eventId);
        if (ev == null)
            return await ReportAsync("Event not found: nothing would be set up.");
        var names = await db.EventRegistrations.Where(r => r.Event.Id == eventId && r.Account != null)
            .Select(r => r.Account.DiscordName).ToListAsync();
        names = names.Where(n => !string.IsNullOrEmpty(n)).Distinct().OrderBy(n => n).ToList();
        var lines = new List<string>
        {
            $"Would create the category \"{ev.Name}\" with a text channel \"{ev.Name} scores\".",
            names.Count == 0
                ? "No one is registered, so no roles would be given."
                : $"Would give the \"{ev.Name} Competitor\" role to: {string.Join(", ", names)}."
        };
        return await SetUpAsync(ev.Name, new List<string>(), names, lines);
    }

    public Task<string> ResetAsync()
    {
        lock (Gate)
        {
            if (setUpEventName == null)
                return ReportAsync("Nothing to reset: no event has been set up on Discord.");
            var note = $"Would delete the category \"{setUpEventName}\", its channels{Listed(voiceChannels, " and the voice channels ")}, and remove the competitor role{Listed(competitors, " from ")}.";
            setUpEventName = null;
            voiceChannels = new();
            competitors = new();
            return ReportAsync(note);
        }
    }

    public Task<string> ClearCompetitorsAsync()
    {
        lock (Gate)
        {
            var note = competitors.Count == 0
                ? "No competitors hold the competitor role: nothing to clear."
                : $"Would remove the \"{setUpEventName} Competitor\" role from: {string.Join(", ", competitors)}.";
            competitors = new();
            return ReportAsync(note);
        }
    }

    public Task<string> ClearVoiceChatAsync()
    {
        lock (Gate)
        {
            var note = voiceChannels.Count == 0
                ? "No team voice channels are set up: nothing to delete."
                : $"Would delete the voice channels: {string.Join(", ", voiceChannels)}.";
            voiceChannels = new();
            return ReportAsync(note);
        }
    }

    private async Task<string> SetUpAsync(string eventName, List<string> channels, List<string> names, List<string> lines)
    {
        lock (Gate)
        {
            IsDoingSetup = true;
        }
        try
        {
            await hub.DiscordStatus($"<b>Discord set-up of {System.Net.WebUtility.HtmlEncode(eventName)}:</b> preparing the notes.");
            lock (Gate)
            {
                setUpEventName = eventName;
                voiceChannels = channels;
                competitors = names;
            }
            return await ReportAsync(string.Join("\n", lines));
        }
        finally
        {
            IsDoingSetup = false;
        }
    }

    /// <summary>
    /// Logs the note and sends it as DiscordStatus; returns it with the stand-in's heading, encoded,
    /// since the pages show the notes as HTML.
    /// </summary>
    private async Task<string> ReportAsync(string note)
    {
        var text = "Stand-in Discord bot (nothing was sent to Discord):\n" + note;
        logger.LogInformation("{Notes}", text);
        var encoded = System.Net.WebUtility.HtmlEncode(text);
        await hub.DiscordStatus(encoded.Replace("\n", "<br/>"));
        return encoded;
    }

    private static string Listed(List<string> items, string prefix) => items.Count == 0 ? string.Empty : prefix + string.Join(", ", items);
}
