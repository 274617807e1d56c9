/*
 * Layout that wraps the routed page Body in a page div and a main element, both given the
 * bg-transparent class, so the page shows no layout background of its own.
 */
using Kick_Events.Models;
using Kick_Events.Services;
using KickEventsDataTier.Models;
using KickEventsDataTier;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;
using System.Net.Http.Json;
using System.Text.Json;
using System.Timers;

namespace Kick_Events.Shared;

public class OverlayLayout : LayoutComponentBase
{
	[Inject]
	private NavigationManager NavigationManager { get; set; } = default!;

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "page bg-transparent");
		builder.OpenElement(2, "main");
		builder.AddAttribute(3, "class", "bg-transparent");
		builder.AddContent(4, Body);
		builder.CloseElement();
		builder.CloseElement();
	}
}
