namespace Kick_Events.Models;

/// <summary>
/// One player's row of the scoreboard sheet; the sheet sends every value as text.
/// </summary>
public class ScoreBoardItem
{
	public string PlayerName { get; set; }
	public string Score { get; set; }
	public string Kills { get; set; }
	public string Exfils { get; set; }
}
