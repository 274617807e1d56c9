/*
 * Builds the Mall Cops tournament rules page at /CopsRules with the same layout as the Kill
 * Confirmed page: a title, one container div holding a fixed HTML block, and the Rules component
 * placed after that block inside the container. The fixed block lists a required loadout as a
 * table, followed by attachment and stimulant sections. Nothing here reads state or parameters, so
 * the output changes between renders only through Rules.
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
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components.Web;
using System.Net.NetworkInformation;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.ComponentModel.DataAnnotations;

#pragma warning disable 1591

namespace Kick_Events.Pages.Rules
{
    /// <summary>
    /// Registers /CopsRules as the path that renders this component as a page; the embedded Rules
    /// component's own /Rules route plays no part when it is nested here.
    /// </summary>
    [Route("/CopsRules")]
    public class CopsRules : ComponentBase
    {
        /// <summary>
        /// Frames are appended in call order. Sequence numbers 0 to 8 follow the same layout as the
        /// Kill Confirmed page, which keeps each numbered call tied to one fixed position in the
        /// tree.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
            __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                // This is the browser tab text. It is separate from the heading inside the markup
                // below, so renaming the page means editing both.
                __builder2.AddContent(2, "Mall Cops Rules");
            }
            ));
            __builder.CloseComponent();
            // Whitespace only, between the title component and the container.
            __builder.AddMarkupContent(3, "\r\n\r\n\r\n\r\n");
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "container");
            __builder.AddMarkupContent(6, "<br><br><br>\r\n\r\n\t");
            // A single raw HTML frame holds every rule section. Table rows use inline colours and
            // colspan attributes that the browser applies directly, because the renderer does not
            // parse this string into elements. Adding a loadout row means editing this verbatim
            // string, where every double quote is written twice.
            __builder.AddMarkupContent(7, @"<div id=""careers"" class=""large-margin""><a href=""careers""></a>
		<div class=""row heading tiny-margin""><div class=""col-md-auto""><h1 class="" slide-down"">
					MALL <span class=""colored-cops"">COPS</span></h1></div>
			<div class=""col""><hr class="" extend hr-cops""></div></div>
		<div class=""row medium-margin""><div class=""col-md-11""><h2 class=""short-hr-left"">RULES</h2>
				<p>
					The rules for the Mall Cops Tournament are seperated into cetegories below. Please review each
					category.
				</p><br><br></div>
			<div class=""row medium-margin justify-content-center""><div class=""col-md-12""><div class=""job-card-cops""><h3 class="" slide-down"">REQUIRED <span class=""colored-cops"">LOADOUT</span></h3>
						<p>
							The required loadout for all participants is outlined below. You may not use other items. You may add any attachments you like to your shotguns as long as the rules below are followed.
						</p>
						<div class=""col-12""><table class=""table table-striped""><thead><tr style=""color: #fff;""><th scope=""col"">Name</th>
										<th scope=""col"">Slot</th></tr></thead>
								<tbody><tr><td style=""color: #999;"" scope=""row"">Any 12 Gaugue Shotgun</td>
										<td style=""color: #999;"" colspan=""2"">Primary Weapon</td></tr>
									<tr><td style=""color: #999;"" scope=""row"">None</td>
										<td style=""color: #999;"" colspan=""2"">Secondary Weapon</td></tr>
									<tr><td style=""color: #999;"" scope=""row"">Glock 17</td>
										<td style=""color: #999;"" colspan=""2"">Pistol</td></tr>
									<tr><td style=""color: #999;"" scope=""row"">Ops-Core FAST MT</td>
										<td style=""color: #999;"" colspan=""2"">Helmet</td></tr>
									<tr><td style=""color: #999;"" scope=""row"">Korund-VMs</td>
										<td style=""color: #999;"" colspan=""2"">Body Armor</td></tr>
									<tr><td style=""color: #999;"" scope=""row"">Any</td>
										<td style=""color: #999;"" colspan=""2"">Face Cover</td></tr>
									<tr><td style=""color: #999;"" scope=""row"">Any</td>
										<td style=""color: #999;"" colspan=""2"">Earpiece</td></tr>
									<tr><td style=""color: #999;"" scope=""row"">Any</td>
										<td style=""color: #999;"" colspan=""2"">Tactical Rig</td></tr>
									<tr><td style=""color: #999;"" scope=""row"">Any</td>
										<td style=""color: #999;"" colspan=""2"">Backpack</td></tr></tbody></table></div></div></div>

				<div class=""col""><hr class="" extend hr-cops""></div>

				
				<div class=""col-md-12""><div class=""job-card-cops""><h3 class="" slide-down"">RESTRICTED <span class=""colored-cops"">ATTACHMENTS</span></h3>
						<p>
							To establish a balanced and equitable gaming environment, we have implemented limitations on thermal sights and UBGLs. This guarantees that all PMCs must depend on their expertise and abilities to identify and eliminate potential dangers. Participants will not be permitted to rely on an attachment to perform this task for them.
						</p></div></div>

				<div class=""col""><hr class="" extend hr-cops""></div>

				<div class=""col""><hr class="" extend hr-cops""></div>

				
				<div class=""col-md-12""><div class=""job-card-cops""><h3 class="" slide-down"">STIMULANT <span class=""colored-cops"">RULES</span></h3>
						<p>
							To uphold the integrity of the tournament, we have implemented restrictions on the
							consumption of stimulants by players. The list of approved stimulants is limited to
							those specified below, and there are restrictions in place to ensure that players still
							face the effects of stamina depletion, the need to use medkits, and are motivated to
							play in a more realistic and conservative manner. Please refer to the approved
							stimulants and their corresponding limitations outlined below for more information.
							Players may take stimulants off of bodies without restriction.
							<br><br>
							Morphine has no limit on uses.
							<br>
							Competitors can only carry a total of 2 Propital/Blue Blood.
							<br>
							Competitors can only carry a total of 1 ETG stim.
							<br>
							Competitors can only carry a total of 1 Zagustin stim.
							<br>
							Competitors can only carry a total of 1 SJ6 stim.
							<br>
							No Bastion Class 6 Plate.
						</p></div></div></div></div></div>

	");
            // Rules renders last inside the container, after all static sections, and this page
            // passes it no parameters.
            __builder.OpenComponent<Kick_Events.Pages.Rules.Rules>(8);
            __builder.CloseComponent();
            // Closes the div opened at sequence 4; the open and close calls must balance so that
            // later frames are not nested inside it.
            __builder.CloseElement();
        }
    }
}
#pragma warning restore 1591
