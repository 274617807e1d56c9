/*
 * Describes one button by label, style, link and a disabled flag; its type is always 2.
 */
namespace Kick_Events.Models;

public class DiscordButton
{
    public string label { get; set; } = string.Empty;
    public int type { get; } = 2;
    public int style { get; set; }
    public string url { get; set; } = string.Empty;
    public bool disabled { get; set; } = false;
}
