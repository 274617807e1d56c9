/*
 * Admin-only page that lists tags from the "tag" endpoint and lets an admin add, edit and delete
 * them, with the markup built by hand through a RenderTreeBuilder. The left column renders the
 * tags list as a table, and the right column renders an EditForm bound to the tag field. OnEdit
 * and CancelEdit switch the shared state (tag, isEdit, the button and header texts) between edit
 * and add mode. OnSave sends a PATCH or a POST depending on isEdit, and OnDelete sends a DELETE.
 * After any successful change, RefreshTagsList reloads the list, sorts it and re-renders;
 * OnInitializedAsync performs the first load.
 */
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

namespace Kick_Events.Pages.Admin_Pages;

/// <summary>
/// Only users in the Admin role can reach this component, which is mapped to /Admin/Tags.
/// </summary>
[Authorize(Roles = "Admin")]
[Route("/Admin/Tags")]
public class TagsAdmin : ComponentBase
{
    [Inject] private IConfiguration Configuration { get; set; }
    [Inject] CustomAuthenticationStateProvider authStateProvider { get; set; }
    [Inject] HttpClient Http { get; set; }
    [Inject] IJSRuntime jsr { get; set; }
    [Inject] NavigationManager? NavigationManager { get; set; }

    /// <summary>
    /// This is the form's model. It is either a fresh Tag in add mode or the very instance held in
    /// tags in edit mode. CancelEdit and a successful add replace it.
    /// </summary>
    private Tag tag = new Tag();
    /// <summary>
    /// Filled only by RefreshTagsList, sorted by Name. If the server returns null or the request
    /// fails, the previous contents stay, so on the first load it remains empty.
    /// </summary>
    private List<Tag> tags = new List<Tag>();

    /// <summary>
    /// OnEdit and CancelEdit switch these two texts together; they label the submit button and the
    /// form header.
    /// </summary>
    private string addEditButtonText = "Add Tag";
    private string addEditHeaderText = "ADD";

    private string bearer = string.Empty;

    /// <summary>
    /// Decides whether OnSave sends a PATCH or a POST, and whether the Cancel button is rendered.
    /// </summary>
    private bool isEdit = false;

