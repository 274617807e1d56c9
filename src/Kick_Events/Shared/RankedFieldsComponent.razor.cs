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
    /// <summary>
    /// Editable grid of an event type's ranked result fields, with one trailing row that adds a new
    /// field or edits the selected one. Changes only touch the Fields list held here.
    /// </summary>
    public class RankedFieldsComponent : ComponentBase
    {
        private const string RowStyle = "color: #fff; border-block-color: #000; font-size: 18px; background-color: #555;";

        /// <summary>
        /// Item showing on grid - to add or edit.
        /// </summary>
        private KickEventsDataTier.Models.RankedEventTypeResultFields item
            { get; set; } = new KickEventsDataTier.Models.RankedEventTypeResultFields();

        /// <summary>
        /// Values of the row being edited, put back on Cancel.
        /// </summary>
        private (string, string, int) savedValues;

        /// <summary>
        /// Inject the HttpClient instance.
        /// </summary>
        [Inject]
        private HttpClient? Http { get; set; }

        /// <summary>
        /// Instance of IJSRuntime.
        /// </summary>
        [Inject]
        private IJSRuntime? jsr { get; set; }

        /// <summary>
        /// Add or edit button text - starts out 'Add'.
        /// </summary>
        private string addEditButtonText = "Add";

        /// <summary>
        /// List of fields to show in grid.
        /// </summary>
        [Parameter]
        public List<RankedEventTypeResultFields>? Fields { get; set; }

        /// <summary>
        /// Event type to show editing.
        /// </summary>
        [Parameter]
        public EventType? EventType { get; set; }

        /// <summary>
        /// Renders the grid of fields followed by the row used to add or edit a field.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed per source position so the diffing can match frames
            // between renders. Gaps leave room for the helpers: AddCell uses two numbers and
            // AddButton five, so the Edit button takes 17 to 21 and the next free number is 22.
            builder.OpenElement(0, "table");
            builder.AddAttribute(1, "class", "table table-dark table-hover");
            builder.AddMarkupContent(2,
                "<thead style=\"color: #fff; font-size: 20px; background-color: #333;\"><tr>" +
                "<th scope=\"col\">Name</th>" +
                "<th scope=\"col\">Description</th>" +
                "<th scope=\"col\">Order</th>" +
                "<th scope=\"col\">Controls</th></tr></thead>");
            builder.OpenElement(3, "tbody");
            builder.AddAttribute(4, "class", "table-group-divider");

            if (Fields != null)
            {
                // Every row reuses sequences 5 to 28. That is allowed for repeated content because
                // each iteration emits the same frame shape.
                foreach (RankedEventTypeResultFields field in Fields)
                {
                    builder.OpenElement(5, "tr");
                    builder.AddAttribute(6, "class", "align-middle");
                    builder.AddAttribute(7, "style", RowStyle);
                    AddCell(builder, 8, field.FieldName);
                    AddCell(builder, 10, field.FieldDescription);
                    AddCell(builder, 12, field.DisplayOrder);
                    builder.OpenElement(14, "td");
                    builder.OpenElement(15, "div");
                    builder.AddAttribute(16, "class", "row justify-content-start");
                    // The lambda captures the loop variable. In a C# foreach each iteration gets
                    // its own copy, so each button acts on its own row.
                    AddButton(builder, 17, "btn btn-primary px-4 mx-1 my-1 rounded-5 col-auto", "Edit", () => OnEdit(field));
                    builder.AddMarkupContent(22, " ");
                    AddButton(builder, 23, "btn btn-red px-4 mx-1 my-1 rounded-5 col-auto", "Delete", () => OnDelete(field));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            // The input row is always rendered, even when Fields is null, so a first field can be
            // added to an empty grid.
            builder.OpenElement(30, "tr");
            builder.AddAttribute(31, "class", "align-middle");
            builder.AddAttribute(32, "style", RowStyle);

            builder.OpenElement(33, "td");
            // Value, ValueChanged and ValueExpression are passed by hand, matching what
            // @bind-Value would generate. InputText needs ValueExpression to find the field it is
            // bound to.
            builder.OpenComponent<InputText>(34);
            builder.AddComponentParameter(35, "class", "form-control");
            builder.AddComponentParameter(36, "Value", item.FieldName);
            builder.AddComponentParameter(37, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => item.FieldName = value));
            builder.AddComponentParameter(38, "ValueExpression", (Expression<Func<string>>)(() => item.FieldName));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(39, "td");
            builder.OpenComponent<InputText>(40);
            builder.AddComponentParameter(41, "class", "form-control");
            builder.AddComponentParameter(42, "Value", item.FieldDescription);
            builder.AddComponentParameter(43, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => item.FieldDescription = value));
            builder.AddComponentParameter(44, "ValueExpression", (Expression<Func<string>>)(() => item.FieldDescription));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(45, "td");
            // The generic argument must match DisplayOrder's type, int, or the ValueExpression
            // cast below will not match the component's parameter type.
            builder.OpenComponent<InputNumber<int>>(46);
            builder.AddComponentParameter(47, "class", "form-control");
            builder.AddComponentParameter(48, "size", "5");
            builder.AddComponentParameter(49, "Value", item.DisplayOrder);
            builder.AddComponentParameter(50, "ValueChanged",
                EventCallback.Factory.Create<int>(this, value => item.DisplayOrder = value));
            builder.AddComponentParameter(51, "ValueExpression", (Expression<Func<int>>)(() => item.DisplayOrder));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(52, "td");
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "row justify-content-start pt-1");
            AddButton(builder, 55, "btn btn-primary px-4 mx-1 my-1 rounded-5 col-auto", addEditButtonText, OnAddEdit);
            // The Cancel button uses sequences 60 to 64, apart from the Add/Edit button's 55 to
            // 59. Its frames appear or disappear without disturbing the Add/Edit button.
            if (isEdit)
            {
                AddButton(builder, 60, "btn btn-red px-4 mx-1 my-1 rounded-5 col-auto", "Cancel", CancelEdit);
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Adds a table cell holding the given content.
        /// </summary>
        private static void AddCell(RenderTreeBuilder builder, int sequence, object? content)
        {
            builder.OpenElement(sequence, "td");
            builder.AddContent(sequence + 1, content);
            builder.CloseElement();
        }

        /// <summary>
        /// Adds a button that runs the given action when clicked.
        /// </summary>
        private void AddButton(RenderTreeBuilder builder, int sequence, string cssClass, string text, Action onClick)
        {
            builder.OpenElement(sequence, "button");
            builder.AddAttribute(sequence + 1, "type", "button");
            builder.AddAttribute(sequence + 2, "class", cssClass);
            builder.AddAttribute(sequence + 3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddContent(sequence + 4, text);
            builder.CloseElement();
        }

        /// <summary>
        /// Get the fields from the server for the EventType and place them in the varaible Fields.
        /// </summary>
        private async void RefreshResultFields()
        {
            // With no EventType nothing is fetched, and Fields keeps whatever the parent passed
            // in.
            if (EventType != null)
            {
                // A null response replaces Fields with null. The grid then shows only the input
                // row.
                Fields = await Http!.GetFromJsonAsync<List<RankedEventTypeResultFields>>(
                                                    $"/EventType/{EventType.Id}/RankedFields");

                // Needed because this runs after an await, outside any event handler that would
                // trigger a render on its own.
                StateHasChanged();
            }
        }

        /// <summary>
        /// Set item in the grid for editing.
        /// </summary>
        /// <param name="w"></param>
        private void OnEdit(RankedEventTypeResultFields w)
        {
            // item now refers to the same object that is in Fields. Typing in the input row
            // changes that grid row directly, as each keystroke is applied; Cancel puts the saved
            // values back.
            item = w;
            savedValues = (w.FieldName, w.FieldDescription, w.DisplayOrder);

            addEditButtonText = "Update";

            isEdit = true;
        }

        /// <summary>
        /// Delete the item from the grid.
        /// </summary>
        /// <param name="w"></param>
        private async void OnDelete(RankedEventTypeResultFields w)
        {
            // Returning before the confirm prompt means no dialog is shown when there is nothing
            // to delete from.
            if (Fields == null)
            {
                return;
            }
            // Calls the browser's window.confirm through JS interop. It returns false when the
            // user cancels.
            bool confirmation = await jsr!.InvokeAsync<bool>("confirm",
                                $"Are you sure you want to delete the field: '{w.FieldName}'?");

            if (!confirmation)
            {
                return;
            }

            // Any edit in progress is ended as well, since the removed row may be the one being
            // edited.
            Fields!.Remove(w);

            item = new RankedEventTypeResultFields();
            isEdit = false;
            addEditButtonText = "Add";

            // Needed because this async void handler has already awaited. The render that followed
            // the click ran before the removal.
            StateHasChanged();
        }

        private bool isEdit = false;

        /// <summary>
        /// Add or edit the item in the grid.
        /// </summary>
        private void OnAddEdit()
        {
            // A null Fields becomes an empty list so the first added field has somewhere to go.
            if (Fields == null)
            {
                Fields = new List<RankedEventTypeResultFields>();
            }
            // In edit mode the changes are already in the list through the shared reference.
            // Update only detaches the input row by giving it a fresh object.
            if (isEdit)
            {
                item = new RankedEventTypeResultFields();
            }
            else
            {
                // A blank FieldName adds nothing and keeps the entered description and order in
                // the input row.
                if (!String.IsNullOrEmpty(item.FieldName))
                {

                    Fields!.Add(item);

                    // A new object is needed after adding. Otherwise later typing would keep
                    // changing the row just added.
                    item = new RankedEventTypeResultFields();
                }
            }
            isEdit = false;
            addEditButtonText = "Add";
        }

        /// <summary>
        /// Cancel edit of item in grid.
        /// </summary>
        private void CancelEdit()
        {
            (item.FieldName, item.FieldDescription, item.DisplayOrder) = savedValues;
            item = new RankedEventTypeResultFields();

            addEditButtonText = "Add";

            isEdit = false;
        }
    }
}
