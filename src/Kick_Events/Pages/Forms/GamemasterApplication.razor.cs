/*
 * Renders a gamemaster application page built by hand with RenderTreeBuilder and posts the answers
 * to a Discord webhook. On initialization it loads the signed-in account from the cache service,
 * or from "/Account/me" on a miss, and copies the name, Discord name and email into read-only
 * inputs. BuildRenderTree wraps BuildFormContent in an EditForm whose OnValidSubmit runs
 * HandleValidSubmit. That handler calls SendApplication and then reads SubmitDisabled to choose
 * between an error alert and going home with a success alert. Answers live in private string
 * properties, bound two-way through helper methods that each open a region so their inner sequence
 * numbers stay separate.
 */
using Kick_Events.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json.Serialization;
using KickEventsDataTier.Models;
using System;

namespace Kick_Events.Pages.Forms
{
    /// <summary>
    /// Makes the component a routable page at /Gamemaster/Apply; it has no markup file, so all
    /// output comes from BuildRenderTree.
    /// </summary>
    [Route("/Gamemaster/Apply")]
    public class GamemasterApplication : ComponentBase
	{
        [Inject]
        private CacheService cacheService { get; set; }
        [Inject]
        private IJSRuntime JSRuntime { get; set; }
        [Inject]
        private AuthenticationStateProvider AuthenticationStateProvider { get; set; }
        [Inject]
        private HttpClient Http { get; set; }
        [Inject] private IConfiguration Configuration { get; set; }
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        [Inject]
        private CustomAuthenticationStateProvider authStateProvider { get; set; }

        /// <summary>
        /// EditForm needs either a Model or an EditContext, so the model is created up front and is
        /// never null when the first render happens.
        /// </summary>
        private CasterApplicationFormData formData { get; set; } = new CasterApplicationFormData();
        private KickEventsDataTier.Models.Account profileAccount { get; set; }

        /// <summary>
        /// These properties are what the inputs show and what the webhook receives. Each starts as
        /// an empty string; the account fields are overwritten in OnInitializedAsync and the
        /// answers by the ValueChanged callbacks the helpers wire up.
        /// </summary>
        private string Firstname { get; set; } = string.Empty;
        private string Lastname { get; set; } = string.Empty;
        private string DiscordName { get; set; } = string.Empty;
        private string Email { get; set; } = string.Empty;
        private string GamemasterExperience { get; set; } = string.Empty;
        private string CALVIFENPitch { get; set; } = string.Empty;
        private string BestGame { get; set; } = string.Empty;
        private string GamemasterPitch { get; set; } = string.Empty;

        /// <summary>
        /// Serves two roles: it picks between the Send and Sent buttons in BuildFormContent, and it
        /// is the success flag HandleValidSubmit reads after SendApplication returns.
        /// </summary>
        private bool SubmitDisabled { get; set; } = false;

        /// <summary>
        /// The inputs bind through ValueExpression to the page's own properties, not to this
        /// object's properties, so the field identifiers EditContext tracks refer to the component.
        /// </summary>
        public class CasterApplicationFormData
        {
            public string? Firstname { get; set; }
            public string? Lastname { get; set; }
            public string? DiscordName { get; set; }
            public string? Email { get; set; }
            public string? GamemasterExperience { get; set; }
            public string? CALVIFENPitch { get; set; }
            public string? TarkovExperience { get; set; }
            public string? GamemasterPitch { get; set; }
        }