    /// <summary>
    /// Sequence numbers are fixed literals tied to their place in the code, not counters. Every row
    /// of the loop reuses 20 to 40, so the renderer's diff matches rows by their order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Tags | Admin")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n<br>\r\n<br>\r\n<br>\r\n\r\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "container-fluid");
        builder.AddMarkupContent(6, "<div class=\"row heading tiny-margin\"><div class=\"col-md-auto\"><h1 class=\" slide-down\">Tags Admin Panel</h1></div></div>\r\n\r\n\t");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "row");

        // Tag list
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "col-8");
        builder.AddAttribute(11, "style", "background-color: #000;");
        builder.AddMarkupContent(12, "<div class=\"row heading tiny-margin justify-content-center pt-3\"><div class=\"col-md-auto\"><h1 style=\"font-size: 20px;\" class=\" slide-down\">Tags List</h1></div></div>\r\n\r\n\t\t\t\r\n\t\t\t");

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "col-12");
        builder.OpenElement(15, "table");
        builder.AddAttribute(16, "class", "table table-dark table-hover");
        builder.AddMarkupContent(17, "<thead style=\"color: #fff; font-size: 20px; background-color: #333;\"><tr><th scope=\"col\">Tag Name</th>\r\n\t\t\t\t\t\t\t<th scope=\"col\">Type</th>\r\n\t\t\t\t\t\t\t<th scope=\"col\">Controls</th></tr></thead>\r\n\r\n\t\t\t\t\t");

        builder.OpenElement(18, "tbody");
        builder.AddAttribute(19, "class", "table-group-divider");
        // The foreach variable is a fresh variable on each pass, so each row's Edit and Delete
        // lambdas capture that row's own tag.
        foreach (var t in tags)
        {
            builder.OpenElement(20, "tr");
            builder.AddAttribute(21, "class", "align-middle");
            builder.AddAttribute(22, "style", "color: #fff; border-block-color: #000; font-size: 18px; background-color: #555;");

            builder.OpenElement(23, "td");
            builder.AddContent(24, t.Name);
            builder.CloseElement();
            builder.AddMarkupContent(25, "\r\n\t\t\t\t\t\t\t\t");

            builder.OpenElement(26, "td");
            builder.AddContent(27, t.TagType);
            builder.CloseElement();
            builder.AddMarkupContent(28, "\r\n\t\t\t\t\t\t\t\t");

            builder.OpenElement(29, "td");
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "row justify-content-start");

            builder.OpenElement(32, "button");
            builder.AddAttribute(33, "class", "btn btn-primary px-4 mx-1 my-1 rounded-5 col-auto");
            // Passes the row's instance itself, not a copy, so typing in the form changes the
            // table row directly.
            builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEdit(t)));
            builder.AddContent(35, "Edit");
            builder.CloseElement();
            builder.AddMarkupContent(36, "\r\n\t\t\t\t\t\t\t\t\t\t");

            builder.OpenElement(37, "button");
            builder.AddAttribute(38, "class", "btn btn-red px-4 mx-1 my-1 rounded-5 col-auto");
            builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDelete(t)));
            builder.AddContent(40, "Delete");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        // These close tbody, table, the col-12 div and the col-8 div, in reverse order of opening.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(41, "\r\n\r\n\r\n\t\t\r\n\t\t");

        // Add / edit form
        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "col-4");
        builder.AddAttribute(44, "style", "background-color: #222;");

        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "row heading tiny-margin justify-content-center pt-3");
        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "col-md-auto");
        builder.OpenElement(49, "h1");
        builder.AddAttribute(50, "style", "font-size: 20px;");
        builder.AddAttribute(51, "class", " slide-down");
        // This renders as "ADD TAG" or "EDIT TAG" with the span that follows.
        builder.AddContent(52, addEditHeaderText);
        builder.AddContent(53, " ");
        builder.AddMarkupContent(54, "<span class=\"colored\">TAG</span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(55, "\r\n\r\n\r\n\r\n\t\t\t\r\n\t\t\t");

        builder.OpenElement(56, "div");
        builder.AddAttribute(57, "class", "row justify-content-start ps-3 pb-5");
        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "class", "col-12 py-1 px-3");
        builder.AddAttribute(60, "style", "background-color: #171717;");

        // OnSave runs only when the DataAnnotationsValidator inside the form reports no errors.
        // Because tag is reassigned on mode changes, the next render hands the form a new model.
        builder.OpenComponent<EditForm>(61);
        builder.AddComponentParameter(62, "Model", tag);
        builder.AddComponentParameter(63, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, OnSave));
        builder.AddAttribute(64, "ChildContent", (RenderFragment<EditContext>)(context => form =>
        {
            form.OpenComponent<DataAnnotationsValidator>(65);
            form.CloseComponent();
            form.AddMarkupContent(66, "\r\n\t\t\t\t\t\t");
            form.OpenComponent<ValidationSummary>(67);
            form.CloseComponent();
            form.AddMarkupContent(68, "\r\n\r\n\t\t\t\t\t\t");

            // Tag name
            form.OpenElement(69, "div");
            form.AddAttribute(70, "class", "row justify-content-start pt-3");
            form.AddMarkupContent(71, "<div class=\"col-2 pt-1\"><p>Tag Name:</p></div>\r\n\r\n\t\t\t\t\t\t\t");
            form.OpenElement(72, "div");
            form.AddAttribute(73, "class", "col-10");
            form.OpenComponent<InputText>(74);
            form.AddComponentParameter(75, "type", "text");
            form.AddComponentParameter(76, "class", "form-control");
            form.AddComponentParameter(77, "id", "");
            form.AddComponentParameter(78, "placeholder", "Tag Name");
            // Value, ValueChanged and ValueExpression are the three parameters a two-way binding
            // expands to. ValueExpression lets validation messages find the tag.Name field.
            form.AddComponentParameter(79, "Value", tag.Name);
            form.AddComponentParameter(80, "ValueChanged", EventCallback.Factory.Create<string>(this, value => tag.Name = value));
            form.AddComponentParameter(81, "ValueExpression", (Expression<Func<string>>)(() => tag.Name));
            form.CloseComponent();
            form.AddMarkupContent(82, "\r\n\t\t\t\t\t\t\t\t<br>");
            form.CloseElement();
            form.CloseElement();
            form.AddMarkupContent(83, "\r\n\r\n\t\t\t\t\t\t<br>\r\n\r\n\t\t\t\t\t\t");

            // Tag type
            form.OpenElement(84, "div");
            form.AddAttribute(85, "class", "row justify-content-start pt-3");
            form.AddMarkupContent(86, "<div class=\"col-2 pt-1\"><p>Tag Type:</p></div>\r\n\r\n\t\t\t\t\t\t\t");
            form.OpenElement(87, "div");
            form.AddAttribute(88, "class", "col-10");
            // This is a plain select rather than an input component, so changes bypass the
            // EditContext and reach the model only through OnTagTypeChanged.
            form.OpenElement(89, "select");
            form.AddAttribute(90, "class", "form-select");
            // The option whose value matches the text of tag.TagType is shown as selected ("Game"
            // or "Event").
            form.AddAttribute(91, "value", tag.TagType);
            form.AddAttribute(92, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnTagTypeChanged));
            form.OpenElement(93, "option");
            form.AddAttribute(94, "value", "Game");
            form.AddContent(95, "Game Tag");
            form.CloseElement();
            form.AddMarkupContent(96, "\r\n\t\t\t\t\t\t\t\t\t");
            form.OpenElement(97, "option");
            form.AddAttribute(98, "value", "Event");
            form.AddContent(99, "Event Tag");
            form.CloseElement();
            form.CloseElement();
            form.AddMarkupContent(100, "\r\n\t\t\t\t\t\t\t\t<br>");
            form.CloseElement();
            form.CloseElement();
            form.AddMarkupContent(101, "\r\n\r\n\t\t\t\t\t\t\r\n\t\t\t\t\t\t");

            // Buttons
            form.OpenElement(102, "div");
            form.AddAttribute(103, "class", "row justify-content-center");
            // With no type attribute, a button inside a form submits it, which runs validation and
            // then OnValidSubmit.
            form.OpenElement(104, "button");
            form.AddAttribute(105, "class", "btn btn-primary px-4 mx-1 my-1 rounded-5 col-auto");
            form.AddContent(106, addEditButtonText);
            form.CloseElement();
            if (isEdit)
            {
                form.OpenElement(107, "button");
                // The type "button" keeps Cancel from submitting the form.
                form.AddAttribute(108, "type", "button");
                form.AddAttribute(108, "class", "btn btn-red px-4 mx-1 my-1 rounded-5 col-auto");
                // Cancel needs its own onclick to leave edit mode without saving. The list is loaded
                // again, so the rows drop the unsaved edits the form wrote into them.
                form.AddAttribute(109, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => { CancelEdit(); await RefreshTagsList(); }));
                form.AddContent(110, "Cancel");
                form.CloseElement();
            }
            form.CloseElement();
        }));
        builder.CloseComponent();

        // These close, in order, the two inner wrapper divs, the col-4 div, the row div and the
        // container-fluid div.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The form edits the same object that sits in tags, so typed changes show in the table before
    /// saving. The list is only reloaded from the server after a successful save or delete, or a Cancel.
    /// </summary>
    private void OnEdit(Tag tag)
    {
        // No explicit re-render is needed here: a callback created with this as receiver
        // re-renders the component after the handler returns.
        isEdit = true;
        this.tag = tag;
        addEditButtonText = "Update Tag";
        addEditHeaderText = "EDIT";
    }

    private void CancelEdit()
    {
        // This only resets state. It neither reloads nor re-renders by itself, so callers follow
        // it with RefreshTagsList.
        isEdit = false;
        addEditButtonText = "Add Tag";
        addEditHeaderText = "ADD";
        // A new instance detaches the form from whichever row it was editing.
        tag = new Tag();
    }

    /// <summary>
    /// The click lambda calls this without awaiting it, so the click's automatic re-render happens
    /// before the awaited work below finishes. RefreshTagsList's own StateHasChanged call is what
    /// shows the result.
    /// </summary>
    private async void OnDelete(Tag tag)
    {
        // Asks through the browser's confirm dialog. A false answer returns before any state or
        // server change.
        if (!await jsr.InvokeAsync<bool>("confirm", $"Are you sure you want to delete the tag '{tag.Name}'?"))
        {
            return;
        }

        // Points the form at the tag being deleted. On success, CancelEdit replaces it with a
        // fresh Tag and returns to add mode.
        this.tag = tag;

        try
        {
            // The relative URL resolves against the HttpClient's base address, e.g. tag/7 for a
            // tag whose Id is 7.
            var response = await Http.DeleteAsync($"tag/{tag.Id}");
            if (response.IsSuccessStatusCode)
            {
                CancelEdit();
                await RefreshTagsList();
            }
            else
            {
                // Log the status code and reason phrase
                Console.WriteLine("Error: " + response.ReasonPhrase);

                // The body is read so the alert can show the server's own message alongside the
                // reason phrase.
                var errorResponseContent = await response.Content.ReadAsStringAsync();

                await jsr.InvokeVoidAsync("alert", $"There was a problem deleting the tag.  Error: {response.ReasonPhrase}, {errorResponseContent}");
            }

        }
        catch (Exception ex)
        {
            // This catches failures of the request itself, such as an unreachable server, as well
            // as errors thrown by the interop calls inside the try.
            await jsr.InvokeVoidAsync("alert", "There was a problem deleting the tag. " + ex.Message);
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // The first render can run before this await completes, so the table starts empty and
        // fills when the list arrives.
        await RefreshTagsList();
    }

    private async Task OnSave()
    {
        try
        {
            if (isEdit)
            {
                // Sends the whole tag object to the same "tag" path. The server is expected to
                // identify the record from the tag's own data.
                var response = await Http.PatchAsJsonAsync($"tag", tag);
                if (response.IsSuccessStatusCode)
                {
                    // A successful update leaves edit mode and restores the add texts before
                    // reloading, so the server's copy replaces the edited instance.
                    CancelEdit();
                    await RefreshTagsList();
                }
                else
                {
                    // Log the status code and reason phrase
                    Console.WriteLine("Error: " + response.ReasonPhrase);

                    var errorResponseContent = await response.Content.ReadAsStringAsync();

                    await jsr.InvokeVoidAsync("alert", $"There was a problem editing the tag.  Error: {response.ReasonPhrase}, {errorResponseContent}");
                }
            }
            else
            {
                var response = await Http.PostAsJsonAsync($"tag", tag);
                if (response.IsSuccessStatusCode)
                {
                    // In add mode, isEdit and the texts are already in their add state, so only
                    // the model needs replacing to clear the form.
                    tag = new Tag();
                    await RefreshTagsList();
                }
                else
                {
                    // Log the status code and reason phrase
                    Console.WriteLine("Error: " + response.ReasonPhrase);

                    var errorResponseContent = await response.Content.ReadAsStringAsync();

                    await jsr.InvokeVoidAsync("alert", $"There was a problem adding the tag.  Error: {response.ReasonPhrase}, {errorResponseContent}");
                }
            }

        }
        catch (Exception ex)
        {
            await jsr.InvokeVoidAsync("alert", "There was a problem saving the tag. " + ex.Message);
        }
    }

    private async Task RefreshTagsList()
    {
        try
        {
            // GetFromJsonAsync throws on a non-success status, which lands in the catch. A JSON
            // null body yields null, and tags is then left as it was.
            List<Tag>? taglist = await Http.GetFromJsonAsync<List<Tag>>($"tag");
            if (taglist != null)
            {
                // Sorts ascending by Name with the default string comparer; for example "Zelda"
                // and "Apex" end up as Apex, then Zelda.
                tags = taglist.OrderBy(x => x.Name).ToList();
            }

            // Required because this method also finishes after an event callback has already
            // re-rendered, as in OnDelete, and the new list would otherwise not appear.
            StateHasChanged();
        }
        catch (Exception ex)
        {
            await jsr.InvokeVoidAsync("alert", "There was a problem getting the tags. " + ex.Message);
        }
    }

    private void OnTagTypeChanged(ChangeEventArgs e)
    {
        // The return value of TryParse is ignored, and result is written to tag.TagType whether or
        // not parsing succeeded.
        TagType.TryParse(e.Value!.ToString(), out TagType result);
        tag.TagType = result;
    }
}
