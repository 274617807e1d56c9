/*
 * Renders a clip submission form directly through a RenderTreeBuilder and posts the answers to a
 * Discord webhook as one embed message. OnInitializedAsync loads the signed-in account, first from
 * the cache service and otherwise from the /Account/me endpoint, and copies its names into fields.
 * BuildRenderTree binds the game, description, tournament, link and disclaimer inputs to private
 * fields through the AddTextInput and AddSelect helpers, so every edit writes straight back to its
 * field. The Send button calls SendApplication, which reads those same fields, holds the button
 * disabled while posting, and then goes home on success or re-enables Send on failure.
 */
namespace Kick_Events.Pages.Forms;

using System.Text;
using System.Text.Json;
using System.Net.Http.Json;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using KickEventsDataTier.Models;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.Authorization;

/// <summary>
/// All markup for this routed component comes from BuildRenderTree below.
/// </summary>
[Route("/ClipSubmission")]
public class ClipSubmission : ComponentBase
{
    [Inject]
    private Services.CacheService cacheService { get; set; }
    [Inject]
	private IJSRuntime JSRuntime { get; set; }
    [Inject]
	private AuthenticationStateProvider AuthenticationStateProvider { get; set; }
    [Inject]
	private HttpClient Http { get; set; }
    [Inject]
	private IConfiguration Configuration { get; set; }
    [Inject]
	private NavigationManager NavigationManager { get; set; }
    [Inject]
	private CustomAuthenticationStateProvider authStateProvider { get; set; }

    /// <summary>
    /// Stays null until OnInitializedAsync finishes, or for good when neither the cache nor the
    /// endpoint returns an account; the render copes with null by showing the default picture.
    /// </summary>
    private Account? profileAccount { get; set; }

    /// <summary>
    /// Filled from the account and shown only in a disabled input, so the binding exists but the
    /// user cannot edit it.
    /// </summary>
    private string DiscordName { get; set; } = string.Empty;
    private string Email { get; set; } = string.Empty;

    /// <summary>
    /// These start empty, and the empty string equals the value of the "Select..." option, so each
    /// select shows that placeholder until a real choice is made.
    /// </summary>
    private string GameName { get; set; } = string.Empty;
    private string ClipDescription { get; set; } = string.Empty;
    private string CALVIFENTourney { get; set; } = string.Empty;
    private string ClipLink { get; set; } = string.Empty;

    /// <summary>
    /// Not shown on the form; they reach only the webhook message.
    /// </summary>
    private string StreamingPlatformName = string.Empty;
    private string PlatformUserName = string.Empty;

    /// <summary>
    /// Interpolated into the message as True or False; the Send button does not depend on it.
    /// </summary>
    private bool MediaReleaseDisclaimer { get; set; }
    /// <summary>
    /// While true, the render emits a button with no click handler, so a second click cannot start
    /// a second post.
    /// </summary>
    private bool SubmitDisabled = false;

    private const string ProfilePictureStyle = "border-radius: 50%; width: 140px; height: 140px; object-fit: cover;";

