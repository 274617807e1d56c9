/*
 * Renders the ambassador application form and posts the answers as a single embed to a Discord
 * webhook. OnInitializedAsync loads the current account from the cache, or from "/Account/me" when
 * it isn't cached, and copies the name, Discord name and email into fields shown as disabled
 * inputs. The remaining inputs write into private strings through their ValueChanged callbacks. A
 * valid submit runs HandleValidSubmit, which calls SendApplication. SubmitDisabled is the only
 * state shared by the three methods: it swaps the Send button for a disabled "Sent" button and
 * also tells HandleValidSubmit whether the post succeeded.
 */
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Kick_Events.Services;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
namespace Kick_Events.Pages.Forms;
/// <summary>
/// The route is declared with an attribute because this component builds its markup in C#, not in a
/// .razor template.
/// </summary>
[Route("/Ambassador/Apply")]
public class AmbassadorApplication : ComponentBase
{
    [Inject]
    private CacheService cacheService { get; set; }
    [Inject]
    private IJSRuntime JSRuntime { get; set; }

    [Inject]
    private AuthenticationStateProvider AuthenticationStateProvider { get; set; }
	
    [Inject]
    private HttpClient Http { get; set; } = null!;
    /// <summary>
    /// Supplies the "DiscordWebhookUrl" entry that SendApplication posts to.
    /// </summary>
    [Inject] private IConfiguration Configuration { get; set; }
    [Inject]
    private NavigationManager NavigationManager { get; set; }
    [Inject]
    CustomAuthenticationStateProvider authStateProvider { get; set; } = null!;
    /// <summary>
    /// EditForm needs a non-null Model to build its EditContext. Every input's ValueExpression
    /// points at one of the component's private strings rather than at this object's properties, so
    /// nothing in this file ever fills this instance.
    /// </summary>
    private CasterApplicationFormData formData = new();
    private string Firstname = string.Empty;
    private string Lastname = string.Empty;
    private string DiscordName = string.Empty;
    private string Email = string.Empty;
    private string CastingExperience = string.Empty;
    private string CastingDuration = string.Empty;
    private string YouTubeLink1 = string.Empty;
    private string YouTubeLink2 = string.Empty;
    private string YouTubeLink3 = string.Empty;
    private string CALVIFENPitch = string.Empty;
    private string TarkovExperience = string.Empty;
    private string CastingPitch = string.Empty;

    /// <summary>
    /// Has one string property per form answer, named like the component's private fields. Nothing
    /// in this file reads or writes them.
    /// </summary>
    public class CasterApplicationFormData
    {
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string DiscordName { get; set; }
        public string Email { get; set; }
        public string CastingExperience { get; set; }
        public string CastingDuration { get; set; }
        public string YouTubeLink1 { get; set; }
        public string YouTubeLink2 { get; set; }
        public string YouTubeLink3 { get; set; }
        public string CALVIFENPitch { get; set; }
        public string TarkovExperience { get; set; }
        public string CastingPitch { get; set; }
    }
    /// <summary>
    /// Stays null until OnInitializedAsync finishes, and stays null if neither the cache nor the
    /// request returns an account. The render code reads it with ?. for that reason.
    /// </summary>
    private Account profileAccount { get; set; }
    /// <summary>
    /// Set to true when sending starts. It ends up true only after a success status, so it also
    /// acts as the success flag that HandleValidSubmit reads.
    /// </summary>
    private bool SubmitDisabled { get; set; }

