/*
 * Renders a fixed social-media section as one block of raw HTML, so the component has no
 * parameters, state or C# event handlers. A heading and a paragraph sit on the left, with a row of
 * buttons that open external profiles, and an image fills the right column.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Kick_Events.Shared
{
	public class SocialMedia : ComponentBase
	{
		/// <summary>
		/// Runs on each render and emits the same single frame every time, so Blazor's diff finds
		/// nothing to change after the first render.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			// The string is added as raw markup, not encoded text. The buttons' onclick attributes
			// are plain browser JavaScript, so a click never reaches Blazor.
			__builder.AddMarkupContent(0, "<div class=\"container\"><div id=\"about\" class=\"larvge-margin\"><a href=\"about\"></a>\r\n\t\t<div class=\"col-lg-4 offset-lg-4 mb-4 text-center\"><h1 class=\"slide-down\">Social Media</h1></div>\r\n\t\t\r\n\t\t<div class=\"row\"><div class=\"col-md-6\"><p class=\"small-margin\">\r\n\t\t\t\t\tFollow Example Gaming League on <i class=\"bi bi-twitter-x\"></i> to stay up to date with the latest news and\r\n\t\t\t\t\tannouncements, TikTok for clips and post-tournament analysis videos, and Youtube for full\r\n\t\t\t\t\ttournament VODs and highlights!\r\n\t\t\t\t</p>\r\n\r\n\t\t\t\t<div class=\"row mt-5 justify-content-center\"><button class=\"btn btn-primary px-5 rounded mx-3 my-1 mb-2 col-auto\" onclick=\"window.open('https://twitter.com/ExampleGamingLeague', '_blank');\"><i class=\"bi bi-twitter-x\"></i></button>\r\n\t\t\t\t\t<button class=\"btn btn-primary px-5 rounded mx-3 my-1 mb-2 col-auto\" onclick=\"window.open('https://www.tiktok.com/@examplegamingleague', '_blank');\"><i class=\"bi bi-tiktok\"></i></button>\r\n\t\t\t\t\t<button class=\"btn btn-primary px-5 rounded mx-3 my-1 mb-2 col-auto\" onclick=\"window.open('https://youtube.com/@ExampleGamingLeague', '_blank');\"><i class=\"bi bi-youtube\"></i></button>\r\n\t\t\t\t\t<button class=\"btn btn-primary px-5 rounded mx-3 my-1 mb-2 col-auto\" onclick=\"window.open('https://discord.com/invite/DISCORD_INVITE_CODE', '_blank');\"><i class=\"bi bi-discord\"></i></button></div></div>\r\n\t\t\t\r\n\t\t\t<div class=\"col-md-6\"><img class=\"rounded\" src=\"/images/League-Logos/League.png\" data-src width=\"100%\" alt></div></div></div></div>");
		}
	}
}
