/*
 * Fetches the staff list once on initialisation and renders one section per heading, in the fixed
 * order of staffRoles. Each member is matched to a section by comparing the description of its
 * Category enum with the heading text, then sorted by platform username. Members whose category
 * description matches none of the headings are not shown. If the fetch fails, the user gets a
 * browser alert and every heading renders with no cards.
 */
using Kick_Events.Services;
using KickEventsDataTier.Models;
using Kick_Events.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using System.Net.Http.Json;
using Microsoft.JSInterop;

namespace Kick_Events.Shared;

public class OurStaff : ComponentBase
{
	[Inject]
	private CacheService? cacheService { get; set; }

	[Inject]
	private IJSRuntime? JSRuntime { get; set; }

	[Inject]
	private HttpClient Http { get; set; } = default!;

	[Inject]
	private NavigationManager NavigationManager { get; set; } = default!;

	/// <summary>
	/// Null until the GET completes, and still null if it fails; BuildRenderTree treats null as an
	/// empty list.
	/// </summary>
	List<Staff> staff;

	/// <summary>
	/// The order here is the order of sections on the page, and each string must equal a category
	/// description exactly; for example, a member whose Category description is "Casters" lands
	/// under the Casters heading.
	/// </summary>
	List<string> staffRoles = new()
	{
		"Internal Operations",
		"Forward Operations",
		"Staff",
		"Casters",
		"Gamemasters",
		"Ambassadors"
	};

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		foreach (string role in staffRoles)
		{
			// Filters the whole list again for every role on every render; the ?? gives an empty
			// list while staff is null.
			List<Staff> roleStaff = staff?
				.Where(s => Utils.GetEnumDescription(s.Category) == role)
				.OrderBy(p => p.Account.PlatformUsername)
				.ToList() ?? new List<Staff>();

			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "row heading tiny-margin justify-content-center");
			builder.OpenElement(2, "h1");
			builder.AddAttribute(3, "class", "text-center my-5 ps-0");
			builder.AddContent(4, role);
			builder.CloseElement();
			builder.AddMarkupContent(5, "\r\n\t\t");
			builder.OpenElement(6, "div");
			builder.AddAttribute(7, "class", "row");
			builder.OpenElement(8, "div");
			builder.AddAttribute(9, "class", "row text-center");

			foreach (Staff member in roleStaff)
			{
				builder.OpenElement(10, "div");
				builder.AddAttribute(11, "class", "col-md-3 team-card py-3");

				builder.OpenElement(12, "figure");
				// A null or empty picture URL falls back to the bundled logo image at the same 296
				// by 296 size.
				if (string.IsNullOrEmpty(member.Account.ProfilePicURL))
				{
					builder.AddMarkupContent(13, "<img src=\"/images//CALVIFEN-Logos/CALVIFEN Icon.png\" class=\"rounded\" alt=\"Kick Profile Logo\" style=\"height: 296px; width: 296px;\">");
				}
				else
				{
					builder.OpenElement(14, "img");
					builder.AddAttribute(15, "src", member.Account.ProfilePicURL);
					builder.AddAttribute(16, "class", "rounded");
					builder.AddAttribute(17, "alt", "Kick Profile Logo");
					builder.AddAttribute(18, "style", "height: 296px; width: 296px;");
					builder.CloseElement();
				}
				builder.CloseElement();

				builder.AddMarkupContent(19, "\r\n\t\t\t\t\t\t\t");
				builder.OpenElement(20, "h3");
				builder.AddAttribute(21, "class", "team-name");
				builder.AddContent(22, member.Account.PlatformUsername);
				builder.CloseElement();

				builder.AddMarkupContent(23, "\r\n\t\t\t\t\t\t\t");
				builder.OpenElement(24, "p");
				builder.AddAttribute(25, "class", "subtle");
				builder.AddContent(26, member.Description);
				builder.CloseElement();

				builder.AddMarkupContent(27, "\r\n\t\t\t\t\t\t");
				builder.OpenElement(28, "button");
				builder.AddAttribute(29, "class", "btn btn-primary px-4 mx-4 mb-5 rounded-5");
				// The username is escaped with Uri.EscapeDataString before going into the inline
				// window.open call, and a null username becomes an empty path.
				builder.AddAttribute(30, "onclick", "window.open('https://kick.com/" + Uri.EscapeDataString(member.Account.PlatformUsername ?? string.Empty) + "', '_blank');");
				builder.AddContent(31, "Follow");
				builder.CloseElement();

				builder.CloseElement();
			}

			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}
	}

	protected override async Task OnInitializedAsync()
	{
		try
		{
			staff = await Http.GetFromJsonAsync<List<Staff>>("Staff");
		}
		catch (Exception ex)
		{
			// There is no rethrow, so the component still renders every heading with staff left
			// null.
			await JSRuntime.InvokeVoidAsync("alert", "Unable to retrieve staff list. Please try again later.");
			Console.WriteLine("Error retrieving staff list: " + ex.Message);
		}
	}
}
