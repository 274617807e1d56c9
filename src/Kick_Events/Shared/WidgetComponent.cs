/*
 * Renders a table of widgets with Edit and Delete buttons on each row, followed by an entry row
 * for adding a widget or editing one in place. The entry row's inputs bind to `item`, which holds
 * either a fresh widget (add mode) or a listed widget (edit mode). `OnEdit`, `OnAddEdit`,
 * `CancelEdit` and `OnDelete` switch between these modes through the shared `item`, `isEdit`,
 * `addEditButtonText` and `savedValues` fields. `RefreshWidgets` loads the list over HTTP, using
 * the event type's endpoint when one is set and the game's endpoint otherwise, and sorts it by
 * `Order`.
 */
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System.Linq.Expressions;
using System.Net.Http.Json;

namespace Kick_Events.Shared
{
	public class WidgetComponent : ComponentBase
	{
		private const string RowStyle = "color: #fff; border-block-color: #000; font-size: 18px; background-color: #555;";
		private const string PrimaryButtonClass = "btn btn-primary px-4 mx-1 my-1 rounded-5 col-auto";
		private const string RedButtonClass = "btn btn-red px-4 mx-1 my-1 rounded-5 col-auto";

		/// <summary>
		/// True while `item` refers to a listed widget; it shows the Cancel button and makes
		/// `OnAddEdit` detach `item` rather than append it.
		/// </summary>
		private bool isEdit;

		private string addEditButtonText = "Add";

		private Widget item { get; set; } = new Widget();

		/// <summary>
		/// Values of the widget being edited, put back on Cancel.
		/// </summary>
		private (string, string, int) savedValues;

		/// <summary>
		/// May be null. Rendering treats null as an empty list, and `OnAddEdit` creates a list on
		/// first use.
		/// </summary>
		[Parameter]
		public List<Widget> Widgets { get; set; }

		[Parameter]
		public EventType EventType { get; set; }

		[Parameter]
		public Game Game { get; set; }

		[Inject]
		private HttpClient Http { get; set; }

		[Inject]
		private IJSRuntime jsInterop { get; set; }

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "table");
			builder.AddAttribute(1, "class", "table table-dark table-hover");
			builder.AddMarkupContent(2,
				"<thead style=\"color: #fff; font-size: 20px; background-color: #333;\"><tr>" +
				"<th scope=\"col\">Text</th>" +
				"<th scope=\"col\">Value</th>" +
				"<th scope=\"col\">Order</th>" +
				"<th scope=\"col\">Controls</th>" +
				"</tr></thead>");
			builder.OpenElement(3, "tbody");
			builder.AddAttribute(4, "class", "table-group-divider");

