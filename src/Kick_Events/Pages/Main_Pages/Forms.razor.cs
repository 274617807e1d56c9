/*
 * Renders the /Forms page as a page title followed by raw HTML built from string concatenation.
 * BuildRenderTree emits a PageTitle component, spacing markup, then the event-forms and join-team
 * sections. Each section starts with an intro heading and the shared paragraph, then lists cards
 * separated by whitespace. A card with a URL navigates the browser there when clicked.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Kick_Events.Pages.Main_Pages
{
    [Route("/Forms")]
    public class Forms: ComponentBase
	{
		private const string ReportPlayerFormUrl = "https://forms.example/report-player";
		private const string PostRaidReportFormUrl = "https://forms.example/post-raid-report";
		private const string ShoutcasterFormUrl = "https://forms.example/shoutcaster-application";

		private const string IntroText = "Are you a talented and motivated content creator? Are you looking to get your foot in the door and learn to shoutcast? Then we would love to have you in our team.";
		/// <summary>
		/// Whitespace only; it spaces the card markup and adds no elements.
		/// </summary>
		private const string CardSeparator = "\r\n\r\n\t\t\r\n\t\t";

		[Inject] private NavigationManager NavigationManager { get; set; }

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<PageTitle>(0);
			// The title fragment gets its own builder, so its sequence number is counted within
			// that fragment. Blazor matches frames across renders by these fixed numbers, so each
			// call site keeps a constant one.
			builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "CALVIFEN | Forms")));
			builder.CloseComponent();
			builder.AddMarkupContent(3, "\r\n\r\n<br>\r\n<br>\r\n<br>\r\n\r\n");
			// Markup content is inserted as raw HTML without encoding, so every string these
			// builders join must already be valid markup.
			builder.AddMarkupContent(4, BuildEventFormsSection());
			builder.AddMarkupContent(5, BuildJoinTeamSection());
		}

		private static string BuildEventFormsSection()
		{
			return "<div id=\"careers\" class=\"large-margin\"><a href=\"careers\"></a>\r\n\t\r\n\t"
				+ "<div class=\"row heading tiny-margin\"><div class=\"col-md-auto\"><h1 class=\" slide-down\">COMMON <span class=\"colored\">FORMS</span></h1></div>\r\n\t\t\r\n\t\t"
				+ "<div class=\"col\"><hr class=\" extend hr-base\"></div></div>\r\n\t<br>\r\n\t\r\n\t"
				+ "<div class=\"row medium-margin\">"
				+ BuildIntro("EVENT FORMS")
				+ CardSeparator
				+ BuildCard("REPORT PLAYER", "Report infractions to rules seen on stream, or in game.", "Report", ReportPlayerFormUrl)
				+ CardSeparator
				+ BuildCard("POST-RAID REPORT", "Report & record your raid stats.", "Submit", PostRaidReportFormUrl)
				+ "</div></div>\r\n\r\n\r\n";
		}

		private static string BuildJoinTeamSection()
		{
			return "<div id=\"careers\" class=\"large-margin\"><div class=\"row medium-margin\">"
				+ BuildIntro("JOIN OUR TEAM")
				+ CardSeparator
				+ BuildCard("SHOUTCASTER", "Cast upcoming events.", "Apply", ShoutcasterFormUrl)
				+ CardSeparator
				+ BuildCard("GAMEMASTER", "Ensure fair play.", "Apply", null)
				+ CardSeparator
				+ BuildCard("MODERATOR", "Moderate the community.", "Apply", null)
				+ "</div></div>";
		}

		private static string BuildIntro(string heading)
		{
			// Both sections repeat the same IntroText; only the heading changes.
			return "<div class=\"col-md-11\"><h2 class=\"short-hr-left\">" + heading + "</h2>\r\n\t\t\t\r\n\t\t\t<p>" + IntroText + "</p><br></div>";
		}

		private static string BuildCard(string title, string description, string buttonText, string url)
		{
			// A null URL leaves out the attribute, so GAMEMASTER and MODERATOR render a button
			// with no click handler. Otherwise the URL is placed inside a single-quoted JavaScript
			// string.
			string onClick = url == null ? "" : " onclick=\"window.location.href='" + url + "';\"";
			return "<div class=\"col-md-4\"><div class=\"job-card\"><h3 class=\"colored\">" + title + "</h3>\r\n\t\t\t\t"
				+ "<p>" + description + "</p>\r\n\t\t\t\t"
				+ "<button class=\"button\"" + onClick + ">" + buttonText + "</button></div></div>";
		}
	}
}
