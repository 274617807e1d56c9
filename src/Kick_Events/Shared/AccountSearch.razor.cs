using Kick_Events.Services;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using System.Linq.Expressions;
using System.Net.Http.Json;

namespace Kick_Events.Shared
{
    /// <summary>
    /// Type-ahead box. Once the text is long enough it fetches accounts from the server, then
    /// narrows that result locally on later keystrokes.
    /// </summary>
    public class AccountSearch : ComponentBase
    {
        /// <summary>
        /// CSS isolation scope attribute, added to every rendered element so scoped styles apply.
        /// The "No results" markup repeats the same literal, so change both together.
        /// </summary>
        private const string ScopeAttribute = "b-j57iqwefku";
        /// <summary>
        /// Null hides the dropdown. An empty list shows "No results" instead.
        /// </summary>
        private List<Account>? filteredAccounts;
        /// <summary>
        /// Server result for lastFilterFromDB. While it is null, or the input no longer starts
        /// with that text, the next long enough input queries the server again.
        /// </summary>
        private List<Account>? lastAccountListFromDB;
        private string? lastFilterFromDB;
        private string _searchText = string.Empty;
        private string? filter;
        [Inject]
        private HttpClient Http { get; set; }
        /// <summary>
        /// Gets or sets the placeholder text for the input field.
        /// </summary>
        [Parameter]
        public string Placeholder { get; set; }

        /// <summary>
        /// Gets or sets the text in the input field.
        /// </summary>
        [Parameter]
        public string Value { 
            get => _searchText;
            set
            {
                // Notifies only on a real change, so a parent binding that writes back the same
                // value does not raise ValueChanged again.
                if (_searchText != value)
                {
                    _searchText = value;
                    if (ValueChanged.HasDelegate)
                    {
                        ValueChanged.InvokeAsync(value);
                    }
                }
            }
        }

        /// <summary>
        /// Would you like to do something when the value changes?
        /// </summary>
        [Parameter]
        public EventCallback<string> ValueChanged { get; set; }

        /// <summary>
        /// This allows you to set the initial value of the accountId when binding via @bind-Value:accountId
        /// Example: 
        /// // default value usage
        /// <AccountSearch @bind-Value="account.PlatformUsername" Placeholder="Platform Username" @bind-AccountId="account.PlatformId" TextBoxClass="form-control" />
        /// OR
        /// // with using a different variable for the accountId - without having to use the AccountChanged event.
        /// <AccountSearch @bind-Value="account.PlatformUsername" Placeholder="Platform Username" @bind-AccountId="accountId" TextBoxClass="form-control" />
        /// </summary>
        [Parameter]
        public Guid AccountId { get; set; }

        /// <summary>
        /// Gets or sets the id of the account.
        /// Would you like to do something when the accountId changes?
        /// </summary>
        [Parameter]
        public EventCallback<Guid> AccountIdChanged { get; set; }

        /// <summary>
        /// Gets or sets the class of the input field.
        /// </summary>
        [Parameter]
        public string TextBoxClass { get; set; }

        /// <summary>
        /// Renders the search box and the list of matching accounts.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers must stay constant for each call site. Every item in the loop
            // reuses the same numbers.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "autocomplete");
            builder.AddAttribute(2, ScopeAttribute);
            builder.OpenComponent<InputText>(3);
            builder.AddComponentParameter(4, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleInput));
            builder.AddComponentParameter(5, "class", TextBoxClass);
            builder.AddComponentParameter(6, "placeholder", Placeholder);
            builder.AddComponentParameter(7, "Value", Value);
            // Goes through the Value setter, which also notifies the parent.
            builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, (string newValue) => { Value = newValue; }));
            builder.AddComponentParameter(9, "ValueExpression", (Expression<Func<string>>)(() => Value));
            builder.CloseComponent();
            if (filteredAccounts != null)
            {
                builder.OpenElement(10, "ul");
                builder.AddAttribute(11, "class", "options");
                builder.AddAttribute(12, ScopeAttribute);
                if (filteredAccounts.Any())
                {
                    foreach (var account in filteredAccounts)
                    {
                        builder.OpenElement(13, "li");
                        builder.AddAttribute(14, "class", "option");
                        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectItem(account)));
                        builder.AddAttribute(16, ScopeAttribute);
                        builder.OpenElement(17, "span");
                        builder.AddAttribute(18, "class", "option-text");
                        builder.AddAttribute(19, ScopeAttribute);
                        builder.OpenElement(20, "img");
                        builder.AddAttribute(21, "src", Utils.GetStreamingPlatformIcon(account.StreamingPlatform));
                        builder.AddAttribute(22, "style", "height:12px;");
                        builder.AddAttribute(23, ScopeAttribute);
                        builder.CloseElement();
                        builder.AddContent(24, " ");
                        builder.AddContent(25, account.PlatformUsername);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
                else
                {
                    builder.AddMarkupContent(26, "<li class=\"disabled option\" b-j57iqwefku>No results</li>");
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Handles the input event and filters the account list based on the input value.
        /// </summary>
        /// <param name="e">The event arguments containing the input value.</param>
        private async Task HandleInput(ChangeEventArgs e)
        {
            // The parent sees every keystroke before any filtering or server request happens.
            await ValueChanged.InvokeAsync(e.Value.ToString());
            filter = e.Value?.ToString();
            // Blank or whitespace-only input closes the list and drops the server result, so the
            // next search starts from scratch.
            if (string.IsNullOrEmpty(filter) || string.IsNullOrWhiteSpace(filter))
            {
                filteredAccounts = null;
                lastAccountListFromDB = null;
            }
            else if (filter?.Length > 3 && (lastAccountListFromDB == null || !filter.StartsWith(lastFilterFromDB)))
            {
                // Reached only with more than 3 characters (e.g. "abcd") and no stored result for
                // the start of this text, so the server is asked once per search.
                lastAccountListFromDB = await Http.GetFromJsonAsync<List<Account>>("Account/AccountFilter/" + filter);
                lastFilterFromDB = filter;
                filteredAccounts = lastAccountListFromDB;
            }
            else
            {
                // Case-insensitive prefix match against the stored result. With 1–3 characters and
                // nothing stored, the list stays null and nothing shows.
                filteredAccounts = lastAccountListFromDB?.Where(x => x.PlatformUsername.ToLower().StartsWith(filter?.ToLower() ?? "")).ToList();
            }
        }

        /// <summary>
        /// Selects an item from the filtered account list and updates the value and accountId properties.
        /// </summary>
        /// <param name="account">The selected account.</param>
        private async void SelectItem(Account account)
        {
            // The setter raises ValueChanged only if the name differs. The explicit call below
            // raises it in every case.
            Value = account.PlatformUsername;
            AccountId = account.Id;
            await ValueChanged.InvokeAsync(Value);
            await AccountIdChanged.InvokeAsync(AccountId);
            // Closes the dropdown after a pick and drops the server result, so the next search
            // asks the server again.
            filteredAccounts = null;
            lastAccountListFromDB = null;
        }
    }
}