    /// <summary>
    /// The sequence numbers passed to the builder mark source positions for Blazor's diffing. Each
    /// must stay a fixed literal and unique within its builder, including across the if/else
    /// branches, so a new element should get a fresh number rather than a reused one.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "container");
        builder.OpenComponent<EditForm>(2);
        // Validation and the submit callback work from the EditContext that EditForm creates
        // around this model.
        builder.AddAttribute(3, "Model", formData);
        // EditForm calls this callback only when validation passes. There is no validator
        // component in the tree, so the browser's own checks on the "required" inputs are what
        // block an incomplete submit.
        builder.AddAttribute(4, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
        // The child content is a separate fragment with its own builder, form. It ignores the
        // EditContext argument it receives.
        builder.AddAttribute(5, "ChildContent", (RenderFragment<EditContext>)(context => form =>
        {
            form.AddMarkupContent(6, "<br><br><br><br><br>\n");
            form.OpenElement(7, "div");
            form.AddAttribute(8, "class", "row medium-margin justify-content-center");
            form.OpenElement(9, "div");
            form.AddAttribute(10, "class", "col-md-10");

            // Profile header
            form.OpenElement(11, "div");
            form.AddAttribute(12, "class", "justify-content-center text-center");
            form.AddMarkupContent(13, "<h1>Ambassador Application</h1>\n<br><br>");
            // Covers two cases, a missing account and an empty picture URL. Both show the bundled
            // default image.
            if (string.IsNullOrEmpty(profileAccount?.ProfilePicURL))
            {
                form.AddMarkupContent(14, "<img style=\"border-radius: 50%; width: 140px; height: 140px; object-fit: cover;\" src=\"images/DefaultProfile.png\">");
            }
            else
            {
                form.OpenElement(15, "img");
                form.AddAttribute(16, "style", "border-radius: 50%; width: 140px; height: 140px; object-fit: cover;");
                // The account's URL is set as an attribute value instead of being written into a
                // markup string.
                form.AddAttribute(17, "src", profileAccount.ProfilePicURL);
                form.CloseElement();
            }
            form.AddMarkupContent(18, "<br>\n");
            form.OpenElement(19, "div");
            form.AddAttribute(20, "class", "col-6 offset-3");
            form.AddMarkupContent(21, "<label for class=\"form-label mt-3\">First & Last Name</label>\n");
            form.OpenElement(22, "div");
            form.AddAttribute(23, "class", "input-group mb-3");
            form.AddAttribute(24, "style", "text-align: center;");
            form.OpenComponent<InputText>(25);
            form.AddAttribute(26, "aria-label", "First name");
            form.AddAttribute(27, "class", "form-control bg-dark text-light border-0");
            form.AddAttribute(28, "style", "text-align: center;");
            // The identity inputs are disabled, so their values come only from OnInitializedAsync.
            // ValueChanged and ValueExpression are still passed because InputBase components
            // require a ValueExpression to identify their field.
            form.AddAttribute(29, "disabled", true);
            form.AddAttribute(30, "Value", Firstname);
            form.AddAttribute(31, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Firstname = value));
            // The expression names the component field, so the EditContext tracks this input as
            // that field of the component.
            form.AddAttribute(32, "ValueExpression", (Expression<Func<string>>)(() => Firstname));
            form.CloseComponent();
            form.AddMarkupContent(33, "\n");
            form.OpenComponent<InputText>(34);
            form.AddAttribute(35, "aria-label", "Last name");
            form.AddAttribute(36, "class", "form-control bg-dark text-light border-0");
            form.AddAttribute(37, "style", "text-align: center;");
            form.AddAttribute(38, "disabled", true);
            form.AddAttribute(39, "Value", Lastname);
            form.AddAttribute(40, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Lastname = value));
            form.AddAttribute(41, "ValueExpression", (Expression<Func<string>>)(() => Lastname));
            form.CloseComponent();
            form.CloseElement();
            form.CloseElement();
            form.CloseElement();

            // Account details
            form.AddMarkupContent(42, "\n");
            form.OpenElement(43, "div");
            form.AddAttribute(44, "class", "row mt-5");
            form.OpenElement(45, "div");
            form.AddAttribute(46, "class", "col-3 offset-3");
            form.AddMarkupContent(47, "<label for class=\"form-label\">Discord Username</label>\n");
            form.OpenComponent<InputText>(48);
            form.AddAttribute(49, "class", "form-control bg-dark text-light border-0");
            form.AddAttribute(50, "style", "text-align: center;");
            form.AddAttribute(51, "type", "text");
            form.AddAttribute(52, "disabled", true);
            form.AddAttribute(53, "Value", DiscordName);
            form.AddAttribute(54, "ValueChanged", EventCallback.Factory.Create<string>(this, value => DiscordName = value));
            form.AddAttribute(55, "ValueExpression", (Expression<Func<string>>)(() => DiscordName));
            form.CloseComponent();
            form.CloseElement();
            form.AddMarkupContent(56, "\n");
            form.OpenElement(57, "div");
            form.AddAttribute(58, "class", "col-3");
            form.AddMarkupContent(59, "<label for class=\"form-label\">Email</label>\n");
            form.OpenElement(60, "div");
            form.AddAttribute(61, "class", "input-group");
            form.OpenComponent<InputText>(62);
            form.AddAttribute(63, "class", "form-control bg-dark text-light border-0");
            form.AddAttribute(64, "style", "text-align: center;");
            form.AddAttribute(65, "type", "email");
            form.AddAttribute(66, "disabled", true);
            form.AddAttribute(67, "Value", Email);
            form.AddAttribute(68, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Email = value));
            form.AddAttribute(69, "ValueExpression", (Expression<Func<string>>)(() => Email));
            form.CloseComponent();
            form.CloseElement();
            form.CloseElement();
            form.CloseElement();
            form.AddMarkupContent(70, "\n");
            // Tells the applicant that the disabled fields above will be sent. SendApplication
            // puts Firstname, Lastname, DiscordName and Email into the embed.
            form.AddMarkupContent(71, "<p class=\"mt-5 text-center\">Your account name, email, and Discord username will be submitted with your application.</p>");
            form.CloseElement();

            // Application questions
            form.AddMarkupContent(72, "\n");
            form.OpenElement(73, "div");
            form.AddAttribute(74, "class", "row justify-content-center");
            form.OpenElement(75, "div");
            form.AddAttribute(76, "class", "col-12");
            form.AddMarkupContent(77, "<h2 class=\"pt-5\">Required Form Fields</h2>\n");
            form.OpenElement(78, "div");
            form.AddAttribute(79, "class", "accordion");
            form.AddAttribute(80, "id", "accordionExample");

            form.OpenElement(81, "div");
            form.AddAttribute(82, "class", "accordion-item");
            // Bootstrap's collapse plugin reads data-bs-toggle and data-bs-target on this button
            // to open and close the panel whose id is "collapseOne". Every section starts
            // collapsed.
            form.AddMarkupContent(83, "<h2 class=\"accordion-header\"><button class=\"accordion-button collapsed\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#collapseOne\" aria-expanded=\"false\" aria-controls=\"collapseOne\">\nGeneral Information\n</button></h2>\n");
            form.OpenElement(84, "div");
            form.AddAttribute(85, "id", "collapseOne");
            form.AddAttribute(86, "class", "accordion-collapse collapse");
            // Because each panel names the same data-bs-parent, opening one section closes any
            // other that is open.
            form.AddAttribute(87, "data-bs-parent", "#accordionExample");
            form.OpenElement(88, "div");
            form.AddAttribute(89, "class", "accordion-body");
            form.OpenElement(90, "p");
            form.AddMarkupContent(91, "<label for class=\"form-label\">What platform do you stream on?</label>\n");
            // The platform choice is stored in CastingExperience, and the embed labels it
            // "Platform".
            form.OpenComponent<InputSelect<string>>(92);
            form.AddAttribute(93, "class", "form-select mb-5");
            form.AddAttribute(94, "required", true);
            form.AddAttribute(95, "Value", CastingExperience);
            form.AddAttribute(96, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CastingExperience = value));
            form.AddAttribute(97, "ValueExpression", (Expression<Func<string>>)(() => CastingExperience));
            form.AddAttribute(98, "ChildContent", (RenderFragment)(options =>
            {
                // The placeholder option has an empty value. Combined with "required", the browser
                // rejects a submit until a real platform is picked.
                options.AddMarkupContent(99, "<option selected value=\"\">Select...</option>\n");
                options.AddMarkupContent(100, "<option value=\"Kick\">Kick</option>\n");
                options.AddMarkupContent(101, "<option value=\"Twitch\">Twitch</option>\n");
                options.AddMarkupContent(102, "<option value=\"YouTube\">YouTube</option>\n");
                options.AddMarkupContent(103, "<option value=\"TikTok\">TikTok</option>");
            }));
            form.CloseComponent();
            form.AddMarkupContent(104, "\n");
            form.OpenElement(105, "div");
            form.AddAttribute(106, "class", "mb-5");
            form.AddMarkupContent(107, "<label for class=\"form-label\">Please link your analytics from StreamsCharts.com</label>\n");
            form.OpenComponent<InputText>(108);
            form.AddAttribute(109, "class", "form-control");
            form.AddAttribute(110, "style", "text-align: start;");
            form.AddAttribute(111, "type", "text");
            form.AddAttribute(112, "placeholder", "https://streamscharts.com/channels/USER?platform=PLATFORM");
            form.AddAttribute(113, "required", true);
            // The analytics link is stored in CastingDuration, and the embed labels it "Analytics
            // Link".
            form.AddAttribute(114, "Value", CastingDuration);
            form.AddAttribute(115, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CastingDuration = value));
            form.AddAttribute(116, "ValueExpression", (Expression<Func<string>>)(() => CastingDuration));
            form.CloseComponent();
            form.CloseElement();
            form.AddMarkupContent(117, "\n");
            form.OpenElement(118, "div");
            form.AddAttribute(119, "class", "mb-3");
            form.AddMarkupContent(120, "<label for class=\"form-label\">Why do you think you would be a good CALVIFEN Ambassador?</label>\n");
            form.OpenComponent<InputTextArea>(121);
            form.AddAttribute(122, "class", "form-control");
            form.AddAttribute(123, "placeholder", "The more information the better.");
            form.AddAttribute(124, "autocomplete", "off");
            form.AddAttribute(125, "rows", "3");
            form.AddAttribute(126, "required", true);
            // The answer to this question is stored in CastingPitch.
            form.AddAttribute(127, "Value", CastingPitch);
            form.AddAttribute(128, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CastingPitch = value));
            form.AddAttribute(129, "ValueExpression", (Expression<Func<string>>)(() => CastingPitch));
            form.CloseComponent();
            form.CloseElement();
            form.CloseElement();
            form.CloseElement();
            form.CloseElement();
            form.CloseElement();

            form.AddMarkupContent(130, "\n");
            form.OpenElement(131, "div");
            form.AddAttribute(132, "class", "accordion-item");
            form.AddMarkupContent(133, "<h2 class=\"accordion-header\"><button class=\"accordion-button collapsed\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#collapseTwo\" aria-expanded=\"false\" aria-controls=\"collapseTwo\">\nSocial Media Links\n</button></h2>\n");
            form.OpenElement(134, "div");
            form.AddAttribute(135, "id", "collapseTwo");
            form.AddAttribute(136, "class", "accordion-collapse collapse");
            form.AddAttribute(137, "data-bs-parent", "#accordionExample");
            form.OpenElement(138, "div");
            form.AddAttribute(139, "class", "accordion-body");
            form.OpenElement(140, "p");
            form.OpenElement(141, "div");
            form.AddAttribute(142, "class", "mb-3");
            form.AddMarkupContent(143, "<label for=\"exampleFormControlInput1\" class=\"form-label\">To be considered, please link your social media accounts below.</label>\n");
            form.OpenComponent<InputText>(144);
            form.AddAttribute(145, "class", "form-control");
            form.AddAttribute(146, "style", "text-align: center;");
            form.AddAttribute(147, "type", "text");
            form.AddAttribute(148, "placeholder", "Kick/Twitch");
            form.AddAttribute(149, "required", true);
            // Only the first social link is required. YouTubeLink2 and YouTubeLink3 may be left
            // empty and are then sent as blank lines.
            form.AddAttribute(150, "Value", YouTubeLink1);
            form.AddAttribute(151, "ValueChanged", EventCallback.Factory.Create<string>(this, value => YouTubeLink1 = value));
            form.AddAttribute(152, "ValueExpression", (Expression<Func<string>>)(() => YouTubeLink1));
            form.CloseComponent();
            form.CloseElement();
            form.AddMarkupContent(153, "\n");
            form.OpenElement(154, "div");
            form.AddAttribute(155, "class", "mb-3");
            form.OpenComponent<InputText>(156);
            form.AddAttribute(157, "class", "form-control");
            form.AddAttribute(158, "style", "text-align: center;");
            form.AddAttribute(159, "type", "text");
            form.AddAttribute(160, "placeholder", "Twitter Link");
            form.AddAttribute(161, "Value", YouTubeLink2);
            form.AddAttribute(162, "ValueChanged", EventCallback.Factory.Create<string>(this, value => YouTubeLink2 = value));
            form.AddAttribute(163, "ValueExpression", (Expression<Func<string>>)(() => YouTubeLink2));
            form.CloseComponent();
            form.CloseElement();
            form.AddMarkupContent(164, "\n");
            form.OpenElement(165, "div");
            form.AddAttribute(166, "class", "mb-3");
            form.OpenComponent<InputText>(167);
            form.AddAttribute(168, "class", "form-control");
            form.AddAttribute(169, "style", "text-align: center;");
            form.AddAttribute(170, "type", "text");
            form.AddAttribute(171, "placeholder", "YouTube/TikTok/Etc.");
            form.AddAttribute(172, "Value", YouTubeLink3);
            form.AddAttribute(173, "ValueChanged", EventCallback.Factory.Create<string>(this, value => YouTubeLink3 = value));
            form.AddAttribute(174, "ValueExpression", (Expression<Func<string>>)(() => YouTubeLink3));
            form.CloseComponent();
            form.CloseElement();
            form.CloseElement();
            form.CloseElement();
            form.CloseElement();
            form.CloseElement();

            form.AddMarkupContent(175, "\n");
            form.OpenElement(176, "div");
            form.AddAttribute(177, "class", "accordion-item");
            form.AddMarkupContent(178, "<h2 class=\"accordion-header\"><button class=\"accordion-button collapsed\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#collapseThree\" aria-expanded=\"false\" aria-controls=\"collapseThree\">\nAdditional Information\n</button></h2>\n");
            form.OpenElement(179, "div");
            form.AddAttribute(180, "id", "collapseThree");
            form.AddAttribute(181, "class", "accordion-collapse collapse");
            form.AddAttribute(182, "data-bs-parent", "#accordionExample");
            form.OpenElement(183, "div");
            form.AddAttribute(184, "class", "accordion-body");
            form.OpenElement(185, "p");
            form.OpenElement(186, "div");
            form.AddAttribute(187, "class", "mb-3");
            form.AddMarkupContent(188, "<label for class=\"form-label\">Why do you want to be part of the CALVIFEN staff team?</label>\n");
            form.OpenComponent<InputTextArea>(189);
            form.AddAttribute(190, "class", "form-control");
            form.AddAttribute(191, "placeholder", "The more information the better.");
            form.AddAttribute(192, "autocomplete", "off");
            form.AddAttribute(193, "rows", "3");
            form.AddAttribute(194, "required", true);
            // The staff-team answer is stored in CALVIFENPitch, and the embed places it last.
            form.AddAttribute(195, "Value", CALVIFENPitch);
            form.AddAttribute(196, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CALVIFENPitch = value));
            form.AddAttribute(197, "ValueExpression", (Expression<Func<string>>)(() => CALVIFENPitch));
            form.CloseComponent();
            form.CloseElement();
            form.AddMarkupContent(198, "\n<br>");
            form.CloseElement();
            form.CloseElement();
            form.CloseElement();
            form.CloseElement();
            form.CloseElement();

            // While a send is running, or after one succeeds, a disabled button replaces Send, so
            // a second click cannot post again.
            if (SubmitDisabled)
            {
                form.AddMarkupContent(199, "<button disabled class=\"button\">Sent</button>");
            }
            else
            {
                // No type attribute is set, so inside the form this button acts as a submit button
                // and clicking it fires EditForm's submit.
                form.OpenElement(200, "button");
                form.AddAttribute(201, "class", "btn btn-primary px-4 mx-4 my-3 rounded-5 col-auto");
                form.AddContent(203, "Send");
                form.CloseElement();
            }
            form.CloseElement();
            form.CloseElement();
            form.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the message, posts it, and records the outcome in SubmitDisabled. HandleValidSubmit
    /// depends on that flag instead of a return value.
    /// </summary>
    private async Task SendApplication()
    {
        // Disable submit button on click
        SubmitDisabled = true;

        // An anonymous object serialized with default JsonSerializer settings, so the JSON
        // property names are exactly the ones declared here. Title, Description, ImageUrl and
        // Fields sit at the top level of the posted body.
        var embed = new
        {
            Title = "New CALVIFEN Ambassador Application",
            Description = "",
            ImageUrl = "",
            Fields = new[]
            {
                new
                {
                    // The ** and __ wrappers use Discord markdown for bold and underline. The
                    // answers are inserted as typed, with no escaping, so markdown in an answer is
                    // rendered too.
                    Name = "A new Ambassador application has been submitted!",
                    Value = 
                        $"**__Name:__**" +
                        $"\n{Firstname} {Lastname}\n" +
                        $"\n" +
                        $"**__Discord Username:__**" +
                        $"\n{DiscordName}\n" + 
                        $"\n" +
                        $"**__Email Address:__**" +
                        $"\n{Email}\n" + 
                        $"\n" +
                        $"**__Platform__**" +
                        $"\n{CastingExperience}\n" +
                        $"\n" +
                        $"**__Analytics Link__**" +
                        $"\n{CastingDuration}\n" +
                        $"\n" +
                        $"**__Why do you want to be a CALVIFEN ambassador?__**" +
                        $"\n{CastingPitch}\n" +
                        $"\n" +
                        $"**__Social Media Links:__**" +
                        $"\n" +
                        $"Kick/Twitch:" +
                        $"\n{YouTubeLink1}\n" +
                        $"\n" +
                        $"Twitter Link:" +
                        $"\n{YouTubeLink2}\n" +
                        $"\n" +
                        $"YouTube/TikTok/Etc.:" +
                        $"\n{YouTubeLink3}\n" +
                        $"\n" +
                        $"**__Why do you want to be part of CALVIFEN?__**" +
                        $"\n{CALVIFENPitch}",
					Color = 5814783
                }
            }
        };

        // This client has no BaseAddress, so the configured webhook URL must be absolute for
        // PostAsync to accept it.
        var httpClient = new HttpClient();
        // An indexer lookup that returns null when the key is not configured.
        var webhookURL = Configuration["DiscordWebhookUrl"];
         
        // Serializes the embed once into a UTF-8 body with an application/json content type.
        var content = new StringContent(JsonSerializer.Serialize(embed), Encoding.UTF8, "application/json");

        // A refused or failed post brings Send back, so the applicant can try again.
        try
        {
            // Blazor re-renders at this first incomplete await, so the "Sent" button shows while
            // the post is in flight.
            var response = await httpClient.PostAsync(webhookURL, content);
            // Any non-2xx response, for example a 404 from a wrong webhook URL, sets the flag back
            // to false. The Send button then returns and HandleValidSubmit shows the error alert.
            SubmitDisabled = response.IsSuccessStatusCode;
        }
        catch (HttpRequestException)
        {
            // Only HttpRequestException, such as a network failure, is handled here. Any other
            // exception leaves SubmitDisabled true and reaches HandleValidSubmit unhandled.
            SubmitDisabled = false;
        }
    }
    /// <summary>
    /// Runs only after EditForm validation passes. Its result depends entirely on the
    /// SubmitDisabled value that SendApplication leaves behind.
    /// </summary>
    private async Task HandleValidSubmit()
    { 
       await SendApplication();
       // False here means the post was refused or failed. The user stays on the form with Send
       // enabled and their answers kept in the fields.
       if (!SubmitDisabled)
       {
           await JSRuntime.InvokeVoidAsync("alert", "There was an error submitting your Ambassador application. Please try again later.");
           return;
       }
       // With forceLoad false, this navigates to the home route inside the running app rather than
       // reloading the page. The success alert is then shown through the same JS runtime.
       NavigationManager.NavigateTo("/", forceLoad: false);
       await JSRuntime.InvokeVoidAsync("alert", "Your Ambassador application has been successfully submitted.");
    }

    /// <summary>
    /// The first render happens before this completes, so the header shows the default picture and
    /// empty identity fields until the account arrives and Blazor renders again.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Tries the cache first under the key "/Account/me", so repeat visits skip the HTTP
        // request.
        profileAccount = await cacheService.GetCacheItemAsync<Account>("/Account/me");
        if (profileAccount == null)
        {
            // A relative path, so it resolves against the injected client's base address.
            // GetFromJsonAsync throws on a non-success status, and that exception is not caught
            // here.
            profileAccount = await Http.GetFromJsonAsync<Account>($"/Account/me");
            if (profileAccount != null)
            {
                // Only a non-null account is cached, with a ten-minute lifetime, so a missing
                // account is requested again on the next visit.
                await cacheService.SetCacheItemAsync("/Account/me", profileAccount, TimeSpan.FromMinutes(10));
            }
        }

        // If no account was found, the four identity fields keep their empty-string defaults and
        // are sent empty.
        if (profileAccount != null)
        {
            Firstname = profileAccount.FirstName;
            Lastname = profileAccount.LastName;
            DiscordName = profileAccount.DiscordName;
            Email = profileAccount.Email;
        }
    }
}
