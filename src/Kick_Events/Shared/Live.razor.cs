/*
 * Shows a "Live Now" banner for one Kick channel, with an embedded player, the stream title,
 * categories and a button that opens the channel, but only while the channel is live.
 * OnInitializedAsync fetches the channel's JSON from a configured API base address with the
 * channel name appended. It reads the livestream object's title, live flag and category names into
 * private fields. BuildRenderTree renders nothing until streamIsLive is true. The fetch runs once
 * at initialization, so a later change to channel does not fetch again.
 */
using Kick_Events.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Components.Forms;
using System.Text.Json;

namespace Kick_Events.Shared
{
    public class Live : ComponentBase
    {
        [Inject] private HttpClient Http { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        /// <summary>
        /// Supplies KickPlayerURL and KickChannelsAPI; the channel name is appended to each
        /// directly, so each value must end where the channel segment belongs.
        /// </summary>
        [Inject] private IConfiguration Configuration { get; set; }

        /// <summary>
        /// Falls back to this value when the parent passes no channel; it is appended to the player
        /// address, the API address and the watch link.
        /// </summary>
        [Parameter] public string channel { get; set; } = "examplechannel";

        private string streamTitle { get; set; } = string.Empty;
        private string streamCategory { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to false and becomes true only from the livestream's is_live field, so a failed
        /// or offline lookup renders nothing.
        /// </summary>
        private bool streamIsLive { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // All markup sits inside this check, so an offline or unreachable channel leaves the
            // component empty.
            if (streamIsLive)
            {
                builder.AddMarkupContent(0, "<br>\r\n\t<br>\r\n\t<br>\r\n\t<br>\r\n\t<br>");
                builder.AddMarkupContent(1, "<div class=\"container d-flex align-items-center justify-content-center text-center my-5\"><div class=\"row col-12\"><h1 class=\"mt-4\">Live Now</h1></div></div>");
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "container d-flex align-items-center justify-content-center my-5");
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "row col-12");
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "row medium-margin justify-content-start");
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "col-12 rounded-5");
                builder.AddAttribute(10, "style", "background-image: linear-gradient(rgba(0, 0, 0, 0.5), rgba(0, 0, 0, 0.5));");
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "row my-4");

                // embedded player
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "col-lg-3 col-sm-12 col-xs-12 col-md-3 col-auto mx-auto my-3 d-flex justify-content-center text-center");
                builder.OpenElement(15, "iframe");
                builder.AddAttribute(16, "class", "watch-competitor rounded");
                // The player source is the configured player base address with the channel name
                // appended.
                builder.AddAttribute(17, "src", Configuration["KickPlayerURL"] + channel);
                builder.AddAttribute(18, "width");
                builder.AddAttribute(19, "height");
                builder.AddAttribute(20, "frameborder", "0");
                builder.AddAttribute(21, "scrolling", "no");
                builder.AddAttribute(22, "allowfullscreen", "false");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(23, "\r\n\r\n\t\t\t\t\t\t");

                // stream details
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "col-lg-9 col-auto");
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "mx-3");
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "col-12 text-start");
                builder.OpenElement(30, "h1");
                builder.AddAttribute(31, "class", "short-hr-center fs-4");
                builder.AddContent(32, streamTitle);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(33, "\r\n\t\t\t\t\t\t\t\t");
                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "class", "subtle fs-6");
                builder.AddContent(36, "Playing: ");
                // Category names are joined with ", ", so categories named A and B display as
                // "Playing: A, B"; with no category data it shows "Playing: " and nothing after
                // it.
                builder.AddContent(37, streamCategory);
                builder.CloseElement();
                builder.AddMarkupContent(38, "\r\n\t\t\t\t\t\t\t\t<br>\r\n\t\t\t\t\t\t\t\t");
                builder.AddMarkupContent(39, "<div class=\"fs-6\">\r\n\t\t\t\t\t\t\t\t\tExample Network is currently live on Kick.com! Click below to navigate to the stream.\r\n\t\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t\t<br>\r\n\t\t\t\t\t\t\t\t\r\n\t\t\t\t\t\t\t\t");
                builder.OpenElement(40, "button");
                builder.AddAttribute(41, "class", "btn btn-primary px-4 rounded-5 mx-1 my-2 col-lg-auto col-12");
                // A plain string onclick is emitted as a browser-side handler. It runs in the page
                // rather than through the component and opens the channel's page in a new tab.
                builder.AddAttribute(42, "onclick", "window.open('https://kick.com/" + channel + "', '_blank');");
                builder.AddContent(43, "Watch Live");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Runs once per component instance. Each field below is checked for JSON null separately,
        /// so a null title or category list keeps its default while the other fields still apply.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                // Any HTTP failure or missing field throws and is caught below; streamIsLive stays
                // false, so no banner renders.
                var streamResult = await Http.GetStringAsync(Configuration["KickChannelsAPI"] + channel);

                // parse json
                var streamJson = JsonDocument.Parse(streamResult);

                // check if livestream is not null or empty
                if (streamJson.RootElement.GetProperty("livestream").ValueKind != JsonValueKind.Null)
                {
                    // GetProperty throws KeyNotFoundException when the field is absent; the catch
                    // below turns that into a log line and an empty render.
                    if (streamJson.RootElement.GetProperty("livestream").GetProperty("session_title").ValueKind != JsonValueKind.Null)
                    {
                        streamTitle = streamJson.RootElement.GetProperty("livestream").GetProperty("session_title").GetString();
                    }

                    if (streamJson.RootElement.GetProperty("livestream").GetProperty("is_live").ValueKind != JsonValueKind.Null)
                    {
                        // GetBoolean throws unless the value is JSON true or false; a non-boolean
                        // here also ends in the catch with streamIsLive still false.
                        streamIsLive = streamJson.RootElement.GetProperty("livestream").GetProperty("is_live").GetBoolean();
                    }
                
                    if (streamJson.RootElement.GetProperty("livestream").GetProperty("categories").ValueKind != JsonValueKind.Null)
                    {
                        // Expects an array of objects that each carry a string name; a non-array
                        // value or an element without name throws into the catch.
                        List<string> categories = streamJson.RootElement.GetProperty("livestream").GetProperty("categories").EnumerateArray().Select(x => x.GetProperty("name").GetString()).ToList();
                        streamCategory = String.Join(", ", categories);
                    }
                }
                else
                {
                    // A null livestream means the channel is offline, so the banner is not
                    // rendered.
                    streamIsLive = false;
                }
            }
            catch (Exception)
            {
                // The exception itself is discarded; only this fixed message is written, and
                // fields set before the failure keep their values.
                Console.WriteLine("Unable to get the channel's livestream.");
            }
        }
    }
}
