/*
 * Builds the Kill Confirmed tournament rules page served at /ConfirmedRules. BuildRenderTree sets
 * the browser title, opens one container div and fills it with a fixed HTML block listing the rule
 * categories. It then places the Rules component inside the same div before closing it. The class
 * holds no fields and takes no parameters, so every render produces the same frames here; content
 * that depends on data comes only from Rules, which loads event details on its own. The open and
 * close calls must stay paired in this order for the tree to be well formed.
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
using System.Linq;
using System.Security.Claims;
using System.ComponentModel.DataAnnotations;

#pragma warning disable 1591

namespace Kick_Events.Pages.Rules
{
    /// <summary>
    /// Makes this component reachable by navigating to /ConfirmedRules; route matching ignores
    /// case, so /confirmedrules reaches it too.
    /// </summary>
    [Route("/ConfirmedRules")]
    public class ConfirmedRules : ComponentBase
    {
        /// <summary>
        /// Describes the page as a flat sequence of frames, one per call. The integer first
        /// argument is the sequence number that diffing uses to match frames between renders, so
        /// each call's number must stay constant and the numbers must rise in source order.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // PageTitle takes its text as a ChildContent fragment rather than a plain string
            // parameter, which is why a lambda with its own builder is passed below.
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
            // The cast turns the lambda into the RenderFragment delegate that the ChildContent
            // parameter expects; the inner builder continues the numbering at 2.
            __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(2, "Kill Confirmed Rules");
            }
            ));
            // Ends the title component's frame; everything added after this belongs to the page
            // body, not to the title.
            __builder.CloseComponent();
            // Only line breaks, rendered as whitespace text between the title and the container.
            __builder.AddMarkupContent(3, "\r\n\r\n\r\n\r\n");
            // Opens the outer container div; it stays open until the final CloseElement so that
            // both the rules markup and the Rules component become its children.
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "container");
            // Line breaks push the heading down below whatever sits above the page.
            __builder.AddMarkupContent(6, "<br><br><br>\r\n\r\n\t");
            // The whole rules text is one markup frame. The renderer inserts it as raw HTML and
            // treats it as a single unit, so editing the text does not disturb the other sequence
            // numbers. No Blazor event handling or binding works inside it: the button's onclick
            // is a plain browser attribute that sends the window to an external spreadsheet, not a
            // C# handler. The string is verbatim, so each double quote inside it is written twice.
            __builder.AddMarkupContent(7, @"<div id=""careers"" class=""large-margin""><a href=""careers""></a>
		<div class=""row heading tiny-margin""><div class=""col-md-auto""><h1 class="" slide-down"">
					KILL <span class=""colored-takedown"">CONFIRMED</span></h1></div>
			<div class=""col""><hr class="" extend hr-takedown""></div></div>
		<div class=""row medium-margin""><div class=""col-md-11""><h2 class=""short-hr-left"">RULES</h2>
				<p>
					The rules for the Kill Confirmed Tournament are seperated into categories below. Please review each
					category.
				</p><br><br></div>
			<div class=""row medium-margin justify-content-center""><div class=""col""><hr class="" extend hr-takedown""></div>

				
				<div class=""col-md-12""><div class=""job-card-takedown""><h3 class="" slide-down"">General <span class=""colored-takedown"">Rules/Info</span></h3>
						<p>
							All competitors are expected to conduct themselves in a respectful and sportsmanlike manner at all times. Any form of unsportsmanlike conduct will not be tolerated and will result in immediate disqualification from the tournament. This includes, but is not limited to, the following:
							<br><br> Do not disrespectfully trash-talk your competitors.
							<br> Do not use any form of cheats or exploits.
							<br> Do not disconnect from the game/tournament intentionally.
							<br> Do not insult other playstyles, i.e. Camping, Ratting, etc. simply because you're uable to adapt.
							<br> Do not insult other players.
							<br> Do not insult other teams.
							<br> Do not insult the tournament staff.
							<br> Do not insult the tournament casters.
							<br> VoIP is permitted, but please be respectful.
							<br>(Taunting is allowed, but do not be disrespectful.)

							<br><br> Your audio is audible during the event when we are spectating players. Please be mindful of what you say and how you say it. If you are caught using any form of hate speech, you will be immediately disqualified and banned from future tournaments.

							<br><br>Secure containers must be removed from your player for during the duration of the tournament.

							<br><br>If you are unable to attend the tournament, please notify the tournament staff as soon as possible. Failure to do so will result in losing your spot in the tournament.

							<br><br>If you are unable to navigate the Tarkov menus quickly enough to join the lobby, we will start without you. Please be mindful of this and join the lobby as soon as possible.

							<br><br></p></div></div>

				<div class=""col""><hr class="" extend hr-takedown""></div>


				
				<div class=""col-md-12""><div class=""job-card-takedown""><h3 class="" slide-down"">AMMUNITION <span class=""colored-takedown"">RESTRICTIONS</span></h3>
						<p>
							To safeguard the overall viewing experience and elevate the significance of headshots, we
							have enforced restrictions on ammunition. By limiting the use of certain ammunition,
							players are encouraged to engage in longer and more calculated combat scenarios. This
							promotes a more thoughtful and methodical approach to the game, as players must rely on
							their skill and positioning rather than relying solely on powerful ammunition. Skilled
							positioning and strategic tactics become more valuable in this environment, allowing
							players to earn their victories through well-executed plans and careful gameplay. These
							restrictions not only promote a more challenging and immersive experience but also add
							an extra layer of depth and strategy to the gameplay. Overall, the intention of these
							restrictions is to create a more engaging and rewarding experience for players who are
							willing to put in the effort and skill required to succeed. All restricted and allowed
							ammunition is viewable on the spreadsheet below.
						</p>
						<button class=""button-takedown"" onclick=""window.location.href='https://docs.google.com/spreadsheets/d/SPREADSHEET_ID/edit#gid=0';"">
							Ammo
							Spreadsheet
						</button></div></div>

				<div class=""col""><hr class="" extend hr-takedown""></div>

				
				<div class=""col-md-12""><div class=""job-card-takedown""><h3 class="" slide-down"">RESTRICTED <span class=""colored-takedown"">ATTACHMENTS</span></h3>
						<p>
							To establish a balanced and equitable gaming environment, we have implemented limitations
							on thermal sights and UBGLs. This guarantees that all PMCs must depend on their
							expertise and abilities to identify and eliminate potential dangers. Participants will
							not be permitted to rely on an attachment to perform this task for them.
							<br><br>
							No thermal signts.
							<br>
							No Under Barrel Grenade Launchers.
							<br>
							No Magazines over a 50rnd Capacity.
							<br>
							No 7.62x51mm 50rnd Magazines.
							<br>
							No 7.62x39mm 50rnd Magazines.
						</p></div></div>

				<div class=""col""><hr class="" extend hr-takedown""></div>

				
				<div class=""col-md-12""><div class=""job-card-takedown""><h3 class="" slide-down"">RESTRICTED <span class=""colored-takedown"">ARMOR</span></h3>
						<p>
							In order to preserve the advantage of precisely aimed shots and incentivize players for
							their strategic maneuvers, we are placing limitations on the utilization of top-tier
							helmets.
							<br><br>
							No Altyn bulletproof helmet.
							<br>
							No Rys-T bulletproof helmet.
							<br>
							No Vulkan-5 (LShZ-5).
							<br>
							No Killa's Helmet.
							<br>
							No Tagilla's Helmet.
							<br>
							No Bastion Class 6 Plate.
						</p></div></div>

				<div class=""col""><hr class="" extend hr-takedown""></div>

				
				<div class=""col-md-12""><div class=""job-card-takedown""><h3 class="" slide-down"">STIMULANT <span class=""colored-takedown"">RULES</span></h3>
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
						</p></div></div>

				
				<div class=""col-md-12""><div class=""job-card-takedown""><h3 class="" slide-down"">SCORING <span class=""colored-takedown"">GUIDE</span></h3>
						<p>
							In order to score points in the Kill Confirmed tournament, players must collect the arm band within an enemy colored teams backpack. Each collected enemy arm band will score your team 2 points.
							<br><br>You may not discard your arm band, the arm band of your team members, or drop your backpack at any time during the match. They may only be transferred from backpack to backpack.
							<br><br>
							PMC Kill - 0 Points
							<br>
							Exfil. - 0 Points
							<br>
							SCAV Kill - 0 Points
							<br>
							Raider Kill - 0 Points
							<br>
							SCAV Boss Kill - 0 Points
						</p></div></div></div></div></div>

	");
            // Embeds the shared Rules component without attributes, so this page passes it no
            // parameter; the event it shows depends on how Rules fills its eventid itself.
            __builder.OpenComponent<Kick_Events.Pages.Rules.Rules>(8);
            __builder.CloseComponent();
            // Closes the container opened at sequence 4. It must come after the Rules component so
            // that component renders inside the container.
            __builder.CloseElement();
        }
    }
}
#pragma warning restore 1591
