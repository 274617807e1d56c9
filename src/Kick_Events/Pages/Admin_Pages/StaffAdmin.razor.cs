/*
 * Admin-only page that lists staff records from the "staff" endpoint and uses one form for both
 * adding and editing them. The table's Edit button copies a row into staffMember and switches the
 * form into edit mode. Its Delete button asks for browser confirmation and sends a DELETE request.
 * OnSave reloads the chosen account from "account/{id}", then PATCHes the record when editing or
 * POSTs it when adding. After any successful change, CancelEdit resets the shared form state
 * (staffMember, toAccountId, toPlatformUserName, isEdit and the two label strings) and
 * RefreshStaffList reloads the table.
 */
using Kick_Events.Shared;
using KickEventsDataTier.DTO;
using KickEventsDataTier.Enum;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using System.Linq.Expressions;
using System.Net.Http.Json;

namespace Kick_Events.Pages.Admin_Pages
{
    /// <summary>
    /// Reachable only by users in the Admin role. The markup is built by hand in BuildRenderTree.
    /// </summary>
    [Route("/Admin/Staff")]
    [Authorize(Roles = "Admin")]
    public class StaffAdmin : ComponentBase
    {
        [Inject]
        IConfiguration Configuration { get; set; }

        [Inject]
        CustomAuthenticationStateProvider authStateProvider { get; set; }

        [Inject]
        private HttpClient Http { get; set; }

        [Inject]
        private IJSRuntime jsr { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        /// <summary>
        /// The record the form reads and writes. OnEdit replaces it with a copy of a row, so typing
        /// in the form does not alter the row shown in the table until a save succeeds and the list
        /// is reloaded.
        /// </summary>
        Staff staffMember = new Staff();

        FileUploadDTO upload = new FileUploadDTO();
        
        /// <summary>
        /// Rows for the table. Replaced only when a fetch returns a non-null list, so a JSON null
        /// keeps the previous rows.
        /// </summary>
        List<Staff> staffMembers = new List<Staff>();
        /// <summary>
        /// This and the header text hold the add-mode labels. OnEdit switches them to "Update
        /// Staff" and "Edit", and CancelEdit restores them.
        /// </summary>
        string addEditButtonText = "Add Staff";
        string addEditHeaderText = "Add";
        string bearer = string.Empty;

        /// <summary>
        /// Written by the AccountSearch component through two-way binding, together with
        /// toAccountId.
        /// </summary>
        private string toPlatformUserName { get; set; }

        /// <summary>
        /// Guid.Empty means no account has been chosen. OnSave refuses to continue in that state.
        /// </summary>
        private Guid toAccountId { get; set; }

        /// <summary>
        /// Chooses PATCH over POST in OnSave and controls whether the Cancel button is rendered.
        /// </summary>
        private bool isEdit = false;

        /// <summary>
        /// The row loop reuses the same sequence numbers for every row. That is valid because each
        /// row comes from the same call sites, and Blazor matches repeated rows by position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, "Staff | Admin")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "<br><br><br><br><br>");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "container-fluid");
            builder.AddMarkupContent(6, "<div class=\"row heading tiny-margin\"><div class=\"col-md-auto\"><h1 class=\" slide-down\">Staff Admin Panel</h1></div></div>");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "row");

