/*
 * Builds a hand-written Blazor page where the user types SQL text into a text area and sends it
 * with a button. runQuery posts the text as JSON to the "utilities/runsql" endpoint and stores the
 * response body in results. The next render shows that body in a fixed-size scrolling panel. A
 * failed status also raises a browser alert.
 */
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Linq.Expressions;
using System.Net.Http.Json;

namespace Kick_Events.Pages.Admin_Pages
{
    /// <summary>
    /// The page is served at this path. Every element is built in BuildRenderTree rather than from
    /// a .razor template.
    /// </summary>
    [Route("/Admin/SQLManagement")]
    public class SQLAdmin : ComponentBase
    {
        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        [Inject]
        AuthenticationStateProvider AuthenticationStateProvider { get; set; }

        [Inject]
        private HttpClient Http { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        CustomAuthenticationStateProvider authStateProvider { get; set; }

        /// <summary>
        /// Two-way bound to the text area below. It starts empty, so pressing Send before typing
        /// posts an empty JSON string.
        /// </summary>
        string Query = string.Empty;
        /// <summary>
        /// Filled only by runQuery. It is rendered through a MarkupString cast, so the body is
        /// inserted as markup rather than as escaped text.
        /// </summary>
        string results = string.Empty;
        bool SubmitDisabled;

        /// <summary>
        /// The integer passed to each builder call is a sequence number that Blazor uses to match
        /// call sites between renders. Each must stay fixed and unique to its call site, so
        /// renumbering or reusing them changes how updates are diffed.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container-fluid");
            builder.AddMarkupContent(2, "<br><br><br>");
            builder.AddMarkupContent(3, "<div class=\"row heading tiny-margin\"><div class=\"col-md-auto\"><h1 class=\" slide-down\">SQL <span class=\"colored\">MAINTENANCE</span></h1></div><div class=\"col\"><hr class=\" extend hr-base\"></div></div>");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "row");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "col-12");
            builder.AddAttribute(8, "style", "background-color: #000;");
            builder.AddMarkupContent(9, "<div class=\"row heading tiny-margin justify-content-center pt-3\"><div class=\"col-md-auto\"><h1 style=\"font-size: 20px;\" class=\" slide-down\">EXECUTE <span class=\"colored\">SQL</span></h1></div></div>");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "col-12 px-5 pb-5");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "card");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "card-body");
            builder.AddMarkupContent(16, "<p class=\"card-text pt-4\" style=\"color:#000000;\">Query:</p>");

            // These three parameters form the @bind-Value expansion: Value pushes Query in,
            // ValueChanged writes edits back, and ValueExpression identifies the bound field,
            // which InputTextArea requires.
            builder.OpenComponent<InputTextArea>(17);
            builder.AddComponentParameter(18, "class", "form-control");
            builder.AddComponentParameter(19, "rows", "2");
            builder.AddComponentParameter(20, "Value", Query);
            builder.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Query = value));
            builder.AddComponentParameter(22, "ValueExpression", (Expression<Func<string>>)(() => Query));
            builder.CloseComponent();

            builder.OpenElement(24, "button");
            // Creating the callback with this as receiver makes the component re-render after
            // runQuery's returned task completes.
            builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, runQuery));
            builder.AddAttribute(26, "class", "btn btn-success mt-3");
            builder.AddContent(27, "Send");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(28, "<br>");
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "style", "color:#FFFFFF; overflow:scroll; width:1024px; height: 400px;");
            builder.AddMarkupContent(31, "Results:<br>");
            builder.AddContent(32, (MarkupString)results);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private async Task runQuery()
        {
            SubmitDisabled = true;
            StateHasChanged();
            // The string is serialized as a JSON string literal, so SELECT 1 is sent as "SELECT 1"
            // with quotes and escaping.
            var response = await Http.PostAsJsonAsync("utilities/runsql", Query);
            // The body is stored before the status check, so on a failed request the panel still
            // shows the error response body alongside the alert.
            results = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                results = await response.Content.ReadAsStringAsync();
            }
            else
            {
                await JSRuntime.InvokeVoidAsync("alert", "Error running query");
            }
            SubmitDisabled = false;

            // Forces a render with the new results and the cleared SubmitDisabled flag rather than
            // relying only on the callback's automatic re-render.
            StateHasChanged();
        }
    }
}
