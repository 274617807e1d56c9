/*
 * Renders a static row of sponsor logos, each an image link that opens in a new tab, as raw HTML
 * with no parameters or state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Kick_Events.Shared
{
	public class Sponsors : ComponentBase
	{
		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			// Each block gets its own sequence number (0, 1, 2) in source order. Blazor uses these
			// numbers to match frames between renders.
			__builder.AddMarkupContent(0, "<a href=\"https://kick.com/samplestreamer\" target=\"_blank\"><img class=\"mx-5\" src=\"/logos/SampleStreamer.png\" height=\"50px\" width=\"auto\"></a>\r\n\r\n\r\n");
			__builder.AddMarkupContent(1, "<a href=\"https://sponsor-one.example/?ref=EGL\" target=\"_blank\"><img class=\"mx-5\" src=\"/logos/Sponsor One White.png\" height=\"50px\" width=\"auto\"></a>\r\n\r\n\r\n");
			__builder.AddMarkupContent(2, "<a href=\"https://sponsor-two.example/?ref_cca=example_gaming_league\" target=\"_blank\"><img class=\"mx-5\" src=\"/logos/SponsorTwoWhite.png\" height=\"50px\" width=\"auto\"></a>");
		}

		/// <summary>
		/// Public parameterless constructor through which Blazor creates the component.
		/// </summary>
		public Sponsors() {}
	}
}
