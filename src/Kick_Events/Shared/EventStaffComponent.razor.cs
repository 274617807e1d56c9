/*
 * Shows an event's staff list as a table, with one row per entry and Edit and Delete buttons,
 * followed by an input row whose account search and staff-type select bind to a working item. Add
 * appends the working item to the list. Edit points the working item at an existing entry, so the
 * input row changes that entry in place. Cancel writes back the values captured when editing
 * began. Adding, editing and deleting all change the in-memory EventStaff list; none of them sends
 * a request.
 */
using KickEventsDataTier.DTO;
using KickEventsDataTier.Enum;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Linq.Expressions;
using System.Net.Http.Json;

namespace Kick_Events.Shared
{
	public class EventStaffComponent : ComponentBase
	{
		[Inject]
		private HttpClient Http { get; set; }

		[Inject]
		IJSRuntime jsr { get; set; }

		/// <summary>
		/// The entry bound to the input row: a fresh object when adding, or the very same reference
		/// as a list entry while editing.
		/// </summary>
		private EventStaffDTO item { get; set; } = new EventStaffDTO();
		private string addEditButtonText = "Add";
		private bool isEdit = false;
		/// <summary>
		/// KickName, AccountId and StaffType of the entry at the moment Edit was pressed, kept so
		/// CancelEdit can undo in-place changes.
		/// </summary>
		private (string, Guid, StaffTypeEnum) savedValues;

		[Parameter]
		public List<EventStaffDTO>? EventStaff { get; set; }
		[Parameter]
		public Event Event { get; set; }

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "table");
			builder.AddAttribute(1, "class", "table table-dark table-hover");
			builder.AddMarkupContent(2, "<thead style=\"color: #fff; font-size: 20px; background-color: #333;\"><tr><th scope=\"col\">Name</th>\r\n\t\t\t<th scope=\"col\">Type</th>\r\n\t\t\t<th scope=\"col\">Controls</th></tr></thead>\r\n\t");
			builder.OpenElement(3, "tbody");
			builder.AddAttribute(4, "class", "table-group-divider");

			// Existing staff rows
			if (EventStaff != null)
			{
				// Sequence numbers 5 to 27 repeat for every entry. Blazor diffs loop iterations by
				// position, so fixed numbers inside a loop are expected.
				foreach (var w in EventStaff)
				{
					builder.OpenElement(5, "tr");
					builder.AddAttribute(6, "class", "align-middle");
					builder.AddAttribute(7, "style", "color: #fff; border-block-color: #000; font-size: 18px; background-color: #555;");

					builder.OpenElement(8, "td");
					builder.AddContent(9, w.KickName);
					builder.CloseElement();
					builder.AddMarkupContent(10, "\r\n\t\t\t\t");

					builder.OpenElement(11, "td");
					builder.AddContent(12, Utils.GetEnumDescription(w.StaffType));
					builder.CloseElement();
					builder.AddMarkupContent(13, "\r\n\t\t\t\t");

					builder.OpenElement(14, "td");
					builder.OpenElement(15, "div");
					builder.AddAttribute(16, "class", "row justify-content-start");

					builder.OpenElement(17, "button");
					builder.AddAttribute(18, "type", "button");
					builder.AddAttribute(19, "class", "btn btn-primary px-4 mx-1 my-1 rounded-5 col-auto");
					// Each lambda captures that iteration's w, so the button edits or deletes
					// exactly its own row's entry.
					builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEdit(w)));
					builder.AddContent(21, "Edit");
					builder.CloseElement();
					builder.AddMarkupContent(22, "\r\n\t\t\t\t\t\t");

