/*
 * Serves a fixed user-agreement and privacy page at one route, built in C# with no Razor markup.
 * The router matches the path in the route attribute and creates the component. Blazor then fills
 * its two injected services and calls the render-tree override, which writes the whole page as one
 * block of raw HTML. That HTML is a Bootstrap accordion of six collapsible sections followed by a
 * closing paragraph. Sections open and close in the browser through Bootstrap's data attributes,
 * with no C# event handler, and because the component changes no state every render gives
 * identical output.
 */
using System.Net.Http;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace MelveNex.Pages.Main_Pages
{
	/// <summary>
	/// Blazor's router finds this component by scanning the assembly for components with a route
	/// attribute, and it matches the path without regard to case, so "/useragreement" opens the
	/// same page. Changing the string here breaks any link or NavigateTo call that uses the old
	/// path. Adding a second route attribute gives the page a second address.
	/// </summary>
	[Route("/UserAgreement")]
	public class Policy : ComponentBase
	{
		/// <summary>
		/// Blazor's component activator fills this from the dependency-injection container after
		/// the constructor runs and before any lifecycle method or render. It can reach it even
		/// though the property is private, because the property has a setter and carries the inject
		/// attribute. If no HttpClient is registered with the service collection, creating the
		/// component throws an InvalidOperationException when the route is visited, so the page
		/// then fails before any markup is produced.
		/// </summary>
		[Inject] private HttpClient Http { get; set; }
		/// <summary>
		/// Injected in the same way and at the same point as the HttpClient. In standard Blazor
		/// hosting the framework registers NavigationManager itself, so unlike HttpClient it needs
		/// no registration by the app. It exposes the current URI and methods for moving to another
		/// route.
		/// </summary>
		[Inject] private NavigationManager NavigationManager { get; set; }

		/// <summary>
		/// Overrides the method that Razor files normally generate, so this hand-written body is
		/// the component's entire output. The renderer calls it on the first render and again
		/// whenever the component re-renders. Each call emits the same single frame, so diffing
		/// against the previous render finds nothing to update in the DOM. Sequence numbers must be
		/// fixed literals, unique within this method and rising in source order. One frame can use
		/// 0, but any frame added later needs its own larger literal, or diffing may pair the wrong
		/// frames.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// The renderer writes markup content as raw HTML with no encoding, so every tag in the
			// string becomes a real element and any text added here must be valid HTML. The
			// closing delimiter of the raw string sits at column zero, so no indentation is
			// trimmed and the quotes inside need no escaping. For each section, the button's
			// data-bs-target and aria-controls must match the id of its collapse div; for example,
			// the second button targets #collapseTwo. Every section starts shut, because its div
			// has no "show" class and its button has aria-expanded false. The shared
			// data-bs-parent closes the open section when another one opens.
			builder.AddMarkupContent(0, """
<div class="container"><br /><br /><br /><br /><br />

	<div class="row medium-margin justify-content-center">
		<div class="col-md-12 text-center pb-5">
			<h2 class="short-hr-center">USER AGREEMENTS</h2>
			<p>By registering an account, you affirm and recognize that, as a user, you have reviewed and consent to our user agreements below.</p>
		</div>

		<div class="col-md-10">
			<div class="accordion" id="accordionExample">
				<div class="accordion-item">
					<h2 class="accordion-header">
						<button class="accordion-button collapsed" type="button" data-bs-toggle="collapse" data-bs-target="#collapseOne" aria-expanded="false" aria-controls="collapseOne">
							Media Release Disclaimer
						</button>
					</h2>
					<div id="collapseOne" class="accordion-collapse collapse" data-bs-parent="#accordionExample">
						<div class="accordion-body">
							<p>
								By participating in our events, you (hereafter referred to as "Participant") hereby grant Fabrikam Gaming League (the "Organization") the irrevocable right and permission to use, reproduce, edit, broadcast, publish, and distribute any audio and video content featuring the Participant captured during tournaments or events organized by the Organization. This includes, but is not limited to, live broadcasts, recorded videos, interviews, and promotional materials, without any compensation, credit, or approval rights.
								<br /><br />
								The Participant acknowledges and agrees that the Organization has the sole and exclusive right to use their likeness, voice, and any other identifiable features captured during the Organization's live events in any media format worldwide, in perpetuity. The Participant releases the Organization, its agents, employees, and assigns from any and all claims, actions, suits, or demands arising from the use of their likeness, voice, and identifiable features recorded during live events.
								<br /><br />
								The Participant affirms that they are the sole owner of all rights, including intellectual property rights, related to the provided audio and video content and that they have the authority to grant this permission. This release shall be binding upon the Participant and their heirs, legal representatives, and assigns.
								<br /><br />
								By participating in our events, the Participant acknowledges and agrees to the terms stated herein without reservation.
							</p>
						</div>
					</div>
				</div>
				<div class="accordion-item">
					<h2 class="accordion-header">
						<button class="accordion-button collapsed" type="button" data-bs-toggle="collapse" data-bs-target="#collapseTwo" aria-expanded="false" aria-controls="collapseTwo">
							Your Account Data
						</button>
					</h2>
					<div id="collapseTwo" class="accordion-collapse collapse" data-bs-parent="#accordionExample">
						<div class="accordion-body">
							<p>

								Upon creating an account, you hereby agree and acknowledge that, as a user, you do not possess the capability to delete your account data. Account information can only be deleted by Admins, a measure taken to maintain the continuity of scoring databases.

							</p>
						</div>
					</div>
				</div>
				<div class="accordion-item">
					<h2 class="accordion-header">
						<button class="accordion-button collapsed" type="button" data-bs-toggle="collapse" data-bs-target="#collapseThree" aria-expanded="false" aria-controls="collapseThree">
							Responsible Language Usage
						</button>
					</h2>
					<div id="collapseThree" class="accordion-collapse collapse" data-bs-parent="#accordionExample">
						<div class="accordion-body">
							<p>

								You agree not to use our services to post, transmit, or otherwise disseminate content that is harmful, threatening, abusive, harassing, defamatory, libelous, slanderous, obscene, inflammatory, racist, homophobic, or otherwise objectionable. This includes, but is not limited to, content that promotes discrimination, hatred, or violence based on race, ethnicity, nationality, religion, gender, sexual orientation, disability, or other protected status.
								<br /><br />
								We reserve the right to remove any content or competitors that violate this agreement without prior notice.
								<br /><br />
								Violation of the language usage guidelines stated in this agreement may result in temporary suspension or permanent termination of your account and access to our Services.
								<br /><br />
								If You encounter content that violates this agreement, please report it immediately to a staff member.

							</p>
						</div>
					</div>
				</div>
				<div class="accordion-item">
					<h2 class="accordion-header">
						<button class="accordion-button collapsed" type="button" data-bs-toggle="collapse" data-bs-target="#collapseFour" aria-expanded="false" aria-controls="collapseFour">
							Global FGL Rules
						</button>
					</h2>
					<div id="collapseFour" class="accordion-collapse collapse" data-bs-parent="#accordionExample">
						<div class="accordion-body">
							<p>

								Sportsmanlike Conduct:
								<br />
								All players are required to maintain sportsmanlike conduct throughout our tournaments. Unsportsmanlike behavior will not be tolerated.

								<br /><br />

								Trash Talking:
								<br />
								Players are strictly prohibited from engaging in disrespectful trash talking. Negative comments or insults aimed at opponents, whether verbal or written, are strictly prohibited and will result in disqualification.

								<br /><br />

								Slanderous Language:
								<br />
								Participants must refrain from using derogatory terms to describe other competitors and their playstyles.
								Slandering, demeaning, or belittling language regarding opponents' skills or strategies is not allowed.

								<br /><br />

								Respect for Competitors and Staff:
								<br />
								All competitors are expected to treat fellow players, organizers, and staff members with respect.
								Disrespectful behavior, including arguing, shouting, or any form of harassment, or otherwise is strictly forbidden.
								Respect the decisions and rulings made by the event organizer and staff members.

								<br /><br />

								Fair Play:
								<br />
								Players must adhere to the rules and regulations of the game and the applicable tournament.
								Cheating, exploiting bugs, or using unauthorized third-party software is strictly prohibited.
								Any form of unfair advantage-seeking behavior will result in immediate disqualification and a ban from future events.
							</p>
						</div>
					</div>
				</div>
				<div class="accordion-item">
					<h2 class="accordion-header">
						<button class="accordion-button collapsed" type="button" data-bs-toggle="collapse" data-bs-target="#collapseFive" aria-expanded="false" aria-controls="collapseFive">
							Other Terms
						</button>
					</h2>
					<div id="collapseFive" class="accordion-collapse collapse" data-bs-parent="#accordionExample">
						<div class="accordion-body">
							<p>

								Prizes:
								<br />
								Only the Prizes as described shall be awarded and no substitutions and/or redemptions shall be made.
								<br /><br />
								Reporting and payment of all applicable taxes, fees, and/or surcharges, if any, arising out of, or resulting from, acceptance or use of any Prize, are the sole responsibility of the Prize Winners.
								<br /><br />
								Some prizes may be restricted to the region the tournament is being conducted. If you happen to win the prize and the address you provide for delivery is not within that region, you will not be eligible to claim that prize.
								<br /><br />
								If you are found to be in violation of any of the FGL user agreement or event rules you voluntarily forfeit your individual winnings.

							</p>
						</div>
					</div>
				</div>
				<div class="accordion-item">
					<h2 class="accordion-header">
						<button class="accordion-button collapsed" type="button" data-bs-toggle="collapse" data-bs-target="#collapseSix" aria-expanded="false" aria-controls="collapseSix">
							Privacy Policy
						</button>
					</h2>
					<div id="collapseSix" class="accordion-collapse collapse" data-bs-parent="#accordionExample">
						<div class="accordion-body">
							<p>

								This Privacy Policy describes Our policies and procedures on the collection, use and disclosure of Your information when You use the Service and tells You about Your privacy rights and how the law protects You.
								<br /><br />
								We use Your Personal data to provide and improve the Service. By using the Service, You agree to the collection and use of information in accordance with this Privacy Policy.
								<br /><br /><br />

								<span class="colored" style="font-size: 22px;">Interpretation and Definitions</span>
								<br /><br />
								<span class="colored">Interpretation</span>
								<br />
								The words of which the initial letter is capitalized have meanings defined under the following conditions. The following definitions shall have the same meaning regardless of whether they appear in singular or in plural.
								<br /><br />
								<span class="colored">Definitions</span>
								<br />
								For the purposes of this Privacy Policy:
								<br /><br />
								Account means a unique account created for You to access our Service or parts of our Service.
								<br /><br />
								Affiliate means an entity that controls, is controlled by or is under common control with a party, where "control" means ownership of 50% or more of the shares, equity interest or other securities entitled to vote for election of directors or other managing authority.
								<br /><br />
								Company (referred to as either "the Company", "We", "Us" or "Our" in this Agreement) refers to Fabrikam Gaming League LLC.
								<br /><br />
								Cookies are small files that are placed on Your computer, mobile device or any other device by a website, containing the details of Your browsing history on that website among its many uses.
								<br /><br />
								Country refers to: Delaware, United States
								<br /><br />
								Device means any device that can access the Service such as a computer, a cellphone or a digital tablet.
								<br /><br />
								Personal Data is any information that relates to an identified or identifiable individual.
								<br /><br />
								Service refers to the Website.
								<br /><br />
								Service Provider means any natural or legal person who processes the data on behalf of the Company. It refers to third-party companies or individuals employed by the Company to facilitate the Service, to provide the Service on behalf of the Company, to perform services related to the Service or to assist the Company in analyzing how the Service is used.
								<br /><br />
								Usage Data refers to data collected automatically, either generated by the use of the Service or from the Service infrastructure itself (for example, the duration of a page visit).
								<br /><br />
								Website refers to Fabrikam Gaming League, accessible from https://fabrikam-gaming.example/
								<br /><br />
								You means the individual accessing or using the Service, or the company, or other legal entity on behalf of which such individual is accessing or using the Service, as applicable.
								<br /><br /><br /><br />

								<span class="colored" style="font-size: 22px;">Collecting and Using Your Personal Data</span>
								<br /><br />
								<span class="colored">Types of Data Collected</span>
								<br /><br />
								<span class="colored">Personal Data</span>
								<br />
								While using Our Service, We may ask You to provide Us with certain personally identifiable information that can be used to contact or identify You. Personally identifiable information may include, but is not limited to:
								<br />
								- Email address
								<br />
								- First name and last name
								<br />
								- Usage Data
								<br /><br />

								<span class="colored">Usage Data</span>
								<br />
								Usage Data is collected automatically when using the Service.
								<br /><br />
								Usage Data may include information such as Your Device's Internet Protocol address (e.g. IP address), browser type, browser version, the pages of our Service that You visit, the time and date of Your visit, the time spent on those pages, unique device identifiers and other diagnostic data.
								<br /><br />
								When You access the Service by or through a mobile device, We may collect certain information automatically, including, but not limited to, the type of mobile device You use, Your mobile device unique ID, the IP address of Your mobile device, Your mobile operating system, the type of mobile Internet browser You use, unique device identifiers and other diagnostic data.
								<br /><br />
								We may also collect information that Your browser sends whenever You visit our Service or when You access the Service by or through a mobile device.
								<br /><br />

								<span class="colored">Tracking Technologies and Cookies</span>
								<br />
								We use Cookies and similar tracking technologies to track the activity on Our Service and store certain information. Tracking technologies used are beacons, tags, and scripts to collect and track information and to improve and analyze Our Service. The technologies We use may include:
								<br /><br />
								<span class="colored">Cookies or Browser Cookies.</span>
								<br />
								A cookie is a small file placed on Your Device. You can instruct Your browser to refuse all Cookies or to indicate when a Cookie is being sent. However, if You do not accept Cookies, You may not be able to use some parts of our Service. Unless you have adjusted Your browser setting so that it will refuse Cookies, our Service may use Cookies.
								<br /><br />
								Cookies can be "Persistent" or "Session" Cookies. Persistent Cookies remain on Your personal computer or mobile device when You go offline, while Session Cookies are deleted as soon as You close Your web browser.
								<br /><br />
								We use both Session and Persistent Cookies for the purposes set out below:
								<br /><br />

								<span class="colored">Necessary / Essential Cookies</span>
								<br />
								Type: Session Cookies
								<br />
								Administered by: Us
								<br /><br />
								Purpose: These Cookies are essential to provide You with services available through the Website and to enable You to use some of its features. They help to authenticate users and prevent fraudulent use of user accounts. Without these Cookies, the services that You have asked for cannot be provided, and We only use these Cookies to provide You with those services.
								<br /><br />

								<span class="colored">Use of Your Personal Data</span>
								<br />
								The Company may use Personal Data for the following purposes:
								<br /><br />
								- To provide and maintain our Service, including to monitor the usage of our Service.
								<br />
								- To manage Your Account: to manage Your registration as a user of the Service. The Personal Data You provide can give You access to different functionalities of the Service that are available to You as a registered user.
								<br />
								- For the performance of a contract: the development, compliance and undertaking of the purchase contract for the products, items or services You have purchased or of any other contract with Us through the Service.
								<br />
								- To contact You: To contact You by email, telephone calls, SMS, or other equivalent forms of electronic communication, such as a mobile application's push notifications regarding updates or informative communications related to the functionalities, products or contracted services, including the security updates, when necessary or reasonable for their implementation.
								<br />
								- To provide You with news, special offers and general information about other goods, services and events which we offer that are similar to those that you have already purchased or enquired about unless You have opted not to receive such information.
								<br />
								- To manage Your requests: To attend and manage Your requests to Us.
								<br />
								- For business transfers: We may use Your information to evaluate or conduct a merger, divestiture, restructuring, reorganization, dissolution, or other sale or transfer of some or all of Our assets, whether as a going concern or as part of bankruptcy, liquidation, or similar proceeding, in which Personal Data held by Us about our Service users is among the assets transferred.
								<br />
								- For other purposes: We may use Your information for other purposes, such as data analysis, identifying usage trends, determining the effectiveness of our promotional campaigns and to evaluate and improve our Service, products, services, marketing and your experience.
								<br /><br />

								We may share Your personal information in the following situations:
								<br /><br />
								- With Service Providers: We may share Your personal information with Service Providers to monitor and analyze the use of our Service, to contact You.
								<br />
								- For business transfers: We may share or transfer Your personal information in connection with, or during negotiations of, any merger, sale of Company assets, financing, or acquisition of all or a portion of Our business to another company.
								<br />
								- With Affiliates: We may share Your information with Our affiliates, in which case we will require those affiliates to honor this Privacy Policy. Affiliates include Our parent company and any other subsidiaries, joint venture partners or other companies that We control or that are under common control with Us.
								<br />
								- With business partners: We may share Your information with Our business partners to offer You certain products, services or promotions.
								<br />
								- With other users: when You share personal information or otherwise interact in the public areas with other users, such information may be viewed by all users and may be publicly distributed outside.
								<br />
								- With Your consent: We may disclose Your personal information for any other purpose with Your consent.
								<br /><br />

								<span class="colored">Retention of Your Personal Data</span>
								<br />
								The Company will retain Your Personal Data only for as long as is necessary for the purposes set out in this Privacy Policy. We will retain and use Your Personal Data to the extent necessary to comply with our legal obligations (for example, if we are required to retain your data to comply with applicable laws), resolve disputes, and enforce our legal agreements and policies.
								<br /><br />
								The Company will also retain Usage Data for internal analysis purposes. Usage Data is generally retained for a shorter period of time, except when this data is used to strengthen the security or to improve the functionality of Our Service, or We are legally obligated to retain this data for longer time periods.
								<br /><br />


								<br />
								Your information, including Personal Data, is processed at the Company's operating offices and in any other places where the parties involved in the processing are located. It means that this information may be transferred to — and maintained on — computers located outside of Your state, province, country or other governmental jurisdiction where the data protection laws may differ than those from Your jurisdiction.
								<br /><br />
								Your consent to this Privacy Policy followed by Your submission of such information represents Your agreement to that transfer.
								<br /><br />
								The Company will take all steps reasonably necessary to ensure that Your data is treated securely and in accordance with this Privacy Policy and no transfer of Your Personal Data will take place to an organization or a country unless there are adequate controls in place including the security of Your data and other personal information.
								<br /><br />

								<span class="colored">Delete Your Personal Data</span>
								<br />
								You do not have the ability to delete the Personal Data that We have collected about You. This is a measure taken to maintain the integrity of Our databases.
								<br /><br />
								Our Service may give You the ability to delete certain information about You from within the Service.
								<br /><br />
								You may update Your information at any time by signing in to Your Account, if you have one, and visiting the account settings section that allows you to manage Your personal information. You may also contact via the email at the bottom of this document Us to request access to, or correct, any personal information that You have provided to Us.
								<br /><br />
								Please note, however, that We may need to retain certain information when we have a legal obligation or lawful basis to do so.
								<br /><br />

								<span class="colored">Disclosure of Your Personal Data</span>
								<br /><br />
								<span class="colored">Business Transactions</span>
								<br />
								If the Company is involved in a merger, acquisition or asset sale, Your Personal Data may be transferred. We will provide notice before Your Personal Data is transferred and becomes subject to a different Privacy Policy.
								<br /><br />

								<span class="colored">Law Enforcement</span>
								<br />
								Under certain circumstances, the Company may be required to disclose Your Personal Data if required to do so by law or in response to valid requests by public authorities (e.g. a court or a government agency).
								<br /><br />

								<span class="colored">Other legal requirements</span>
								<br />
								The Company may disclose Your Personal Data in the good faith belief that such action is necessary to:
								<br /><br />
								- Comply with a legal obligation
								<br />
								- Protect and defend the rights or property of the Company
								<br />
								- Prevent or investigate possible wrongdoing in connection with the Service
								<br />
								- Protect the personal safety of Users of the Service or the public
								<br />
								- Protect against legal liability
								<br /><br />

								<span class="colored">Security of Your Personal Data</span>
								<br />
								The security of Your Personal Data is important to Us, but remember that no method of transmission over the Internet, or method of electronic storage is 100% secure. While We strive to use commercially acceptable means to protect Your Personal Data, We cannot guarantee its absolute security.
								<br /><br /><br />

								<span class="colored" style="font-size: 22px;">Children's Privacy</span>
								<br />
								Our Service does not address anyone under the age of 16. We do not knowingly collect personally identifiable information from anyone under the age of 16. If You are a parent or guardian and You are aware that Your child has provided Us with Personal Data, please contact Us. If We become aware that We have collected Personal Data from anyone under the age of 16 without verification of parental consent, We take steps to remove that information from Our servers.
								<br /><br />
								If We need to rely on consent as a legal basis for processing Your information and Your country requires consent from a parent, We may require Your parent's consent before We collect and use that information.
								<br /><br /><br />

								<span class="colored" style="font-size: 22px;">Links to Other Websites</span>
								<br />
								Our Service may contain links to other websites that are not operated by Us. If You click on a third party link, You will be directed to that third party's site. We strongly advise You to review the Privacy Policy of every site You visit.
								<br /><br />
								We have no control over and assume no responsibility for the content, privacy policies or practices of any third party sites or services.
								<br /><br /><br />

								<span class="colored" style="font-size: 22px;">Changes to this Privacy Policy</span>
								<br />
								We may update Our Privacy Policy at Our discretion.
								<br /><br />
								We will let You know via email and/or a prominent notice on Our Service, as the change becomes effective and update the "Last updated" date at the bottom of this policy page.
								<br /><br />
								You are advised to review this Privacy Policy periodically for any changes. Changes to this Privacy Policy are effective when they are posted on this page.
								<br /><br /><br />

								<span class="colored" style="font-size: 22px;">Contact Us</span>
								<br />
								If you have any questions about this Privacy Policy, You can contact us:
								<br /><br />
								By email: support@fabrikam-gaming.example

							</p>
						</div>
					</div>
				</div>
			</div>

			<p><br /><br />
				We reserve the right to modify this agreement at any time. The modified agreement will be effective immediately upon posting on this website. By continuing to use our services after changes are made, you agree to be bound by the modified Agreement.
				<br /><br />
				Last updated: 4/13/2024
			</p>
		</div>


	</div>


</div>
""");
		}
	}
}