    /// <summary>
    /// Sequence numbers are fixed per call site, and helpers take a base number and add offsets, so
    /// each helper needs a free range: AddTextInput at 20 uses 20 to 28, and the next element
    /// starts at 30. Every OpenElement or OpenComponent must be matched by a Close call, or the
    /// nesting below shifts.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "container");
        builder.AddMarkupContent(2, "<br><br><br><br><br>");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "row medium-margin justify-content-center");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "col-md-10");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "job-card");

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "justify-content-center text-center");
        builder.AddMarkupContent(11, "<h1>Clip Submission</h1><br><br>");
        builder.OpenElement(12, "img");
        builder.AddAttribute(13, "style", ProfilePictureStyle);
        // A null account or an empty picture URL both fall back to the bundled default image.
        builder.AddAttribute(14, "src", string.IsNullOrEmpty(profileAccount?.ProfilePicURL) ? "images/DefaultProfile.png" : profileAccount.ProfilePicURL);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "row mt-5");
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "col-3 mx-auto text-center");
        builder.AddMarkupContent(19, "<label for class=\"form-label\">Discord Username</label>");
        // Passing "disabled" as the flag attribute makes this input render with disabled set to
        // true.
        AddTextInput(builder, 20, "form-control bg-dark text-light border-0", "text-align: center;", null, "disabled",
            DiscordName, value => DiscordName = value, () => DiscordName);
        builder.CloseElement();
        builder.CloseElement();
        // This third close ends the job-card div, so the form rows below sit beside the card
        // inside the col-md-10 column.
        builder.CloseElement();

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "row justify-content-center text-center");
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "col-10");
        builder.AddMarkupContent(34, "<h2 class=\"pt-5\">Clip Submission Form</h2>");

        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "accordion");
        builder.AddAttribute(37, "id", "accordionExample");

        // General information section
        OpenAccordionItem(builder, 40, "collapseOne", "General Information");

        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "mb-5");
        builder.AddMarkupContent(52, "<label for class=\"form-label\">What game is this clip from?</label>");
        AddSelect(builder, 53, GameName, value => GameName = value, () => GameName,
            ("Escape From Tarkov", "Escape From Tarkov"),
            ("Escape From Tarkov: Arena", "Escape From Tarkov: Arena"),
            ("Overwatch 2", "Overwatch 2"),
            ("Valorant", "Valorant"),
            ("Rainbow Six Siege", "Rainbow Six Siege"),
            ("Call of Duty Warzone", "Call of Duty Warzone"));
        builder.CloseElement();

        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "mb-5");
        builder.AddMarkupContent(62, "<label for class=\"form-label\">Explain what happened in this clip.</label>");
        AddTextInput(builder, 63, "form-control", "text-align: start;", "I won a 1v5 in the Takedown: Arena League.", "required",
            ClipDescription, value => ClipDescription = value, () => ClipDescription);
        builder.CloseElement();

        // This select has no mb-5 wrapper div; the select's own mb-5 class supplies the spacing.
        builder.AddMarkupContent(72, "<label for class=\"form-label\">Was this clip from a CALVIFEN Tournament?</label>");
        AddSelect(builder, 73, CALVIFENTourney, value => CALVIFENTourney = value, () => CALVIFENTourney,
            ("Yes", "Yes"),
            ("No", "No"));

        builder.OpenElement(80, "div");
        builder.AddAttribute(81, "class", "mb-5");
        builder.AddMarkupContent(82, "<label for class=\"form-label\">Clip Link</label>");
        AddTextInput(builder, 83, "form-control", "text-align: start;", "YouTube Link/Google Drive Download Link", "required",
            ClipLink, value => ClipLink = value, () => ClipLink);
        builder.CloseElement();

        // Closes the four elements OpenAccordionItem left open.
        CloseAccordionItem(builder);

        // Acknowledgements section
        OpenAccordionItem(builder, 100, "collapseTwo", "Acknowledgements");

        builder.OpenElement(110, "div");
        builder.AddAttribute(111, "class", "col-lg-12 input-group mt-3 mb-3");
        builder.OpenElement(112, "div");
        builder.AddAttribute(113, "class", "input-group-text bg-dark text-light");
        // Value, ValueChanged and ValueExpression go together: the callback writes the ticked
        // state back to MediaReleaseDisclaimer, and the expression names that field for the input
        // component.
        builder.OpenComponent<InputCheckbox>(114);
        builder.AddComponentParameter(115, "class", "form-check-input mt-0 bg-dark text-light");
        builder.AddComponentParameter(116, "type", "checkbox");
        builder.AddComponentParameter(117, "aria-label", "");
        builder.AddComponentParameter(118, "Value", MediaReleaseDisclaimer);
        builder.AddComponentParameter(119, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => MediaReleaseDisclaimer = value));
        builder.AddComponentParameter(120, "ValueExpression", (Expression<Func<bool>>)(() => MediaReleaseDisclaimer));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(121, "<span class=\"input-group-text bg-dark text-light\">I agree to the Media Release Disclaimer on the CALVIFEN Policies page.</span>");
        builder.CloseElement();

        CloseAccordionItem(builder);

        builder.CloseElement();

        // The disabled branch is plain markup with no handler, so nothing can fire while a post is
        // running.
        if (SubmitDisabled)
        {
            builder.AddMarkupContent(130, "<button disabled class=\"btn btn-outline-dark px-4 mx-4 mb-5 mt-3 rounded-5 col-auto\">Send</button>");
        }
        else
        {
            builder.OpenElement(131, "button");
            builder.AddAttribute(132, "class", "btn btn-primary px-4 mx-4 mb-5 mt-3 rounded-5 col-auto");
            // Creating the callback with this as receiver makes the component re-render after the
            // handler runs, which is how a change to SubmitDisabled reaches the page.
            builder.AddAttribute(133, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendApplication));
            builder.AddContent(134, "Send");
            builder.CloseElement();
        }

        // Five closes end col-10, the row at 30, col-md-10, the row at 3 and the container at 0,
        // in that order.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(140, "<br>\r\n<br>\r\n<br>\r\n<br>\r\n<br>");
    }

    /// <summary>
    /// Leaves four elements open (the item, the collapse div, the body and a p), which
    /// CloseAccordionItem must close. collapseId is used both as the collapse div's id and, with a
    /// leading #, as the toggle's target, so it must differ between items; the data-bs-parent
    /// setting points at the accordion id set in BuildRenderTree, so opening one item collapses the
    /// other. It takes sequence through sequence + 9.
    /// </summary>
    private static void OpenAccordionItem(RenderTreeBuilder builder, int sequence, string collapseId, string title)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "accordion-item");
        builder.AddMarkupContent(sequence + 2,
            $"<h2 class=\"accordion-header\"><button class=\"accordion-button collapsed\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#{collapseId}\" aria-expanded=\"false\" aria-controls=\"{collapseId}\">{title}</button></h2>");
        builder.OpenElement(sequence + 3, "div");
        builder.AddAttribute(sequence + 4, "id", collapseId);
        builder.AddAttribute(sequence + 5, "class", "accordion-collapse collapse");
        builder.AddAttribute(sequence + 6, "data-bs-parent", "#accordionExample");
        builder.OpenElement(sequence + 7, "div");
        builder.AddAttribute(sequence + 8, "class", "accordion-body");
        builder.OpenElement(sequence + 9, "p");
    }

    /// <summary>
    /// Four closes, innermost first: p, accordion-body, the collapse div and the accordion-item.
    /// </summary>
    private static void CloseAccordionItem(RenderTreeBuilder builder)
    {
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Reserves sequence through sequence + 8. A null placeholder skips sequence + 4 without
    /// renumbering the rest, so the later offsets stay stable. flagAttribute is added with the
    /// value true, for example "required" or "disabled". setValue is wrapped in an EventCallback,
    /// so typing writes the text back to the field and triggers a re-render.
    /// </summary>
    private void AddTextInput(RenderTreeBuilder builder, int sequence, string cssClass, string style, string? placeholder, string flagAttribute,
        string value, Action<string> setValue, Expression<Func<string>> valueExpression)
    {
        builder.OpenComponent<InputText>(sequence);
        builder.AddComponentParameter(sequence + 1, "class", cssClass);
        builder.AddComponentParameter(sequence + 2, "style", style);
        builder.AddComponentParameter(sequence + 3, "type", "text");
        if (placeholder is not null)
        {
            builder.AddComponentParameter(sequence + 4, "placeholder", placeholder);
        }
        builder.AddComponentParameter(sequence + 5, flagAttribute, true);
        builder.AddComponentParameter(sequence + 6, "Value", value);
        builder.AddComponentParameter(sequence + 7, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.AddComponentParameter(sequence + 8, "ValueExpression", valueExpression);
        builder.CloseComponent();
    }

    /// <summary>
    /// Reserves sequence through sequence + 6 and always marks the select as required. The
    /// ChildContent fragment has its own sequence space starting at 0, and the loop reuses 1 to 3
    /// for every option. With two options the output is the empty "Select..." option followed by
    /// two option elements, each using the tuple's Value as its value attribute and its Text as the
    /// label.
    /// </summary>
    private void AddSelect(RenderTreeBuilder builder, int sequence, string value, Action<string> setValue, Expression<Func<string>> valueExpression,
        params (string Value, string Text)[] options)
    {
        builder.OpenComponent<InputSelect<string>>(sequence);
        builder.AddComponentParameter(sequence + 1, "class", "form-select mb-5");
        builder.AddComponentParameter(sequence + 2, "required", true);
        builder.AddComponentParameter(sequence + 3, "Value", value);
        builder.AddComponentParameter(sequence + 4, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.AddComponentParameter(sequence + 5, "ValueExpression", valueExpression);
        builder.AddComponentParameter(sequence + 6, "ChildContent", (RenderFragment)(content =>
        {
            content.AddMarkupContent(0, "<option selected value=\"\">Select...</option>");
            foreach (var option in options)
            {
                content.OpenElement(1, "option");
                content.AddAttribute(2, "value", option.Value);
                content.AddContent(3, option.Text);
                content.CloseElement();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds an anonymous object that System.Text.Json serializes with its property names as
    /// written. The embed description joins a bold label, the field value and a blank line for each
    /// answer, so an empty field still leaves its label in the message.
    /// </summary>
    private async Task SendApplication()
    {
        // Set before the first await, so the render that follows the handler's synchronous part
        // already shows the inert button while the post runs.
        SubmitDisabled = true;
        
        var postData = new
        {
            content = "New Community Clip Submission",
            header = "",
            mention = "@here",
            embeds = new[]
            {
                new
                {
                    title = "A New Community Clip Has Been Submitted!",
                    description = 
                    $"**__Discord Username:__**" + 
                    $"\n{DiscordName}\n" +
                    $"\n" +
                    $"**__Streaming Platform__**" + 
                    $"\n{StreamingPlatformName}\n" +
                    $"\n" +
                    $"**__Platform Name__**" + 
                    $"\n{PlatformUserName}\n" +
                    $"\n" +
                    $"**__Game Name__**" + 
                    $"\n{GameName}\n" +
                    $"\n" +
                    $"**__Clip Description__**" + 
                    $"\n{ClipDescription}\n" +
                    $"\n" +
                    $"**__Is This From A CALVIFEN Tournament?__**" + 
                    $"\n{CALVIFENTourney}\n" +
                    $"\n" +
                    $"**__Clip Link:__**" + 
                    $"\n{ClipLink}\n" +
                    $"\n" +
                    $"**__I Agree to the Media Release Disclaimer__**" + 
                    $"\n{MediaReleaseDisclaimer}\n",
                    color = 5814783
                }
            }
        };
        
        var httpClient = new HttpClient();  
            // The webhook URL comes from the DiscordWebhookUrl configuration key.
            var discordWebhookUrl = Configuration["DiscordWebhookUrl"];
            var content = new StringContent(JsonSerializer.Serialize(postData), Encoding.UTF8, "application/json");
            HttpResponseMessage response;
            try
            {
                response = await httpClient.PostAsync(discordWebhookUrl, content);
            }
            catch (HttpRequestException)
            {
                // A post that never reaches the webhook is told as a refused one below.
                response = new HttpResponseMessage(System.Net.HttpStatusCode.ServiceUnavailable);
            }

            // On success SubmitDisabled stays true, because the page is left right after the
            // alert.
            if (response.IsSuccessStatusCode)
            {
                await JSRuntime.InvokeVoidAsync("alert", "Your clip has been successfully submitted. It will be reviewed, and if approved, added into the clip rotation.");
                // Navigates within the app to the root path without a full page reload.
                NavigationManager.NavigateTo($"/", forceLoad: false);
			 }
            else
            {
                // A refused post brings Send back, so the clip can be sent again.
                SubmitDisabled = false;
                await JSRuntime.InvokeVoidAsync("alert", "There was an error submitting your clip. Please notify CALVIFEN Support via email: support@clipdesk.example");
            }
    }

    /// <summary>
    /// The key "/Account/me" serves both as the cache key and as the request path. A fetched
    /// account is cached for 10 minutes, and a null result is never cached, so a later visit asks
    /// the endpoint again.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        profileAccount = await cacheService.GetCacheItemAsync<Account>("/Account/me");
                if (profileAccount is null)
                {
                    profileAccount = await Http.GetFromJsonAsync<Account>("/Account/me");

                    if(profileAccount is not null)
                    {
                        await cacheService.SetCacheItemAsync<Account>("/Account/me", profileAccount, TimeSpan.FromMinutes(10));
                    }
                }

        // Without an account these fields stay empty, and the message is sent with blank lines
        // under those labels.
        if(profileAccount is not null)
        {
            this.DiscordName = profileAccount.DiscordName;
            this.Email = profileAccount.Email;
            // Whatever Utils.GetStreamingPlatformName returns is what the message shows under
            // Streaming Platform.
            StreamingPlatformName = Utils.GetStreamingPlatformName(profileAccount.StreamingPlatform);
            PlatformUserName = profileAccount.PlatformUsername;
        }
        
    }
}
