using System.ComponentModel.DataAnnotations;
using KickEventsDataTier.Enum;

namespace KickEventsDataTier.Models;

/// <summary>
/// A reusable kind of event: game, style, team sizes and ranked scoring.
/// </summary>
public class EventType
{
    public Guid Id { get; set; }
    [Required]
    public string Name { get; set; }
    public string Description { get; set; }

    public Game Game { get; set; }
    public EventStyleEnum EventStyle { get; set; }

    public bool AllowTeams { get; set; }
    public int MinNumberOfPlayersPerTeam { get; set; }
    public int NumberOfTeams { get; set; }

    /// <summary>Number of ranked matches played in a Ranked event.</summary>
    public int RankedMatches { get; set; }

    /// <summary>Script the server runs to turn submitted ranked fields into a score.</summary>
    public string ScoringScript { get; set; }
}
