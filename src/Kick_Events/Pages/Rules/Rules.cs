/*
 * Shows one event's summary and rules. The event id comes from the eventid query value,
 * OnParametersSetAsync fetches that event as JSON over HTTP, and the result is stored in
 * EventInfo. The render tree passes EventInfo to EventPanel and EventRules as their Event
 * parameter. Until the fetch completes, both components receive an empty Event; if the response
 * body is null, they get a fresh empty Event and the user sees an alert.
 */
using System.Net.Http;
using System.Net.Http.Json;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;
using System.Text.Json;
using System.ComponentModel.Design;
using Microsoft.AspNetCore.SignalR.Client;
using Polly;
using Polly.Extensions.Http;
using Polly.Retry;
using Microsoft.AspNetCore.Components.QuickGrid;
using System.Reflection;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components.Web;
using System.Net.NetworkInformation;
using System.IdentityModel.Tokens.Jwt;
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;

#pragma warning disable 1591

namespace Kick_Events.Pages.Rules
{
    [Route("/Rules")]
    public class Rules : ComponentBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "container");
            __builder.AddMarkupContent(2, "<br><br><br><br><br>\r\n\t");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "row medium-margin justify-content-center");
            __builder.OpenComponent<Kick_Events.Shared.EventPanel>(5);
            __builder.AddComponentParameter(6, "Event", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<KickEventsDataTier.Models.Event>(EventInfo));
            __builder.CloseComponent();
            __builder.AddMarkupContent(7, "\r\n\r\n\t\t");
            __builder.OpenComponent<Kick_Events.Shared.EventRules>(8);
            __builder.AddComponentParameter(9, "Event", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<KickEventsDataTier.Models.Event>(EventInfo));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(10, "\r\n\r\n<br>\r\n<br>\r\n<br>\r\n<br>");
        }
        #nullable enable
        [global::Microsoft.AspNetCore.Components.Inject]
        private HttpClient Http { get; set; } = null!;
        #nullable enable
        [global::Microsoft.AspNetCore.Components.Inject]
        private IJSRuntime JSR { get; set; } = null!;
        /// <summary>
        /// Starts as an empty Event so the first render, which can run before the fetch finishes,
        /// passes a non-null value to both child components.
        /// </summary>
        private global::KickEventsDataTier.Models.Event EventInfo = (new global::KickEventsDataTier.Models.Event())!;
        /// <summary>
        /// Filled from the query-string key eventid; when the URL's eventid changes, parameters are
        /// set again and OnParametersSetAsync refetches.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.SupplyParameterFromQueryAttribute]
        [global::Microsoft.AspNetCore.Components.ParameterAttribute]
        public Guid eventid { get; set; }
        protected override async Task OnParametersSetAsync()
        {
            // The relative path is resolved against the HttpClient's base address. A non-success
            // status makes GetFromJsonAsync throw rather than reach the else branch, which handles
            // only a body that deserializes to null.
            if (await Http.GetFromJsonAsync<Event>($"Event/{eventid}") is Event individualEvent)
            {
                EventInfo = individualEvent;
            }
            else
            {
                EventInfo = new Event();
                // EventInfo is reset before the alert is awaited, so the empty event is already in
                // place while the dialog is open.
                await JSR.InvokeVoidAsync("alert", "Event was not found.");
            }
        }
    }
}
#pragma warning restore 1591