			// An unset Widgets shows no rows.
			foreach (var w in Widgets ?? new List<Widget>())
			{
				builder.OpenElement(5, "tr");
				builder.AddAttribute(6, "class", "align-middle");
				builder.AddAttribute(7, "style", RowStyle);

				builder.OpenElement(8, "td");
				builder.AddContent(9, w.Name);
				builder.CloseElement();

				builder.OpenElement(10, "td");
				builder.AddContent(11, w.Value);
				builder.CloseElement();

				builder.OpenElement(12, "td");
				builder.AddContent(13, w.Order);
				builder.CloseElement();

				builder.OpenElement(14, "td");
				builder.OpenElement(15, "div");
				builder.AddAttribute(16, "class", "row justify-content-start");

				builder.OpenElement(17, "button");
				builder.AddAttribute(18, "type", "button");
				builder.AddAttribute(19, "class", PrimaryButtonClass);
				builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnEdit(w)));
				builder.AddContent(21, "Edit");
				builder.CloseElement();

				builder.OpenElement(22, "button");
				builder.AddAttribute(23, "type", "button");
				builder.AddAttribute(24, "class", RedButtonClass);
				builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnDelete(w)));
				builder.AddContent(26, "Delete");
				builder.CloseElement();

				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
			}

			builder.OpenElement(27, "tr");
			builder.AddAttribute(28, "class", "align-middle");
			builder.AddAttribute(29, "style", RowStyle);

			builder.OpenElement(30, "td");
			builder.OpenComponent<InputText>(31);
			builder.AddAttribute(32, "class", "form-control");
			builder.AddAttribute(33, "Value", item.Name);
			builder.AddAttribute(34, "ValueChanged", EventCallback.Factory.Create<string>(this, value => item.Name = value));
			builder.AddAttribute(35, "ValueExpression", (Expression<Func<string>>)(() => item.Name));
			builder.CloseComponent();
			builder.CloseElement();

			builder.OpenElement(36, "td");
			builder.OpenComponent<InputText>(37);
			builder.AddAttribute(38, "class", "form-control");
			builder.AddAttribute(39, "Value", item.Value);
			builder.AddAttribute(40, "ValueChanged", EventCallback.Factory.Create<string>(this, value => item.Value = value));
			builder.AddAttribute(41, "ValueExpression", (Expression<Func<string>>)(() => item.Value));
			builder.CloseComponent();
			builder.CloseElement();

			builder.OpenElement(42, "td");
			builder.OpenComponent<InputNumber<int>>(43);
			builder.AddAttribute(44, "class", "form-control");
			builder.AddAttribute(45, "size", "5");
			builder.AddAttribute(46, "Value", item.Order);
			builder.AddAttribute(47, "ValueChanged", EventCallback.Factory.Create<int>(this, value => item.Order = value));
			builder.AddAttribute(48, "ValueExpression", (Expression<Func<int>>)(() => item.Order));
			builder.CloseComponent();
			builder.CloseElement();

			builder.OpenElement(49, "td");
			builder.OpenElement(50, "div");
			builder.AddAttribute(51, "class", "row justify-content-start pt-1");

			builder.OpenElement(52, "button");
			builder.AddAttribute(53, "type", "button");
			builder.AddAttribute(54, "class", PrimaryButtonClass);
			builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnAddEdit()));
			builder.AddContent(56, addEditButtonText);
			builder.CloseElement();

			// Cancel is rendered only in edit mode.
			if (isEdit)
			{
				builder.OpenElement(57, "button");
				builder.AddAttribute(58, "type", "button");
				builder.AddAttribute(59, "class", RedButtonClass);
				builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => CancelEdit()));
				builder.AddContent(61, "Cancel");
				builder.CloseElement();
			}

			// These closes end, in order, the div, cell, row, tbody and table.
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		private async void RefreshWidgets()
		{
			// With no event type, widgets are fetched by game id. A null response leaves `Widgets`
			// unchanged, and a result with orders 3, 1, 2 is stored as 1, 2, 3.
			if (EventType == null)
			{
				var widgets = await Http.GetFromJsonAsync<List<Widget>>($"widget/game/{Game.Id}");
				if (widgets != null)
				{
					Widgets = widgets.OrderBy(x => x.Order).ToList();
				}
			}
			else
			{
				var widgets = await Http.GetFromJsonAsync<List<Widget>>($"widget/eventtype/{EventType.Id}");
				if (widgets != null)
				{
					Widgets = widgets.OrderBy(x => x.Order).ToList();
				}
			}
		}

		private void OnEdit(Widget w)
		{
			// The entry row binds to this same instance, so typing into it changes the listed
			// widget at once; Cancel puts the saved values back.
			item = w;
			savedValues = (w.Name, w.Value, w.Order);
			addEditButtonText = "Update";
			isEdit = true;
		}

		private async void OnDelete(Widget w)
		{
			// Calls the browser's `confirm` through JS interop; declining returns before any state
			// changes.
			bool confirmed = await jsInterop.InvokeAsync<bool>("confirm", $"Are you sure you want to delete the Widget: '{w.Name}'?");
			if (!confirmed)
			{
				return;
			}
			// After deletion the entry row returns to add mode, even if a different widget was
			// being edited. `StateHasChanged` is needed because the handler is `async void`, so
			// the click's automatic re-render runs before the confirmation resolves.
			Widgets.Remove(w);
			item = new Widget();
			isEdit = false;
			addEditButtonText = "Add";
			StateHasChanged();
		}

		/// <summary>
		/// In edit mode the typed values already sit in the listed widget, so committing only swaps
		/// in a fresh instance. In add mode the widget is appended only when `Name` is non-empty.
		/// For example, a blank name with Value "x" is not added and stays in the inputs.
		/// </summary>
		private void OnAddEdit()
		{
			if (Widgets == null)
			{
				Widgets = new List<Widget>();
			}
			if (isEdit)
			{
				item = new Widget();
			}
			else if (!string.IsNullOrEmpty(item.Name))
			{
				Widgets.Add(item);
				item = new Widget();
			}
			isEdit = false;
			addEditButtonText = "Add";
		}

		private void CancelEdit()
		{
			// The listed widget gets its saved values back before the instance is detached.
			(item.Name, item.Value, item.Order) = savedValues;
			item = new Widget();
			addEditButtonText = "Add";
			isEdit = false;
		}
	}
}
