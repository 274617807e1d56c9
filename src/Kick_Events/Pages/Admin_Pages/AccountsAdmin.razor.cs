/*
 * Renders an admin-only page that lists the accounts returned by the account endpoint in a
 * sortable, paged grid, and lets an admin search, edit, delete and fetch password reset links for
 * them. OnInitializedAsync loads the list into accounts, sorted by email, and FilterAccounts
 * derives filteredAccounts from it and searchQuery. The grid only ever reads filteredAccounts.
 * Choosing Edit points the shared account field at the grid's own row object and sets isEdit,
 * which makes BuildRenderTree add an edit form bound to that object. Saving, cancelling and
 * deleting each send one HTTP request or reload, then clear or refilter this shared state and ask
 * for a re-render.
 */
using KickEventsDataTier.Enum;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Security.Claims;
using Microsoft.AspNetCore.Components.QuickGrid;
using Microsoft.AspNetCore.Components.Forms;

namespace Kick_Events.Pages.Admin_Pages;

/// <summary>
/// Only users in the Admin role can reach the page, and the route makes it the component for
/// /Admin/Accounts.
/// </summary>
[Authorize(Roles = "Admin")]
[Route("/Admin/Accounts")]
public class AccountsAdmin : ComponentBase
{
	/// <summary>
	/// The account the edit form binds to. OnEdit sets it to the very object shown in the grid, so
	/// typing in the form changes that row before anything is saved. A fresh Account is used
	/// whenever no edit is open.
	/// </summary>
	Account account = new Account();
	/// <summary>
	/// All accounts from the last successful load, ordered by Email. It keeps its old contents when
	/// the endpoint returns null or the request fails.
	/// </summary>
	List<Account> accounts = new List<Account>();
	/// <summary>
	/// Shared by the grid and the Paginator below, so both show the same page. With 15 rows per
	/// page, 40 filtered accounts give 3 pages.
	/// </summary>
	PaginationState pagination = new PaginationState { ItemsPerPage = 15 };

	/// <summary>
	/// Last reset link fetched by GetResetPasswordLink. The read-only box under the form renders
	/// only while this is non-empty and the form is open.
	/// </summary>
	string pwdresetlink = string.Empty;

	[Inject]
	HubConnection? hubConnection { get; set; }
	[Inject]
	CustomAuthenticationStateProvider authStateProvider { get; set; }
	[Inject]
	IConfiguration Configuration { get; set; }
	[Inject]
	HttpClient Http { get; set; }
	[Inject]
	IJSRuntime jsr { get; set; }
	[Inject]
	NavigationManager NavigationManager { get; set; }

	/// <summary>
	/// True while the edit form is shown. OnEdit sets it, and a successful save or CancelEdit
	/// clears it.
	/// </summary>
	bool isEdit;

	/// <summary>
	/// Builds the markup by hand. Each sequence number is a fixed constant for its place in the
	/// tree, which Blazor uses to match frames between renders, so the numbers must stay unique
	/// constants within this method.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<PageTitle>(0);
		builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Accounts | Admin")));
		builder.CloseComponent();
		builder.AddMarkupContent(3, "\n<br>\n<br>\n<br>\n<br>\n<br>\n");

		builder.OpenElement(4, "div");
		builder.AddAttribute(5, "class", "container-fluid");
		builder.AddMarkupContent(6, "<div class=\"row heading tiny-margin\"><div class=\"col-md-auto\"><h1 class=\" slide-down\">Accounts Admin Panel</h1></div></div>\n");

		builder.OpenElement(7, "div");
		builder.AddAttribute(8, "class", "row");

		// Accounts list
		builder.OpenElement(9, "div");
		builder.AddAttribute(10, "class", "col-8");
		builder.AddAttribute(11, "style", "background-color: #000;");

		builder.OpenElement(12, "div");
		builder.AddAttribute(13, "class", "row heading tiny-margin justify-content-center pt-3");
		builder.OpenElement(14, "div");
		builder.AddAttribute(15, "class", "col-md-auto");
		builder.OpenElement(16, "h1");
		builder.AddAttribute(17, "style", "font-size: 20px;");
		builder.AddAttribute(18, "class", " slide-down");
		builder.AddContent(19, "ACCOUNTS ");
		builder.OpenElement(20, "span");
		builder.AddAttribute(21, "class", "colored");
		builder.AddContent(22, "LIST - ");
		// Counts every loaded account, not the filtered ones. With 40 loaded and a search matching
		// 3, the heading still reads 40.
		builder.AddContent(23, accounts.Count);
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(24, "\n");

