using System.ComponentModel;

namespace KickEventsDataTier.Enum;

/// <summary>
/// The broadcast role a staff member takes for one event.
/// </summary>
public enum StaffTypeEnum
{
    [Description("Play-by-Play")]
    PlayByPlay = 0,

    [Description("Game Analyst")]
    GameAnalyst = 1
}