            // Staff list
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "col-8");
            builder.AddAttribute(11, "style", "background-color: #000;");
            builder.AddMarkupContent(12, "<div class=\"row heading tiny-margin justify-content-center pt-3\"><div class=\"col-md-auto\"><h1 style=\"font-size: 20px;\" class=\" slide-down\">Staff List</h1></div></div>");

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "col-12");
            builder.OpenElement(15, "table");
            builder.AddAttribute(16, "class", "table table-dark table-hover");
            builder.AddMarkupContent(17, "<thead style=\"color: #fff; font-size: 20px; background-color: #333;\"><tr><th scope=\"col\">Name</th><th scope=\"col\">Description</th><th scope=\"col\">Logo</th><th scope=\"col\">Category</th><th scope=\"col\">Controls</th></tr></thead>");

            builder.OpenElement(18, "tbody");
            builder.AddAttribute(19, "class", "table-group-divider");
            foreach (var s in staffMembers)
            {
                builder.OpenElement(20, "tr");
                builder.AddAttribute(21, "class", "align-middle");
                builder.AddAttribute(22, "style", "color: #fff; border-block-color: #000; font-size: 18px; background-color: #555;");

                builder.OpenElement(23, "td");
                // Each row assumes s.Account is populated, since its username and picture are read
                // without a null check.
                builder.AddContent(24, s.Account.PlatformUsername);
                builder.CloseElement();

                builder.OpenElement(26, "td");
                builder.AddContent(27, s.Description);
                builder.CloseElement();

                builder.OpenElement(29, "td");
                // The image cell stays empty when the account has no picture URL, rather than
                // rendering a broken img tag.
                if (!string.IsNullOrEmpty(s.Account.ProfilePicURL))
                {
                    builder.OpenElement(30, "img");
                    builder.AddAttribute(31, "src", s.Account.ProfilePicURL);
                    builder.AddAttribute(32, "style", "height:50px");
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(34, "td");
                // The category cell shows the text returned by Utils.GetEnumDescription for the
                // enum value.
                builder.AddContent(35, Utils.GetEnumDescription(s.Category));
                builder.CloseElement();

                builder.OpenElement(37, "td");
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "row justify-content-start");

                builder.OpenElement(40, "button");
                builder.AddAttribute(41, "class", "btn btn-primary px-4 mx-1 rounded-5 col-auto");
                // A foreach variable is a fresh variable per iteration, so each lambda captures
                // its own row. Edit and Delete therefore act on the row they appear in.
                builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEdit(s)));
                builder.AddContent(43, "Edit");
                builder.CloseElement();

                builder.OpenElement(45, "button");
                builder.AddAttribute(46, "class", "btn btn-primary px-4 mx-1 rounded-5 col-auto");
                builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDelete(s)));
                builder.AddContent(48, "Delete");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Add / edit form
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "col-4");
            builder.AddAttribute(52, "style", "background-color: #222;");

            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "row heading tiny-margin justify-content-center pt-3");
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "col-md-auto");
            builder.OpenElement(57, "h1");
            builder.AddAttribute(58, "style", "font-size: 20px;");
            builder.AddAttribute(59, "class", " slide-down");
            builder.AddContent(60, addEditHeaderText);
            builder.AddContent(61, " Staff Member");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "row justify-content-start ps-3 pb-5");
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "col-12 py-1 px-3");
            builder.AddAttribute(67, "style", "background-color: #171717;");

            builder.OpenComponent<EditForm>(68);
            builder.AddComponentParameter(69, "Model", staffMembers);
            // OnSave runs only on a submit that passes validation. The Add/Update button below has
            // no type attribute, so inside a form it acts as a submit button.
            builder.AddComponentParameter(70, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, OnSave));
            builder.AddAttribute(71, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                formBuilder.OpenElement(72, "div");
                formBuilder.AddAttribute(73, "class", "row justify-content-start pt-3");
                formBuilder.AddMarkupContent(74, "<div class=\"col-2 pt-1\"><p>Account:</p></div>");
                formBuilder.OpenElement(75, "div");
                formBuilder.AddAttribute(76, "class", "col-10");
                // The account picker reports both the chosen name and the chosen id back into
                // toPlatformUserName and toAccountId, which OnEdit and CancelEdit also set
                // directly.
                formBuilder.OpenComponent<AccountSearch>(77);
                formBuilder.AddComponentParameter(78, "TextBoxClass", "form-control col-8 rounded-end");
                formBuilder.AddComponentParameter(79, "Value", toPlatformUserName);
                formBuilder.AddComponentParameter(80, "ValueChanged", EventCallback.Factory.Create<string>(this, value => toPlatformUserName = value));
                formBuilder.AddComponentParameter(81, "AccountId", toAccountId);
                formBuilder.AddComponentParameter(82, "AccountIdChanged", EventCallback.Factory.Create<Guid>(this, value => toAccountId = value));
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(83, "<br>");
                formBuilder.CloseElement();
                formBuilder.CloseElement();

                formBuilder.OpenElement(85, "div");
                formBuilder.AddAttribute(86, "class", "row justify-content-start");
                formBuilder.AddMarkupContent(87, "<div class=\"col-2 pt-1\"><p>Roles:</p></div>");
                formBuilder.OpenElement(88, "div");
                formBuilder.AddAttribute(89, "class", "col-10");
                formBuilder.OpenComponent<InputTextArea>(90);
                formBuilder.AddComponentParameter(91, "type", "text");
                formBuilder.AddComponentParameter(92, "class", "form-control");
                formBuilder.AddComponentParameter(93, "id", "");
                formBuilder.AddComponentParameter(94, "placeholder", "Staff Description");
                // Edits go straight into staffMember.Description, the same object OnSave sends.
                formBuilder.AddComponentParameter(95, "Value", staffMember.Description);
                formBuilder.AddComponentParameter(96, "ValueChanged", EventCallback.Factory.Create<string>(this, value => staffMember.Description = value));
                formBuilder.AddComponentParameter(97, "ValueExpression", (Expression<Func<string>>)(() => staffMember.Description));
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(98, "<br>");
                formBuilder.CloseElement();
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(99, "<br>");

                formBuilder.OpenElement(100, "div");
                formBuilder.AddAttribute(101, "class", "row justify-content-start");
                formBuilder.AddMarkupContent(102, "<div class=\"col-2 pt-1\"><p>Category:</p></div>");
                formBuilder.OpenElement(103, "div");
                formBuilder.AddAttribute(104, "class", "col-10");
                formBuilder.OpenComponent<InputSelect<StaffCategoryEnum>>(105);
                formBuilder.AddComponentParameter(106, "class", "form-select");
                formBuilder.AddComponentParameter(107, "id", "");
                // The selection is bound to staffMember.Category. InputSelect parses the selected
                // option's value string back into the enum.
                formBuilder.AddComponentParameter(108, "Value", staffMember.Category);
                formBuilder.AddComponentParameter(109, "ValueChanged", EventCallback.Factory.Create<StaffCategoryEnum>(this, value => staffMember.Category = value));
                formBuilder.AddComponentParameter(110, "ValueExpression", (Expression<Func<StaffCategoryEnum>>)(() => staffMember.Category));
                formBuilder.AddComponentParameter(111, "ChildContent", (RenderFragment)(optionBuilder =>
                {
                    // Produces one option per StaffCategoryEnum value, each labelled with the same
                    // description text the table uses.
                    foreach (var category in Enum.GetValues<StaffCategoryEnum>())
                    {
                        optionBuilder.OpenElement(112, "option");
                        optionBuilder.AddAttribute(113, "value", category);
                        optionBuilder.AddContent(114, Utils.GetEnumDescription(category));
                        optionBuilder.CloseElement();
                    }
                }));
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(115, "<br>");
                formBuilder.CloseElement();
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(116, "<br>");

                formBuilder.OpenElement(117, "div");
                formBuilder.AddAttribute(118, "class", "row justify-content-center");
                formBuilder.OpenElement(119, "button");
                formBuilder.AddAttribute(120, "class", "btn btn-primary px-4 mx-4 mb-5 rounded-5 col-auto");
                formBuilder.AddContent(121, addEditButtonText);
                formBuilder.CloseElement();
                // Cancel appears only in edit mode. Its type="button" keeps it from submitting the
                // form and triggering OnSave.
                if (isEdit)
                {
                    formBuilder.OpenElement(122, "button");
                    formBuilder.AddAttribute(123, "type", "button");
                    formBuilder.AddAttribute(123, "class", "btn btn-primary px-4 mx-4 mb-5 rounded-5 col-auto");
                    formBuilder.AddAttribute(124, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
                    formBuilder.AddContent(125, "Cancel");
                    formBuilder.CloseElement();
                }
                formBuilder.CloseElement();
            }));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds a new Staff from the row's four fields instead of editing the row object, so
        /// cancelling leaves the table untouched. It then seeds the account picker with the row's
        /// username and id and switches the labels to edit mode. The Id copied here is what the
        /// later PATCH uses to identify the record.
        /// </summary>
        private async void OnEdit(Staff staff)
        {
            isEdit = true;
            staffMember = new Staff { Id = staff.Id, Account = staff.Account, Category = staff.Category, Description = staff.Description };
            toPlatformUserName = staff.Account.PlatformUsername;
            toAccountId = staff.Account.Id;
            addEditButtonText = "Update Staff";
            addEditHeaderText = "Edit";
        }

        /// <summary>
        /// Returns the form to add mode with an empty record and no chosen account. Successful
        /// saves and deletes also call it to clear the form.
        /// </summary>
        private void CancelEdit()
        {
            isEdit = false;
            addEditButtonText = "Add Staff";
            addEditHeaderText = "Add";
            staffMember = new Staff();
            toPlatformUserName = string.Empty;
            toAccountId = Guid.Empty;
        }

        /// <summary>
        /// It returns void, and the click callback renders once this method reaches its first
        /// await. Later changes therefore appear only through the StateHasChanged inside
        /// RefreshStaffList.
        /// </summary>
        private async void OnDelete(Staff staff)
        {
            // window.confirm returns false when the user dismisses the dialog, and the method then
            // exits without touching any state.
            if (!await jsr.InvokeAsync<Boolean>("confirm", "Are you sure you want to delete the staff member '" + staff.Account.PlatformUsername + "'?"))
            {
                return;
            }

            // The row is held in staffMember so the exception alert below can name the account.
            staffMember = staff;
            try
            {
                var response = await Http.DeleteAsync($"staff/{staff.Id}");
                if (response.IsSuccessStatusCode)
                {
                    // Clearing the form here also discards any edit in progress, which may be the
                    // record that was just deleted.
                    CancelEdit();
                    await RefreshStaffList();
                    return;
                }
                else
                {
                    //Error
                    Console.WriteLine("Error: " + response.ReasonPhrase);
                    // The response body is appended to the alert so the server's error text
                    // reaches the user together with the status reason.
                    var result = await response.Content.ReadAsStringAsync();
                    await jsr.InvokeVoidAsync("alert", "There was a problem deleting the staff member.  Error: " + response.ReasonPhrase + ", " + result);
                    return;
                }
            }
            catch (Exception ex)
            {
                await jsr.InvokeVoidAsync("alert", "There was a problem deleting the staff member: '" + staffMember.Account.PlatformUsername + "'. " + ex.Message);
                return;
            }
        }

        /// <summary>
        /// Blazor renders once before this await completes, so the table first appears empty and
        /// fills in when the list arrives.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await RefreshStaffList();
        }

        /// <summary>
        /// GetFromJsonAsync throws on a non-success status, and nothing here catches it, so the
        /// exception propagates to the caller.
        /// </summary>
        private async Task RefreshStaffList()
        {
            var apiResponse = await Http.GetFromJsonAsync<List<Staff>>("staff");
            if (apiResponse != null)
            {
                staffMembers = apiResponse;
            }
            // The explicit render is needed because callers such as OnDelete run as void handlers,
            // whose automatic re-render has already happened before this point.
            StateHasChanged();
        }

        private async Task OnSave()
        {
            // toAccountId is Guid.Empty until an account is chosen in the picker or loaded by
            // OnEdit.
            if (toAccountId == Guid.Empty)
            {
                await jsr.InvokeVoidAsync("alert", "Please select a staff member.");
                return;
            }

            Account account = null;
            try
            {
                // The account is re-read by id so that staffMember.Account holds the server's
                // current record, not only the id reported by the picker. A null result or any
                // exception stops the save with an alert.
                account = await Http.GetFromJsonAsync<Account>($"account/{toAccountId}");
                if (account == null)
                {
                    await jsr.InvokeVoidAsync("alert", "Unable to read staff account details.");
                    return;
                }
            }
            catch (Exception ex)
            {
                await jsr.InvokeVoidAsync("alert", "There was a problem reading the staff account details. " + ex.Message);
                return;
            }

            staffMember.Account = account;

            // In edit mode the whole record is sent, including the Id copied in OnEdit, to the
            // same "staff" endpoint that adding posts to.
            if (isEdit)
            {
                try
                {
                    var response = await Http.PatchAsJsonAsync("staff", staffMember);
                    if (response.IsSuccessStatusCode)
                    {
                        // The form is reset before reloading so the refreshed table renders
                        // together with an empty add-mode form.
                        CancelEdit();
                        await RefreshStaffList();
                        return;
                    }
                    else
                    {
                        //Error
                        Console.WriteLine("Error: " + response.ReasonPhrase);
                        var result = await response.Content.ReadAsStringAsync();
                        await jsr.InvokeVoidAsync("alert", "There was a problem editing the staff member.  Error: " + response.ReasonPhrase + ", " + result);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    await jsr.InvokeVoidAsync("alert", "There was a problem editing the staff member: '" + staffMember.Account.PlatformUsername + "'. " + ex.Message);
                    return;
                }
            }
            else
            {
                try
                {
                    if (staffMember.Account == null)
                    {
                        await jsr.InvokeVoidAsync("alert", "Please select a staff member.");
                        return;
                    };
                    // Adding sends a record whose Id comes from a fresh Staff object, since
                    // CancelEdit never carries over a row's Id.
                    var response = await Http.PostAsJsonAsync("staff", staffMember);
                    if (response.IsSuccessStatusCode)
                    {
                        // CancelEdit below also replaces staffMember, so after a successful add
                        // the form always ends in add mode with no account selected.
                        staffMember = new Staff();
                        await RefreshStaffList();
                        CancelEdit();
                        return;
                    }
                    else
                    {
                        //Error
                        Console.WriteLine("Error: " + response.ReasonPhrase);
                        var result = await response.Content.ReadAsStringAsync();
                        await jsr.InvokeVoidAsync("alert", "There was a problem adding the staff member.  Error: " + response.ReasonPhrase + ", " + result);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    await jsr.InvokeVoidAsync("alert", "There was a problem adding the staff member: '" + staffMember.Account.PlatformUsername + "'. " + ex.Message);
                    return;
                }
            }
        }
    }
}
