/*
 * Renders the rules-and-confirmations block as a Bootstrap accordion with three panels. Only the
 * first panel depends on data: it shows the event's own rules, sanitized and rendered as HTML,
 * then a fixed acknowledgement. The streaming and Discord panels are static markup. The tree is
 * built by hand, so every OpenElement needs a CloseElement in matching order, and each call's
 * fixed sequence number is what Blazor uses to match output between renders.
 */
using Ganss.Xss;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Kick_Events.Shared
{
	public class EventRules : ComponentBase
	{
		/// <summary>
		/// Defaults to an empty Event so the rules panel can render before a parent supplies one. A
		/// parent can still pass null, which the rules line handles.
		/// </summary>
		[Parameter]
		public Event Event { get; set; } = new Event();

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "row justify-content-center");
			builder.OpenElement(2, "div");
			builder.AddAttribute(3, "class", "col-10");
			builder.AddMarkupContent(4, "<h2 class=\"pt-5\">Rules & Confirmations</h2>\r\n\r\n\t\t\r\n\t\t");

			builder.OpenElement(5, "div");
			builder.AddAttribute(6, "class", "accordion");
			// Each panel's data-bs-parent points back to this id, so Bootstrap keeps only one
			// panel open at a time.
			builder.AddAttribute(7, "id", "accordionExample");

			// Event rules section
			builder.OpenElement(8, "div");
			builder.AddAttribute(9, "class", "accordion-item");
			builder.AddMarkupContent(10, "<h2 class=\"accordion-header\"><button class=\"accordion-button\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#collapseOne\" aria-expanded=\"false\" aria-controls=\"collapseOne\">\r\n\t\t\t\t\t\tEvent Rules\r\n\t\t\t\t\t</button></h2>\r\n\t\t\t\t");
			builder.OpenElement(11, "div");
			builder.AddAttribute(12, "id", "collapseOne");
			// The "show" class makes this first panel start expanded. The other two panels lack it
			// and start closed.
			builder.AddAttribute(13, "class", "accordion-collapse collapse show");
			builder.AddAttribute(14, "data-bs-parent", "#accordionExample");
			builder.OpenElement(15, "div");
			builder.AddAttribute(16, "class", "accordion-body");
			builder.OpenElement(17, "p");
			// A null Event or null EventRules becomes an empty string. The text goes through
			// HtmlSanitizer before MarkupString, so the tags the sanitizer keeps render as HTML
			// instead of being escaped as plain text.
			builder.AddContent(18, new MarkupString(new HtmlSanitizer().Sanitize(Event?.EventRules ?? "")));
			builder.AddMarkupContent(19, "\r\n\t\t\t\t\t\t\t<br><br>\r\n\t\t\t\t\t\t\tI have thoroughly reviewed and comprehended the rules governing the event to which I am applying. I am fully aware that any violations of these rules or violations of the user agreement policies will result in my removal from the tournament and subsequent disqualification. I also understand that by applying to this event, I am not guaranteed a spot in the event. Teams will be selected on a first come first serve basis and announced in Discord and added to the event scoreboard on the website.\r\n\t\t\t\t\t\t");
			// Closes the p, accordion-body, collapseOne and accordion-item elements, in that
			// order.
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(20, "\r\n\t\t\t");

			// Streaming rules section
			builder.AddMarkupContent(21, "<div class=\"accordion-item\"><h2 class=\"accordion-header\"><button class=\"accordion-button collapsed\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#collapseTwo\" aria-expanded=\"false\" aria-controls=\"collapseTwo\">\r\n\t\t\t\t\t\tStreaming Rules\r\n\t\t\t\t\t</button></h2>\r\n\t\t\t\t<div id=\"collapseTwo\" class=\"accordion-collapse collapse\" data-bs-parent=\"#accordionExample\"><div class=\"accordion-body\"><p>\r\n\t\t\t\t\t\t\tI understand that to compete I, and all my team members, must stream on Kick for the duration of the tournament, and while my content is live, I must have any provided overlays visible on my stream at all times.\r\n\t\t\t\t\t\t\t<br><br>\r\n\t\t\t\t\t\t\tSubsequently, I understand and agree that in OBS I must have a stream delay of 30 seconds and Preserve cutoff point enabled. (This can be found under Settings > Advanced > Stream Delay).\r\n\t\t\t\t\t\t</p></div></div></div>\r\n\t\t\t");

			// Discord rules section
			builder.AddMarkupContent(22, "<div class=\"accordion-item\"><h2 class=\"accordion-header\"><button class=\"accordion-button collapsed\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#collapseThree\" aria-expanded=\"false\" aria-controls=\"collapseThree\">\r\n\t\t\t\t\t\tDiscord Rules\r\n\t\t\t\t\t</button></h2>\r\n\t\t\t\t<div id=\"collapseThree\" class=\"accordion-collapse collapse\" data-bs-parent=\"#accordionExample\"><div class=\"accordion-body\"><p>\r\n\t\t\t\t\t\t\tI understand that I must join the CALVIFEN Discord server 24hrs before the event to recieve the correct roles, and be present in the \"Community Update\" Stage Channel at least 30 minutes prior to the start of the event in order to participate.\r\n\t\t\t\t\t\t</p></div></div></div>");

			// Closes the accordion, the col-10 column and the outer row opened at the top.
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// Requests a re-render whenever the parent passes new parameters, such as a different
		/// Event, before running the base hook.
		/// </summary>
		protected override void OnParametersSet()
		{
			StateHasChanged();
			base.OnParametersSet();
		}
	}
}