					builder.OpenElement(23, "button");
					builder.AddAttribute(24, "type", "button");
					builder.AddAttribute(25, "class", "btn btn-red px-4 mx-1 my-1 rounded-5 col-auto");
					builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDelete(w)));
					builder.AddContent(27, "Delete");
					builder.CloseElement();

					builder.CloseElement();
					builder.CloseElement();
					builder.CloseElement();
				}
			}

			// Input row for adding or editing a staff member
			builder.OpenElement(28, "tr");
			builder.AddAttribute(29, "class", "align-middle");
			builder.AddAttribute(30, "style", "color: #fff; border-block-color: #000; font-size: 18px; background-color: #555;");

			builder.OpenElement(31, "td");
			builder.OpenComponent<AccountSearch>(32);
			builder.AddComponentParameter(33, "TextBoxClass", "form-control");
			// Two-way binding written out by hand: each Changed callback writes the child's new
			// value into item, and the re-render that follows passes it back in as Value.
			builder.AddComponentParameter(34, "Value", item.KickName);
			builder.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<string>(this, value => item.KickName = value));
			builder.AddComponentParameter(36, "AccountId", item.AccountId);
			builder.AddComponentParameter(37, "AccountIdChanged", EventCallback.Factory.Create<Guid>(this, value => item.AccountId = value));
			builder.CloseComponent();
			builder.CloseElement();
			builder.AddMarkupContent(38, "\r\n\t\t\t");

			builder.OpenElement(39, "td");
			builder.OpenComponent<InputSelect<StaffTypeEnum>>(40);
			builder.AddAttribute(41, "class", "form-select");
			builder.AddComponentParameter(42, "Value", item.StaffType);
			builder.AddComponentParameter(43, "ValueChanged", EventCallback.Factory.Create<StaffTypeEnum>(this, value => item.StaffType = value));
			// InputSelect needs a ValueExpression to identify the field it is bound to; this one
			// names item.StaffType.
			builder.AddComponentParameter(44, "ValueExpression", (Expression<Func<StaffTypeEnum>>)(() => item.StaffType));
			builder.AddComponentParameter(45, "ChildContent", (RenderFragment)(optionsBuilder =>
			{
				// Emits one option per StaffTypeEnum value, with the enum value as the option's
				// value and its description as the visible text.
				foreach (object f in System.Enum.GetValues(typeof(StaffTypeEnum)))
				{
					optionsBuilder.OpenElement(46, "option");
					optionsBuilder.AddAttribute(47, "value", f);
					optionsBuilder.AddContent(48, Utils.GetEnumDescription((StaffTypeEnum)f));
					optionsBuilder.CloseElement();
				}
			}));
			builder.CloseComponent();
			builder.CloseElement();
			builder.AddMarkupContent(49, "\r\n\t\t\t");

			builder.OpenElement(50, "td");
			builder.OpenElement(51, "div");
			builder.AddAttribute(52, "class", "row justify-content-start pt-1");

			builder.OpenElement(53, "button");
			builder.AddAttribute(54, "type", "button");
			builder.AddAttribute(55, "class", "btn btn-primary px-4 mx-1 rounded-5 col-auto");
			builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddEdit));
			builder.AddContent(57, addEditButtonText);
			builder.CloseElement();

			// The Cancel button appears only while an existing entry is being edited.
			if (isEdit)
			{
				builder.OpenElement(58, "button");
				builder.AddAttribute(59, "type", "button");
				builder.AddAttribute(60, "class", "btn btn-primary px-4 mx-1 rounded-5 col-auto");
				builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
				builder.AddContent(62, "Cancel");
				builder.CloseElement();
			}

			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		private async void RefreshEventStaff()
		{
			var response = await Http.GetFromJsonAsync<List<EventStaffDTO>>($"/Event/{Event.Id}/staff");
			if (response != null)
			{
				EventStaff = response.OrderBy(x => x.KickName).ToList();
			}
		}

		private void OnEdit(EventStaffDTO w)
		{
			// Assigning the list entry itself rather than a copy is what lets the input row's
			// bindings change that entry directly. Its current values are saved first for
			// CancelEdit.
			item = w;
			savedValues = (w.KickName, w.AccountId, w.StaffType);
			addEditButtonText = "Update";
			isEdit = true;
		}
		private async void OnDelete(EventStaffDTO w)
		{
			// Asks through the browser's confirm dialog. A false answer leaves the list and the
			// input row untouched.
			bool isAllowed = await jsr.InvokeAsync<bool>("confirm", "Are you sure you want to delete the staff member: '" + w.KickName + "'?");

			if (!isAllowed)
			{
				return;
			}

			// Removes the entry from the list and resets the input row, so an entry that was being
			// edited does not stay bound to it.
			EventStaff.Remove(w);
			item = new EventStaffDTO();
			isEdit = false;
			addEditButtonText = "Add";
			// An explicit render is requested because the list changes after the awaited JS call
			// has returned.
			StateHasChanged();
		}

		private void OnAddEdit()
		{
			// When the parent passed no list, a new one is created here so Add has somewhere to
			// put the entry.
			if (EventStaff == null)
				EventStaff = new List<EventStaffDTO>();

			// In edit mode the entry was already changed through the bindings, so finishing only
			// detaches item from it. In add mode an empty KickName is skipped: pressing Add with
			// no account name chosen adds nothing but still resets the row.
			if (isEdit)
			{
				item = new EventStaffDTO();
			}
			else if (!string.IsNullOrEmpty(item.KickName))
			{
				EventStaff.Add(item);
				item = new EventStaffDTO();
			}
			isEdit = false;
			addEditButtonText = "Add";
		}

		private void CancelEdit()
		{
			(item.KickName, item.AccountId, item.StaffType) = savedValues;
			item = new EventStaffDTO();
			addEditButtonText = "Add";
			isEdit = false;
		}
	}
}
