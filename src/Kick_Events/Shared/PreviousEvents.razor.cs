/*
 * Shows completed events fetched from /Event/completed/3 as a Bootstrap carousel; each slide has
 * the event logo, its name, a replay link or a placeholder, and a scoreboard link.
 * OnInitializedAsync reads the list from the cache under that same path as key. On a miss it
 * fetches the path from the server and caches the result for ten minutes. BuildRenderTree then
 * walks the list and marks only the first slide active.
 */
using Kick_Events.Services;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.QuickGrid;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Net.Http.Json;

namespace Kick_Events.Shared;

public class PreviousEvents : ComponentBase
{
	[Inject]
	private CacheService cacheService { get; set; }
	[Inject]
	private HttpClient Http { get; set; } = default!;

	[Inject]
	private CustomAuthenticationStateProvider AuthenticationStateProvider { get; set; } = default!;

	[Inject]
	private NavigationManager NavigationManager { get; set; } = default!;

	[Inject]
	private IJSRuntime JSRuntime { get; set; } = default!;


	#region Variables
	/// <summary>
	/// Starts empty so a render before initialisation finishes draws an empty carousel instead of
	/// failing.
	/// </summary>
	private List<KickEventsDataTier.Models.Event> events = new List<KickEventsDataTier.Models.Event>();
	int currentEvent = 0;
	#endregion

	#region Methods
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "col-lg-6 px-3 mt-5");
		builder.AddMarkupContent(2, "<div class=\"row heading tiny-margin\"><div class=\"col-md-auto text-center\"><h1 class=\"slide-down\">Previous Events</h1></div></div>\r\n\r\n\t");

		builder.OpenElement(3, "div");
		builder.AddAttribute(4, "id", "carouselExampleCaptions1");
		builder.AddAttribute(5, "class", "carousel slide");
		// The three indicator buttons are fixed markup, not generated from events, so their count
		// does not follow the number of slides.
		builder.AddMarkupContent(6, "<div class=\"carousel-indicators\"><button type=\"button\" data-bs-target=\"#carouselExampleCaptions1\" data-bs-slide-to=\"0\" class=\"active rounded\" aria-current=\"true\" aria-label=\"Slide 1\"></button>\r\n\t\t\t<button type=\"button\" data-bs-target=\"#carouselExampleCaptions1\" data-bs-slide-to=\"1\" class=\"rounded\" aria-label=\"Slide 2\"></button>\r\n\t\t\t<button type=\"button\" data-bs-target=\"#carouselExampleCaptions1\" data-bs-slide-to=\"2\" class=\"rounded\" aria-label=\"Slide 3\"></button></div>\r\n\r\n\t\t");

		builder.OpenElement(7, "div");
		builder.AddAttribute(8, "class", "carousel-inner rounded");

		// The counter is a field that outlives each render, so it must be reset here; otherwise a
		// second render would start above zero and mark no slide active.
		currentEvent = 0;
		foreach (KickEventsDataTier.Models.Event ev in events)
		{
			builder.OpenElement(9, "div");
			// With three events the classes come out as "carousel-item active", "carousel-item "
			// and "carousel-item ", so Bootstrap shows the first event first.
			builder.AddAttribute(10, "class", "carousel-item " + (currentEvent == 0 ? "active" : ""));

			builder.OpenElement(11, "img");
			builder.AddAttribute(12, "src", ev.EventLogoURL);
			builder.AddAttribute(13, "class", "d-block w-100");
			// Name-only attribute, so alt is present with no text.
			builder.AddAttribute(14, "alt");
			builder.CloseElement();

			builder.AddMarkupContent(15, "\r\n\t\t\t\t\t");
			builder.OpenElement(16, "div");
			builder.AddAttribute(17, "class", "carousel-caption bg-dark rounded-3");
			builder.OpenElement(18, "h5");
			builder.AddAttribute(19, "class", "text-white");
			builder.AddContent(20, ev.Name);
			builder.CloseElement();

			builder.AddMarkupContent(21, "\r\n\t\t\t\t\t\t");
			builder.OpenElement(22, "p");
			builder.AddAttribute(23, "class", "fs-6 my-0 py-0");
			// A missing VOD link shows placeholder text; otherwise the link text holds the event
			// name and its start date in the short date format.
			if (string.IsNullOrEmpty(ev.VODLink))
			{
				builder.AddMarkupContent(24, "<span>Check back soon for event replay</span>");
			}
			else
			{
				builder.OpenElement(25, "a");
				builder.AddAttribute(26, "href", ev.VODLink);
				builder.AddAttribute(27, "target", "_blank");
				builder.AddAttribute(28, "class", "link my-0 py-0 fs-6");
				builder.AddMarkupContent(29, "\r\n                                    Watch the ");
				builder.AddContent(30, ev.Name);
				builder.AddContent(31, " that aired on ");
				builder.AddContent(32, ev.StartDateTime.ToShortDateString());
				builder.AddMarkupContent(33, "!\r\n                                ");
				builder.CloseElement();
			}
			builder.AddMarkupContent(34, "<br>\r\n\t\t\t\t\t\t\t");
			builder.OpenElement(35, "a");
			// The scoreboard link passes the event Id as the eventId query value and opens in a
			// new tab.
			builder.AddAttribute(36, "href", "LeagueScoreboard?eventId=" + ev.Id.ToString());
			builder.AddAttribute(37, "target", "_blank");
			builder.AddMarkupContent(38, "<p class=\"link my-0 py-0 fs-6\">View the Scoreboard</p>");
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
			builder.CloseElement();

			currentEvent++;
		}
		builder.CloseElement();

		builder.AddMarkupContent(39, "\r\n\r\n\t\t");
		builder.AddMarkupContent(40, "<button class=\"carousel-control-prev bg-dark\" type=\"button\" data-bs-target=\"#carouselExampleCaptions1\" data-bs-slide=\"prev\"><span class=\"carousel-control-prev-icon\" aria-hidden=\"true\"></span>\r\n\t\t\t<span class=\"visually-hidden\">Previous</span></button>\r\n\r\n\t\t");
		builder.AddMarkupContent(41, "<button class=\"carousel-control-next bg-dark\" type=\"button\" data-bs-target=\"#carouselExampleCaptions1\" data-bs-slide=\"next\"><span class=\"carousel-control-next-icon\" aria-hidden=\"true\"></span>\r\n\t\t\t<span class=\"visually-hidden\">Next</span></button>");
		builder.CloseElement();

		builder.CloseElement();
	}

	protected override async Task OnInitializedAsync()
	{
		// Cache first: a null result counts as a miss and triggers the HTTP call.
		var response = await cacheService.GetCacheItemAsync<List<KickEventsDataTier.Models.Event>>("/Event/completed/3");
		if(response == null)
		{
			response = await Http.GetFromJsonAsync<List<KickEventsDataTier.Models.Event>>("/Event/completed/3");
			if(response is not null)
            {
				// Only non-null results are cached, so a null from the server is requested again
				// on the next load.
				await cacheService.SetCacheItemAsync("/Event/completed/3", response, TimeSpan.FromMinutes(10));
			}	
		}
		// If both the cache and the server give null, events keeps its current value, which is
		// empty on first load.
		if(response != null)
        {
			events = response;
		}
		
		// This is in addition to the render ComponentBase does after OnInitializedAsync completes.
		StateHasChanged();
	}
    #endregion
}