		// Search box
		builder.OpenElement(25, "div");
		builder.AddAttribute(26, "class", "col-3 form-floating px-0 py-0");
		builder.OpenElement(27, "input");
		builder.AddAttribute(28, "class", "form-control mb-2");
		builder.AddAttribute(29, "id", "floatingPlatformName");
		builder.AddAttribute(30, "placeholder", "Platform Name");
		// Each keystroke runs SearchTextChanged, which filters after a short wait. The onchange
		// binder below only keeps searchQuery in step when the box commits its value.
		builder.AddAttribute(31, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, SearchTextChanged));
		builder.AddAttribute(32, "value", BindConverter.FormatValue(searchQuery));
		builder.AddAttribute(33, "onchange", EventCallback.Factory.CreateBinder(this, value => searchQuery = value, searchQuery));
		builder.SetUpdatesAttributeName("value");
		builder.CloseElement();
		builder.AddMarkupContent(34, "\n");
		builder.AddMarkupContent(35, "<label for=\"floatingPlatformName\" class=\"text-dark\">Platform Name</label>");
		builder.CloseElement();
		builder.AddMarkupContent(36, "\n");

		// Styles for the grid's header and rows. The width classes here are the ones the columns
		// below name in their Class parameters.
		builder.AddMarkupContent(37, "<style>\n" +
			"thead {\n color: #fff;\n font-size: 18px;\n background-color: #000;\n}\n\n" +
			"tr {\n color: #fff;\n border-block-color: #fff;\n font-size: 15px;\n background-color: #555;\n}\n\n" +
			"tr:hover {\n color: #fff;\n border-block-color: #46b531;\n font-size: 15px;\n background-color: #444;\n}\n\n" +
			".email-col {\n width: 20%;\n}\n\n" +
			".first-name-col {\n width: 15%;\n}\n\n" +
			".last-name-col {\n width: 15%;\n}\n\n" +
			".platform-username-col {\n width: 15%;\n}\n\n" +
			".role-col {\n width: 15%;\n}\n\n" +
			".controls-col {\n width: 15%;\n}\n\n" +
			".col-title-text {\n color: #fff;\n}\n\n" +
			".col-header-content {\n border-bottom: 1px solid #46b531;\n}\n" +
			"</style>\n");

		// Grid
		builder.OpenElement(38, "div");
		builder.AddAttribute(39, "class", "col-12");

		builder.OpenComponent<QuickGrid<Account>>(40);
		// Wraps the filtered list as an in-memory query so QuickGrid can sort and page it.
		// Assigning a new list to filteredAccounts changes what shows on the next render.
		builder.AddComponentParameter(41, "Items", filteredAccounts.AsQueryable());
		builder.AddComponentParameter(42, "Pagination", pagination);
		builder.AddComponentParameter(43, "ChildContent", (RenderFragment)(columns =>
		{
			// Property columns take their header from the property name unless Title is given, as
			// it is for Role below.
			columns.OpenComponent<PropertyColumn<Account, string>>(44);
			columns.AddComponentParameter(45, "Property", (Expression<Func<Account, string>>)(p => p.Email));
			columns.AddComponentParameter(46, "Sortable", true);
			columns.AddComponentParameter(47, "Class", "email-col");
			columns.CloseComponent();
			columns.AddMarkupContent(48, "\n");

			columns.OpenComponent<PropertyColumn<Account, string>>(49);
			columns.AddComponentParameter(50, "Property", (Expression<Func<Account, string>>)(p => p.FirstName));
			columns.AddComponentParameter(51, "Sortable", true);
			columns.AddComponentParameter(52, "Class", "first-name-col");
			columns.CloseComponent();
			columns.AddMarkupContent(53, "\n");

			columns.OpenComponent<PropertyColumn<Account, string>>(54);
			columns.AddComponentParameter(55, "Property", (Expression<Func<Account, string>>)(p => p.LastName));
			columns.AddComponentParameter(56, "Sortable", true);
			columns.AddComponentParameter(57, "Class", "last-name-col");
			columns.CloseComponent();
			columns.AddMarkupContent(58, "\n");

			columns.OpenComponent<PropertyColumn<Account, string>>(59);
			columns.AddComponentParameter(60, "Property", (Expression<Func<Account, string>>)(p => p.PlatformUsername));
			columns.AddComponentParameter(61, "Sortable", true);
			columns.AddComponentParameter(62, "Class", "platform-username-col");
			columns.CloseComponent();
			columns.AddMarkupContent(63, "\n");

			columns.OpenComponent<PropertyColumn<Account, AccountPermissionRolesEnum>>(64);
			columns.AddComponentParameter(65, "Property", (Expression<Func<Account, AccountPermissionRolesEnum>>)(p => p.Role));
			columns.AddComponentParameter(66, "Sortable", true);
			columns.AddComponentParameter(67, "Class", "role-col");
			columns.AddComponentParameter(68, "Title", "Role");
			columns.CloseComponent();
			columns.AddMarkupContent(69, "\n");

			columns.OpenComponent<TemplateColumn<Account>>(70);
			columns.AddComponentParameter(71, "Title", "Controls");
			columns.AddComponentParameter(72, "Class", "controls-col");
			// Runs once per row. item is that row's Account object, and the Edit and Delete
			// handlers capture it so each button acts on its own row.
			columns.AddComponentParameter(73, "ChildContent", (RenderFragment<Account>)(item => controls =>
			{
				controls.OpenElement(74, "div");
				controls.AddAttribute(75, "class", "row justify-content-start");

				controls.OpenElement(76, "button");
				controls.AddAttribute(77, "class", "btn btn-primary px-3 mx-1 my-1 rounded-5 col-auto");
				controls.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEdit(item)));
				controls.AddContent(79, "Edit");
				controls.CloseElement();
				controls.AddMarkupContent(80, "\n");

				controls.OpenElement(81, "button");
				controls.AddAttribute(82, "class", "btn btn-red px-3 mx-1 my-1 rounded-5 col-auto");
				controls.AddAttribute(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDelete(item)));
				controls.AddContent(84, "Delete");
				controls.CloseElement();

				controls.CloseElement();
			}));
			columns.CloseComponent();
		}));
		builder.CloseComponent();
		builder.AddMarkupContent(85, "\n");

		// The paging controls share pagination with the grid, so clicking a page changes the rows
		// QuickGrid shows.
		builder.OpenComponent<Paginator>(86);
		builder.AddComponentParameter(87, "State", pagination);
		builder.CloseComponent();

		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(88, "\n");

		// Add / edit panel
		builder.OpenElement(89, "div");
		builder.AddAttribute(90, "class", "col-4");
		builder.AddAttribute(91, "style", "background-color: #222;");
		builder.AddMarkupContent(92, "<div class=\"row heading tiny-margin justify-content-center pt-3\"><div class=\"col-md-auto\"><h1 style=\"font-size: 20px;\" class=\" slide-down\">ADD <span class=\"colored\">ACCOUNT</span></h1></div></div>\n");

		builder.OpenElement(93, "div");
		builder.AddAttribute(94, "class", "row justify-content-center ps-3");

		builder.OpenElement(95, "button");
		builder.AddAttribute(96, "class", "btn btn-primary px-4 mx-1 my-1 rounded-5 col-auto");
		// Goes to the sign-up page instead of an inline form, so a new account appears in this
		// list only on a later load.
		builder.AddAttribute(97, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToAccountRegistration));
		builder.AddContent(98, "Add Account");
		builder.CloseElement();

		// The form and the reset-link box exist only while editing. Otherwise the panel holds just
		// the Add Account button.
		if (isEdit)
		{
			builder.OpenComponent<EditForm>(99);
			// The form validates and binds directly against the shared account object, and OnSave
			// runs only after a valid submit.
			builder.AddComponentParameter(100, "Model", account);
			builder.AddComponentParameter(101, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, OnSave));
			builder.AddComponentParameter(102, "ChildContent", (RenderFragment<EditContext>)(editContext => form =>
			{
				// Id
				form.OpenElement(103, "div");
				form.AddAttribute(104, "class", "row justify-content-start pt-3");
				form.AddMarkupContent(105, "<div class=\"col-2 pt-1\"><p>Id:</p></div>\n");
				form.OpenElement(106, "div");
				form.AddAttribute(107, "class", "col-10");
				form.OpenElement(108, "input");
				form.AddAttribute(109, "class", "form-control bg-dark text-light border-0");
				form.AddAttribute(110, "style", "text-align: center;");
				form.AddAttribute(111, "type", "text");
				// Shown upper-cased and disabled, so the Id is never edited through this form.
				form.AddAttribute(112, "value", account.Id.ToString().ToUpper());
				form.AddAttribute(113, "disabled");
				form.AddAttribute(114, "readonly");
				form.CloseElement();
				form.AddMarkupContent(115, "\n<br>");
				form.CloseElement();
				form.CloseElement();
				form.AddMarkupContent(116, "\n");

				// First and last name
				form.OpenElement(117, "div");
				form.AddAttribute(118, "class", "input-group pt-5");
				form.AddMarkupContent(119, "<span class=\"input-group-text\">First and Last Name</span>\n");
				form.OpenComponent<InputText>(120);
				form.AddComponentParameter(121, "aria-label", "First name");
				form.AddComponentParameter(122, "class", "form-control");
				form.AddComponentParameter(123, "Value", account.FirstName);
				// Each ValueChanged writes straight into account. ValueExpression tells the form
				// which field the input's validation state belongs to.
				form.AddComponentParameter(124, "ValueChanged", EventCallback.Factory.Create<string>(this, value => account.FirstName = value));
				form.AddComponentParameter(125, "ValueExpression", (Expression<Func<string>>)(() => account.FirstName));
				form.CloseComponent();
				form.AddMarkupContent(126, "\n");
				form.OpenComponent<InputText>(127);
				form.AddComponentParameter(128, "aria-label", "Last name");
				form.AddComponentParameter(129, "class", "form-control");
				form.AddComponentParameter(130, "Value", account.LastName);
				form.AddComponentParameter(131, "ValueChanged", EventCallback.Factory.Create<string>(this, value => account.LastName = value));
				form.AddComponentParameter(132, "ValueExpression", (Expression<Func<string>>)(() => account.LastName));
				form.CloseComponent();
				form.CloseElement();
				form.AddMarkupContent(133, "\n");

				// Discord name
				form.OpenElement(134, "div");
				form.AddAttribute(135, "class", "input-group pt-3");
				form.AddMarkupContent(136, "<span class=\"input-group-text\">Discord Name</span>\n");
				form.OpenComponent<InputText>(137);
				form.AddComponentParameter(138, "type", "text");
				form.AddComponentParameter(139, "class", "form-control");
				form.AddComponentParameter(140, "id", "");
				form.AddComponentParameter(141, "placeholder", "");
				form.AddComponentParameter(142, "Value", account.DiscordName);
				form.AddComponentParameter(143, "ValueChanged", EventCallback.Factory.Create<string>(this, value => account.DiscordName = value));
				form.AddComponentParameter(144, "ValueExpression", (Expression<Func<string>>)(() => account.DiscordName));
				form.CloseComponent();
				form.CloseElement();
				form.AddMarkupContent(145, "\n");

				// Streaming platform
				form.AddMarkupContent(146, "<label for class=\"form-label mt-3\">Streaming Platform</label>\n");
				form.OpenComponent<InputSelect<StreamingPlatformEnum>>(147);
				form.AddComponentParameter(148, "class", "form-select");
				form.AddComponentParameter(149, "Value", account.StreamingPlatform);
				form.AddComponentParameter(150, "ValueChanged", EventCallback.Factory.Create<StreamingPlatformEnum>(this, value => account.StreamingPlatform = value));
				form.AddComponentParameter(151, "ValueExpression", (Expression<Func<StreamingPlatformEnum>>)(() => account.StreamingPlatform));
				form.AddComponentParameter(152, "ChildContent", (RenderFragment)(options =>
				{
					// Emits one option per enum value. The same sequence numbers are reused on
					// each pass, which Blazor allows inside a loop. The option value is the boxed
					// enum written as its name, which InputSelect parses back into
					// StreamingPlatformEnum.
					foreach (var platform in Enum.GetValues(typeof(StreamingPlatformEnum)))
					{
						options.OpenElement(153, "option");
						options.AddAttribute(154, "value", platform);
						options.AddContent(155, platform);
						options.CloseElement();
					}
				}));
				form.CloseComponent();
				form.AddMarkupContent(156, "\n");

				// Platform username
				form.OpenElement(157, "div");
				form.AddAttribute(158, "class", "input-group mt-1");
				form.OpenElement(159, "span");
				form.AddAttribute(160, "class", "input-group-text");
				// Re-read on each render, so picking another platform in the select above changes
				// this prefix at once.
				form.AddContent(161, Utils.GetStreamingPlatformURL(account.StreamingPlatform));
				form.CloseElement();
				form.AddMarkupContent(162, "\n");
				form.OpenComponent<InputText>(163);
				form.AddComponentParameter(164, "type", "text");
				form.AddComponentParameter(165, "class", "form-control");
				form.AddComponentParameter(166, "id", "");
				form.AddComponentParameter(167, "placeholder", "Exactly as it appears on streaming platform");
				form.AddComponentParameter(168, "Value", account.PlatformUsername);
				form.AddComponentParameter(169, "ValueChanged", EventCallback.Factory.Create<string>(this, value => account.PlatformUsername = value));
				form.AddComponentParameter(170, "ValueExpression", (Expression<Func<string>>)(() => account.PlatformUsername));
				form.CloseComponent();
				form.CloseElement();
				form.AddMarkupContent(171, "\n");

				// Verified partner
				form.OpenElement(172, "div");
				form.AddAttribute(173, "class", "input-group mt-3");
				form.OpenElement(174, "span");
				form.AddAttribute(175, "class", "input-group-text");
				form.AddContent(176, "Partnered on ");
				// Shows the selected platform's enum name and follows the select in the same way.
				form.AddContent(177, account.StreamingPlatform);
				form.CloseElement();
				form.AddMarkupContent(178, "\n");
				form.OpenElement(179, "div");
				form.AddAttribute(180, "class", "input-group-text");
				form.OpenComponent<InputCheckbox>(181);
				form.AddComponentParameter(182, "class", "form-check-input mt-0 ms-2");
				form.AddComponentParameter(183, "type", "checkbox");
				form.AddComponentParameter(184, "aria-label", "Checkbox for following text input");
				form.AddComponentParameter(185, "Value", account.PlatformVerifiedPartner);
				form.AddComponentParameter(186, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => account.PlatformVerifiedPartner = value));
				form.AddComponentParameter(187, "ValueExpression", (Expression<Func<bool>>)(() => account.PlatformVerifiedPartner));
				form.CloseComponent();
				form.CloseElement();
				form.CloseElement();
				form.AddMarkupContent(188, "\n");

				// Profile image
				form.AddMarkupContent(189, "<label class=\"form-label mt-3\">Profile Image URL</label>\n");
				form.OpenComponent<InputText>(190);
				form.AddComponentParameter(191, "type", "text");
				form.AddComponentParameter(192, "class", "form-control");
				form.AddComponentParameter(193, "placeholder", "https://files.kick.com/...");
				form.AddComponentParameter(194, "autocomplete", "off");
				form.AddComponentParameter(195, "Value", account.ProfilePicURL);
				form.AddComponentParameter(196, "ValueChanged", EventCallback.Factory.Create<string>(this, value => account.ProfilePicURL = value));
				form.AddComponentParameter(197, "ValueExpression", (Expression<Func<string>>)(() => account.ProfilePicURL));
				form.CloseComponent();
				form.AddMarkupContent(198, "\n");

				// Email
				form.OpenElement(199, "div");
				form.AddAttribute(200, "class", "input-group pt-3");
				form.AddMarkupContent(201, "<span class=\"input-group-text\">Email Address</span>\n");
				form.OpenComponent<InputText>(202);
				form.AddComponentParameter(203, "type", "email");
				form.AddComponentParameter(204, "class", "form-control");
				form.AddComponentParameter(205, "id", "");
				form.AddComponentParameter(206, "placeholder", "name@example.com");
				form.AddComponentParameter(207, "Value", account.Email);
				form.AddComponentParameter(208, "ValueChanged", EventCallback.Factory.Create<string>(this, value => account.Email = value));
				form.AddComponentParameter(209, "ValueExpression", (Expression<Func<string>>)(() => account.Email));
				form.CloseComponent();
				form.CloseElement();
				form.AddMarkupContent(210, "\n");

				// PayPal
				form.OpenElement(211, "div");
				form.AddAttribute(212, "class", "input-group pt-3");
				form.AddMarkupContent(213, "<span class=\"input-group-text\">PayPal Account</span>\n");
				form.OpenComponent<InputText>(214);
				form.AddComponentParameter(215, "type", "email");
				form.AddComponentParameter(216, "class", "form-control");
				form.AddComponentParameter(217, "id", "");
				form.AddComponentParameter(218, "placeholder", "name@example.com");
				form.AddComponentParameter(219, "Value", account.PayPalAccount);
				form.AddComponentParameter(220, "ValueChanged", EventCallback.Factory.Create<string>(this, value => account.PayPalAccount = value));
				form.AddComponentParameter(221, "ValueExpression", (Expression<Func<string>>)(() => account.PayPalAccount));
				form.CloseComponent();
				form.CloseElement();
				form.AddMarkupContent(222, "\n");

				// Role
				form.AddMarkupContent(223, "<label for class=\"form-label mt-3\">Role</label>\n");
				form.OpenComponent<InputSelect<AccountPermissionRolesEnum>>(224);
				form.AddComponentParameter(225, "class", "form-select");
				form.AddComponentParameter(226, "Value", account.Role);
				form.AddComponentParameter(227, "ValueChanged", EventCallback.Factory.Create<AccountPermissionRolesEnum>(this, value => account.Role = value));
				form.AddComponentParameter(228, "ValueExpression", (Expression<Func<AccountPermissionRolesEnum>>)(() => account.Role));
				form.AddComponentParameter(229, "ChildContent", (RenderFragment)(options =>
				{
					foreach (var role in Enum.GetValues(typeof(AccountPermissionRolesEnum)))
					{
						options.OpenElement(230, "option");
						options.AddAttribute(231, "value", role);
						// The option text comes from Utils.GetEnumDescription while the value
						// stays the enum name, so the visible label can differ from what is bound.
						options.AddContent(232, Utils.GetEnumDescription((AccountPermissionRolesEnum)role));
						options.CloseElement();
					}
				}));
				form.CloseComponent();
				form.AddMarkupContent(233, "\n");

				// Locked
				form.OpenElement(234, "div");
				form.AddAttribute(235, "class", "input-group mb-3 pt-5");
				form.OpenElement(236, "div");
				form.AddAttribute(237, "class", "input-group-text");
				form.AddMarkupContent(238, "\nLocked ");
				form.OpenComponent<InputCheckbox>(239);
				form.AddComponentParameter(240, "class", "form-check-input mt-0 ms-2");
				form.AddComponentParameter(241, "type", "checkbox");
				form.AddComponentParameter(242, "aria-label", "Checkbox for following text input");
				// Locked is saved as set. OnSave clears LockedAdminComments whenever this box is
				// unticked.
				form.AddComponentParameter(243, "Value", account.IsLocked);
				form.AddComponentParameter(244, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => account.IsLocked = value));
				form.AddComponentParameter(245, "ValueExpression", (Expression<Func<bool>>)(() => account.IsLocked));
				form.CloseComponent();
				form.CloseElement();
				form.AddMarkupContent(246, "\n");
				form.OpenComponent<InputText>(247);
				form.AddComponentParameter(248, "type", "text");
				form.AddComponentParameter(249, "class", "form-control");
				form.AddComponentParameter(250, "aria-label", "Text input with checkbox");
				form.AddComponentParameter(251, "placeholder", "Admin Comments...");
				form.AddComponentParameter(252, "Value", account.LockedAdminComments);
				form.AddComponentParameter(253, "ValueChanged", EventCallback.Factory.Create<string>(this, value => account.LockedAdminComments = value));
				form.AddComponentParameter(254, "ValueExpression", (Expression<Func<string>>)(() => account.LockedAdminComments));
				form.CloseComponent();
				form.CloseElement();
				form.AddMarkupContent(255, "\n");

				// Banned
				form.OpenElement(256, "div");
				form.AddAttribute(257, "class", "input-group mb-3");
				form.OpenElement(258, "div");
				form.AddAttribute(259, "class", "input-group-text");
				form.AddMarkupContent(260, "\nBanned ");
				form.OpenComponent<InputCheckbox>(261);
				form.AddComponentParameter(262, "class", "form-check-input mt-0 ms-2");
				form.AddComponentParameter(263, "type", "checkbox");
				form.AddComponentParameter(264, "aria-label", "Checkbox for following text input");
				form.AddComponentParameter(265, "Value", account.IsBanned);
				form.AddComponentParameter(266, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => account.IsBanned = value));
				form.AddComponentParameter(267, "ValueExpression", (Expression<Func<bool>>)(() => account.IsBanned));
				form.CloseComponent();
				form.CloseElement();
				form.AddMarkupContent(268, "\n");
				form.OpenComponent<InputText>(269);
				form.AddComponentParameter(270, "type", "text");
				form.AddComponentParameter(271, "class", "form-control");
				form.AddComponentParameter(272, "aria-label", "Text input with checkbox");
				form.AddComponentParameter(273, "placeholder", "Admin Comments...");
				form.AddComponentParameter(274, "Value", account.BannedAdminComments);
				form.AddComponentParameter(275, "ValueChanged", EventCallback.Factory.Create<string>(this, value => account.BannedAdminComments = value));
				form.AddComponentParameter(276, "ValueExpression", (Expression<Func<string>>)(() => account.BannedAdminComments));
				form.CloseComponent();
				form.CloseElement();
				form.AddMarkupContent(277, "\n");

				form.AddMarkupContent(278, "<p style=\"font-size: 15px;\">\nA Locked account cannot login to the website.\n<br><br>\nA Banned account cannot login to the website and all of their profile information is hidden from other users.\n</p>\n");

				// Buttons
				form.AddMarkupContent(279, "<button class=\"btn btn-primary px-4 mx-1 my-3 rounded-5 col-auto\" type=\"submit\">Update Account</button>\n");
				form.OpenElement(280, "button");
				form.AddAttribute(281, "class", "btn btn-primary px-4 mx-1 my-3 rounded-5 col-auto");
				form.AddAttribute(282, "type", "button");
				form.AddAttribute(283, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
				form.AddContent(284, "Cancel");
				form.CloseElement();
				form.AddMarkupContent(285, "\n");
				form.OpenElement(286, "button");
				form.AddAttribute(287, "class", "btn btn-primary px-4 mx-1 my-3 rounded-5 col-auto");
				form.AddAttribute(288, "type", "button");
				// Reads the Id of the account being edited at the moment of the click.
				form.AddAttribute(289, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GetResetPasswordLink(account.Id)));
				form.AddContent(290, "Get Reset Password Link");
				form.CloseElement();
			}));
			builder.CloseComponent();

			// Rendered outside the form but still inside the isEdit branch, so the link disappears
			// with the form.
			if (!string.IsNullOrEmpty(pwdresetlink))
			{
				builder.OpenElement(291, "div");
				builder.AddAttribute(292, "class", "row justify-content-start pt-3");
				builder.AddMarkupContent(293, "<div class=\"col-2 pt-1\"><p>Password Reset Link:</p></div>\n");
				builder.OpenElement(294, "div");
				builder.AddAttribute(295, "class", "col-10");
				builder.OpenElement(296, "input");
				builder.AddAttribute(297, "class", "form-control bg-dark text-light border-0");
				builder.AddAttribute(298, "style", "text-align: center;");
				builder.AddAttribute(299, "type", "text");
				builder.AddAttribute(300, "value", pwdresetlink);
				builder.AddAttribute(301, "disabled");
				builder.AddAttribute(302, "readonly");
				builder.CloseElement();
				builder.AddMarkupContent(303, "\n<br>");
				builder.CloseElement();
				builder.CloseElement();
			}
		}

		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
	}

	/// <summary>
	/// Keeps the grid's object rather than a copy, so the form edits the row in place. This is why
	/// CancelEdit has to reload the list to undo changes.
	/// </summary>
	private void OnEdit(Account account)
	{
		this.account = account;
		isEdit = true;
		StateHasChanged();
	}

	/// <summary>
	/// Closes the form and points account at a fresh empty Account, so the next render has no bound
	/// row. The list is loaded again, so the grid drops the unsaved edits the form wrote into it.
	/// </summary>
	private async Task CancelEdit()
	{
		isEdit = false;
		account = new Account();
		await RefreshAccountsList();
		// RefreshAccountsList replaces accounts with a new list. filteredAccounts must therefore
		// be rebuilt, or the grid would keep showing the old objects, including the discarded
		// edits.
		FilterAccounts();
		StateHasChanged();
	}

	private void NavigateToAccountRegistration()
	{
		// forceLoad is false, so this stays a client-side navigation without a full page reload.
		NavigationManager.NavigateTo("/SignUp", false, false);
	}


	/// <summary>
	/// Declared async void, so the form's callback returns at the first await. The StateHasChanged
	/// after the request is what redraws the page once the PATCH finishes.
	/// </summary>
	private async void OnSave()
	{
		try
		{
			// An unlocked account keeps no lock comment and restarts its failed-login count. For
			// example, unticking Locked on an account with 5 attempts sends 0.
			if (!account.IsLocked)
			{
				account.LockedAdminComments = string.Empty;
				account.LoginAttempts = 0;
			}

			// A null or empty ProfilePicURL is replaced with the site's default image path before
			// sending.
			if (string.IsNullOrEmpty(account.ProfilePicURL))
			{
				account.ProfilePicURL = "/images/DefaultProfile.png";
			}

			// Sends the whole account object as the JSON body. The grid already shows the edited
			// values because the form wrote into the row object, so no reload follows a success.
			var response = await Http.PatchAsJsonAsync("account", account);
			if (response.IsSuccessStatusCode)
			{
				isEdit = false;
				account = new Account();
				StateHasChanged();
			}
			else
			{
				// On a failure status the form stays open with the edits in place, and the alert
				// carries the status reason and the response body.
				await jsr.InvokeVoidAsync("alert", $"There was a problem saving the account: '{account.Email}'.  Error: {response.ReasonPhrase}, {await response.Content.ReadAsStringAsync()}");
			}
		}
		catch (Exception ex)
		{
			// Network or serialization errors land here, and the form likewise stays open.
			Console.WriteLine("Error: " + ex.Message);
			await jsr.InvokeVoidAsync("alert", $"There was a problem saving the account: '{account.Email}'.");
		}
	}

	/// <summary>
	/// Declared async void for the same reason as OnSave, so the StateHasChanged after the request
	/// drives the redraw.
	/// </summary>
	private async void OnDelete(Account account)
	{
		// The browser's confirm dialog returns false on Cancel, which ends the method before any
		// request is sent.
		if (!(await jsr.InvokeAsync<bool>("confirm", $"Are you sure you want to delete the Account '{account.Email}'?")))
		{
			return;
		}

		// Also repoints the shared account field at the row being deleted, so an open edit form
		// now binds to this row.
		this.account = account;

		try
		{
			var response = await Http.DeleteAsync($"account/{account.Id}");
			if (!response.IsSuccessStatusCode)
			{
				await jsr.InvokeVoidAsync("alert", $"There was a problem deleting the account: '{account.Email}'.  Error: {response.ReasonPhrase}, {await response.Content.ReadAsStringAsync()}");
			}
			else
			{
				// Only local state changes after a successful delete. The row leaves accounts and
				// the filter is rerun, so no second GET is made.
				accounts.Remove(account);
				FilterAccounts();
				StateHasChanged();
			}
		}
		catch (Exception ex)
		{
			await jsr.InvokeVoidAsync("alert", $"There was a problem deleting the account: '{account.Email}'.  {ex.Message}");
		}
	}


	protected override async Task OnInitializedAsync()
	{
		await RefreshAccountsList();
		// Sets filteredAccounts to the same list object as accounts, so the grid shows everything
		// without calling FilterAccounts.
		filteredAccounts = accounts;
	}

	private async Task RefreshAccountsList()
	{
		try
		{
			// Sorts the list by email on arrival. A null body leaves accounts as it was, and any
			// exception keeps the old list and shows an alert.
			var list = await Http.GetFromJsonAsync<List<Account>>("account");
			if (list != null)
			{
				accounts = list.OrderBy(x => x.Email).ToList();
			}
			StateHasChanged();
		}
		catch (Exception)
		{
			await jsr.InvokeVoidAsync("alert", "There was a problem getting the accounts list.");
		}
	}

	/// <summary>
	/// Declared async void, so StateHasChanged is needed to show the link once the request
	/// finishes.
	/// </summary>
	private async void GetResetPasswordLink(Guid accountId)
	{
		try
		{
			// Posts the Id as a JSON string and takes the response body as the link without
			// checking the status code, so whatever body comes back becomes pwdresetlink.
			var result = await (await Http.PostAsJsonAsync("account/forgotpasswordlink", accountId.ToString())).Content.ReadAsStringAsync();
			pwdresetlink = result;
			StateHasChanged();
			// Copies through the browser's navigator.clipboard API. If that call throws, the catch
			// below reports it while the link stays shown.
			await jsr.InvokeVoidAsync("navigator.clipboard.writeText", result);
			await jsr.InvokeVoidAsync("alert", $"Reset Password Link Copied to Clipboard");
		}
		catch (Exception ex)
		{
			await jsr.InvokeVoidAsync("alert", $"There was a problem getting the reset password link.  {ex.Message}");
		}
	}

	string searchQuery = "";

	/// <summary>
	/// Each input event stores the text, waits 300 ms, then filters with whatever searchQuery holds
	/// by then. Typing 'abc' quickly starts three waits, and all of them filter on 'abc'.
	/// </summary>
	private async Task SearchTextChanged(ChangeEventArgs args)
	{
		searchQuery = args.Value.ToString();
		await Task.Delay(300);
		FilterAccounts();
	}


	/// <summary>
	/// What the grid displays: either the same list object as accounts or a new filtered list.
	/// </summary>
	List<Account> filteredAccounts = new List<Account>();

	/// <summary>
	/// Empty or whitespace-only text shares accounts itself rather than copying it. Otherwise the
	/// match is a case-insensitive substring test on PlatformUsername only, so 'ab' keeps 'Abby'
	/// and 'crab' but ignores emails and names.
	/// </summary>
	private void FilterAccounts()
	{
		if (string.IsNullOrWhiteSpace(searchQuery))
		{
			filteredAccounts = accounts;
			return;
		}

		filteredAccounts = accounts.Where(a => a.PlatformUsername.Contains(searchQuery, StringComparison.OrdinalIgnoreCase)).ToList();
	}

}