        /// <summary>
        /// Sequence numbers here are fixed literals, as the render diff requires; the form's whole
        /// body comes from BuildFormContent.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container");
            builder.OpenComponent<EditForm>(2);
            builder.AddComponentParameter(3, "Model", formData);
            // Passing this as the receiver makes the component re-render around the callback,
            // which is what lets the Sent button appear while the post is still running.
            builder.AddComponentParameter(4, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            // The EditContext the form supplies is ignored; the method group BuildFormContent is
            // converted to a RenderFragment and rendered as is.
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Lays out the header, read-only account fields, the two accordion sections and the submit
        /// button. Where a branch chooses content, each side uses its own sequence numbers (8
        /// versus 9 to 11, and 44 versus 45 to 48), so the diff treats them as different content
        /// when the branch flips; keep new numbers literal and unique within this method.
        /// </summary>
        private void BuildFormContent(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<br><br><br><br><br>");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "row medium-margin justify-content-center");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "col-md-10");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "justify-content-center text-center");
            builder.AddMarkupContent(7, "<h1>Gamemaster Application</h1><br><br>");

            // Profile picture, falling back to the default image
            if (string.IsNullOrEmpty(profileAccount?.ProfilePicURL))
            {
                // On the first render OnInitializedAsync has usually not finished, so
                // profileAccount is still null and the ?. check shows the default image; the real
                // picture replaces it on the re-render after loading.
                builder.AddMarkupContent(8, "<img style=\"border-radius: 50%; width: 140px; height: 140px; object-fit: cover;\" src=\"images/DefaultProfile.png\">");
            }
            else
            {
                // The account's URL is set as an attribute through the builder rather than spliced
                // into markup text, so it is attribute-encoded.
                builder.OpenElement(9, "img");
                builder.AddAttribute(10, "style", "border-radius: 50%; width: 140px; height: 140px; object-fit: cover;");
                builder.AddAttribute(11, "src", profileAccount.ProfilePicURL);
                builder.CloseElement();
            }
            builder.AddMarkupContent(12, "<br>");

            // Account name
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "col-6 offset-3");
            builder.AddMarkupContent(15, "<label for class=\"form-label mt-3\">First & Last Name</label>");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "input-group mb-3");
            builder.AddAttribute(18, "style", "text-align: center;");
            // Both name parts sit in one input group; the type is null, so the InputText keeps its
            // default text type.
            AddDisabledInput(builder, 19, "First name", null, Firstname, value => Firstname = value, () => Firstname);
            AddDisabledInput(builder, 20, "Last name", null, Lastname, value => Lastname = value, () => Lastname);
            builder.CloseElement();
            builder.CloseElement();

            // Discord username and email
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "row mt-5");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "col-3 offset-3");
            builder.AddMarkupContent(25, "<label for class=\"form-label\">Discord Username</label>");
            // No aria-label is passed here because a visible label precedes the input.
            AddDisabledInput(builder, 26, null, "text", DiscordName, value => DiscordName = value, () => DiscordName);
            builder.CloseElement();
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "col-3");
            builder.AddMarkupContent(29, "<label for class=\"form-label\">Email</label>");
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "input-group");
            AddDisabledInput(builder, 32, null, "email", Email, value => Email = value, () => Email);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(33, "<p class=\"mt-5\">Your account name, email, and Discord username will be submitted with your application.</p>");
            builder.CloseElement();
            builder.CloseElement();

            // Application questions
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "row justify-content-center");
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "col-10 justify-content-center text-center");
            builder.AddMarkupContent(38, "<h2 class=\"pt-5\">Required Form Fields</h2>");
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "accordion");
            builder.AddAttribute(41, "id", "accordionExample");

            // The body lambda is its own RenderFragment, so its sequence numbers restart at 0
            // without clashing with the outer numbers 42 and 43.
            AddAccordionItem(builder, 42, "collapseOne", "Experience", body =>
            {
                body.AddMarkupContent(0, "<label for class=\"form-label\">Do you have experience moderating tournaments?</label>");
                AddSelect(body, 1, GamemasterExperience, value => GamemasterExperience = value, () => GamemasterExperience,
                    "Yes", "No");
                body.AddMarkupContent(2, "<label for class=\"form-label\">What game do you understand the most?</label>");
                // Each option's value equals its visible text, so BestGame holds the exact label
                // shown, and that label goes into the webhook message.
                AddSelect(body, 3, BestGame, value => BestGame = value, () => BestGame,
                    "Escape From Tarkov", "Escape From Tarkov: Arena", "Overwatch 2", "Valorant", "Rainbow Six Siege", "Call of Duty Warzone");
                AddTextArea(body, 4, "Why do you think you would be a good CALVIFEN Gamemaster?", GamemasterPitch, value => GamemasterPitch = value, () => GamemasterPitch);
            });

            AddAccordionItem(builder, 43, "collapseTwo", "Content References", body =>
            {
                AddTextArea(body, 0, "Why do you want to be part of the CALVIFEN staff team?", CALVIFENPitch, value => CALVIFENPitch = value, () => CALVIFENPitch);
                // The \r\n renders only as whitespace; the visible break before the note comes
                // from the br tag.
                body.AddMarkupContent(1, "<br>\r\nNote: CALVIFEN events are usually scheduled on Saturdays at 6-7pm EST and run for about 3 hours. If you are not available during this time, please do not apply.");
            });

            builder.CloseElement();

            // The button has no type attribute, so inside the EditForm's form it acts as a submit
            // button and triggers validation; the disabled Sent variant cannot submit again.
            if (SubmitDisabled)
            {
                builder.AddMarkupContent(44, "<button disabled class=\"btn btn-outline-light px-4 mx-4 my-3 rounded-5 col-auto\">Sent</button>");
            }
            else
            {
                builder.OpenElement(45, "button");
                builder.AddAttribute(46, "class", "btn btn-primary px-4 mx-4 my-3 rounded-5 col-auto");
                builder.AddContent(48, "Send");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders an InputText that the user cannot edit but that is still fully bound. InputBase
        /// requires ValueExpression, so value, callback and expression are all passed even though
        /// the field is display-only. Unmatched parameters such as class, style, type, disabled and
        /// aria-label pass through to the input element.
        /// </summary>
        private void AddDisabledInput(RenderTreeBuilder builder, int sequence, string? ariaLabel, string? type, string value, Action<string> setValue, Expression<Func<string>> valueExpression)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<InputText>(0);
            // Only added when given, so callers can rely on a separate label element instead.
            if (ariaLabel != null)
            {
                builder.AddComponentParameter(1, "aria-label", ariaLabel);
            }
            builder.AddComponentParameter(2, "class", "form-control bg-dark text-light border-0");
            builder.AddComponentParameter(3, "style", "text-align: center;");
            if (type != null)
            {
                builder.AddComponentParameter(4, "type", type);
            }
            builder.AddComponentParameter(5, "disabled", true);
            builder.AddComponentParameter(6, "Value", value);
            builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddComponentParameter(8, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders an InputSelect of strings with a placeholder followed by the given options; with
        /// no options, only the placeholder appears. The initial value "" matches the placeholder's
        /// value, so it shows as chosen until the user picks an answer.
        /// </summary>
        private void AddSelect(RenderTreeBuilder builder, int sequence, string value, Action<string> setValue, Expression<Func<string>> valueExpression, params string[] options)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<InputSelect<string>>(0);
            builder.AddComponentParameter(1, "class", "form-select mb-5");
            builder.AddComponentParameter(2, "required", true);
            builder.AddComponentParameter(3, "Value", value);
            builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddComponentParameter(5, "ValueExpression", valueExpression);
            builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(optionsBuilder =>
            {
                // The placeholder option has an empty value, so the required attribute stops a
                // form whose question is still on "Select...".
                optionsBuilder.AddMarkupContent(0, "<option selected value=\"\">Select...</option>");
                // Every option reuses sequence numbers 1 to 3, so options are diffed by position.
                // For example, the game list of six yields six option elements after the
                // placeholder.
                foreach (var option in options)
                {
                    optionsBuilder.OpenElement(1, "option");
                    optionsBuilder.AddAttribute(2, "value", option);
                    optionsBuilder.AddContent(3, option);
                    optionsBuilder.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders a required, labelled InputTextArea bound the same way as the other inputs. The
        /// label text is inserted into markup as given, so characters such as &lt; or &amp; in it
        /// are read as HTML.
        /// </summary>
        private void AddTextArea(RenderTreeBuilder builder, int sequence, string label, string value, Action<string> setValue, Expression<Func<string>> valueExpression)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mb-3");
            builder.AddMarkupContent(2, $"<label for class=\"form-label\">{label}</label>");
            builder.OpenComponent<InputTextArea>(3);
            builder.AddComponentParameter(4, "class", "form-control");
            builder.AddComponentParameter(5, "placeholder", "The more information the better.");
            builder.AddComponentParameter(6, "autocomplete", "off");
            // Extra attributes are passed as given; the string "3" becomes the rows attribute on
            // the textarea.
            builder.AddComponentParameter(7, "rows", "3");
            builder.AddComponentParameter(8, "required", true);
            builder.AddComponentParameter(9, "Value", value);
            builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddComponentParameter(11, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds one Bootstrap accordion panel. collapseId must be unique on the page, because the
        /// header button targets it through data-bs-target and the panel uses it as its id.
        /// data-bs-parent points at the container id set in BuildFormContent, so opening one panel
        /// collapses the other; both must change together.
        /// </summary>
        private void AddAccordionItem(RenderTreeBuilder builder, int sequence, string collapseId, string header, RenderFragment body)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "accordion-item");
            builder.AddMarkupContent(2, $"<h2 class=\"accordion-header\"><button class=\"accordion-button collapsed\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#{collapseId}\" aria-expanded=\"false\" aria-controls=\"{collapseId}\">{header}</button></h2>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "id", collapseId);
            builder.AddAttribute(5, "class", "accordion-collapse collapse");
            builder.AddAttribute(6, "data-bs-parent", "#accordionExample");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "accordion-body");
            builder.OpenElement(9, "p");
            // The caller's fragment is rendered inside a p element within the accordion body.
            builder.AddContent(10, body);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds the webhook payload from the page's own bound fields, not from formData; formData
        /// is only the EditForm model and none of its properties are ever set here. SubmitDisabled
        /// is set first so the next render swaps the Send button for a disabled "Sent" button while
        /// the post is still in flight; it stays set only when the post succeeds.
        /// </summary>
        private async Task SendApplication()
        {
            SubmitDisabled = true;
            // Send form data to Discord Webhook
            var message = new
            {
                content = "New CALVIFEN Gamemaster Application",
                username = "",
                avatar_url = "",
                embeds = new[] {
                    new
                    {
                        title = "A new Gamemaster application has been submitted!",
                        description = $"**__Name:__**\n{Firstname} {Lastname}\n\n**__Discord Username:__**\n{DiscordName}\n\n**__Email Address:__**\n{Email}\n\n**__Do you have experience moderating tournaments?__**\n{GamemasterExperience}\n\n**__What is your preferred game?__**\n{BestGame}\n\n**__Why do you want to be a CALVIFEN Gamemaster?__**\n{GamemasterPitch}\n\n**__Why do you want to be part of CALVIFEN?__**\n{CALVIFENPitch}",
                        color = 5814783
                    }
                }
            };

            // A separate client is created for the absolute webhook URL; the injected Http is used
            // only for the relative "/Account/me" call.
            HttpClient client = new HttpClient();
            // The target is read from the "DiscordWebhookUrl" configuration key on every send.
            string webhookUrl = Configuration["DiscordWebhookUrl"];
            // System.Text.Json keeps the anonymous type's property names as written, so content,
            // username, avatar_url and embeds arrive under those exact lowercase keys.
            StringContent content = new StringContent(System.Text.Json.JsonSerializer.Serialize(message), System.Text.Encoding.UTF8, "application/json");
            // A refused or failed post brings Send back, so the applicant can try again.
            try
            {
                HttpResponseMessage response = await client.PostAsync(webhookUrl, content);
                // Any non-success status, for example 400 or 404, leaves SubmitDisabled false and
                // brings Send back.
                SubmitDisabled = response.IsSuccessStatusCode;
            }
            catch (HttpRequestException)
            {
                SubmitDisabled = false;
            }
        }

        /// <summary>
        /// Only runs through EditForm's OnValidSubmit, so the webhook is posted only for a form
        /// the browser's validation let through.
        /// </summary>
        private async Task HandleValidSubmit()
        {
            // Runs the send first because its only result is the SubmitDisabled flag it leaves
            // behind.
            await SendApplication();
            if (!SubmitDisabled)
            {
                // Returning here keeps the user on the page with every answer still filled in, so
                // they can submit again.
                await JSRuntime.InvokeVoidAsync("alert", "There was an error submitting your Gamemaster application. Please try again later.");
                return;
            }
            // Navigation stays inside the app because forceLoad is false, and the success alert is
            // shown after moving to the home route.
            NavigationManager.NavigateTo("/", false);
            await JSRuntime.InvokeVoidAsync("alert", "Your Gamemaster application has been successfully submitted.");
        }

        /// <summary>
        /// Uses the cache first and falls back to the server; the cache key is the same string as
        /// the API path. A fetched account is cached for ten minutes, so later page visits in that
        /// window skip the request. If no account is found, the read-only fields stay empty.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Check if the data is cached
            profileAccount = await cacheService.GetCacheItemAsync<KickEventsDataTier.Models.Account>("/Account/me");

            // If the data is not cached, make a server call
            if (profileAccount == null)
            {
                profileAccount = await Http.GetFromJsonAsync<KickEventsDataTier.Models.Account>("/Account/me");
                // Update the cache
                if (profileAccount != null)
                {
                    await cacheService.SetCacheItemAsync("/Account/me", profileAccount, TimeSpan.FromMinutes(10));
                }
            }

            // Binds account fields to form fields if applicable
            if (profileAccount != null)
            {
                // Copies the account into the page properties that the read-only inputs and the
                // webhook message both read.
                this.Firstname = profileAccount.FirstName;
                this.Lastname = profileAccount.LastName;
                this.DiscordName = profileAccount.DiscordName;
                this.Email = profileAccount.Email;
            }
        }
    }
}
