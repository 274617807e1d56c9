/*
 * Blazor page that takes a sponsorship application and posts it as a Discord webhook message. On
 * load it prefills the applicant's name, Discord name and email from the signed-in account, first
 * from the cache and otherwise from the API. On submit, SendApplication builds the message from
 * the page's string properties and posts it. HandleValidSubmit then reads SubmitDisabled as the
 * outcome: true means the post succeeded, false means it failed.
 */
using System.ComponentModel.DataAnnotations;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.JSInterop;
using Kick_Events;
using Kick_Events.Services;
using KickEventsDataTier.Models;

namespace MelveNex.Pages.Forms;

[Route("/Sponsor/New")]
public partial class SponsorApplication
{
    [Inject] private CacheService cacheService { get; set; }
    [Inject] private IJSRuntime? JSRuntime { get; set; }
    [Inject] private AuthenticationStateProvider? AuthenticationStateProvider { get; set; }
    [Inject] private HttpClient Http { get; set; } = null!;
    [Inject] private IConfiguration Configuration { get; set; }
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private CustomAuthenticationStateProvider authStateProvider { get; set; }
    
    private Account profileAccount { get; set; }

    private CasterApplicationFormData formData = new CasterApplicationFormData();

    private string Firstname { get; set; } = string.Empty;
    private string Lastname { get; set; } = string.Empty;
    private string DiscordName { get; set; } = string.Empty; 
    private string Email { get; set; } = string.Empty;
    private string CompanyName { get; set; } = string.Empty;
    private string Title { get; set; } = string.Empty;
    private string ContactEmail { get; set; } = string.Empty;
    private string BusinessAddress { get; set; } = string.Empty;
    private string Website { get; set; } = string.Empty;
    private string SponsorType { get; set; } = string.Empty;
    private string PrizePool { get; set; } = string.Empty;
    private string AdvertisingPackage { get; set; } = string.Empty;
    private string MerchContribution { get; set; } = string.Empty;
    private string ExtraInfo { get; set; } = string.Empty;
    /// <summary>
    /// Holds two meanings. While a post is running it is true; after the post it records whether
    /// the post succeeded.
    /// </summary>
    private bool SubmitDisabled { get; set; } = false;

    private async Task SendApplication()
    { 
        // Set before the first await, so it is already true while the post is in flight. The catch
        // and the result check below then overwrite it.
        SubmitDisabled = true;
        
        var webhookMessage = new {
            username = "New CALVIFEN Sponsorship Application",
            avatar_url = "",
            content = "",
            embeds = new[]
            {
                new
                {
                    // The body is one string joined from markdown sections marked with bold and
                    // underline. CompanyName is repeated inside each sponsorship sentence, so an
                    // empty company name leaves those sentences without a subject.
                    title = "A new Sponsorship application has been submitted!",
                    description = $"**__Name:__**" + $"\n{Firstname} {Lastname}\n" +
                    $"\n" +
                    $"**__Discord Username:__**" + $"\n{DiscordName}\n" +
                    $"\n" +
                    $"**__Email Address:__**" + $"\n{Email}\n" +
                    $"\n" +
                    $"**__Company Information__**" + $"\n" +
                    $"Company Name: {CompanyName}\n" + 
                    $"Your Position: {Title}\n" + 
                    $"Contact Email: {ContactEmail}\n" + 
                    $"Business Address: {BusinessAddress}\n" + 
                    $"Company Website: {Website}\n" + 
                    $"\n" + $"**__Sponsorship Details__**" + $"\n{CompanyName} is interested in a {SponsorType}." + 
                    $"\n" +
                    $"\n" + $"**__Prize Pool Info__**" + $"\n{CompanyName} is looking to provide ({PrizePool}) for tournament prize pools." + 
                    $"\n" +
                    $"\n" + $"**__Advertising Details__**" + $"\n{CompanyName} is seeking a ({AdvertisingPackage}) advertisement package with CALVIFEN." + 
                    $"\n" +
                    $"\n" + $"**__Merch Sponsor Details__**" + $"\n{CompanyName} will be providing '{MerchContribution}' to the winners of a tournament.." + 
                    $"\n" +
                    $"\n" + $"**__Additional Info__**" + $"\n{ExtraInfo}",
                    color = 5814783
                }
            }
        };

        // The webhook address is read from configuration on every submit, not when the page loads.
        var webhookURL = Configuration["DiscordWebhookUrl"];

        var httpClient = new HttpClient();

        var content = new StringContent(
        System.Text.Json.JsonSerializer.Serialize(webhookMessage),
        System.Text.Encoding.UTF8,
        "application/json"
        );

        // A refused or failed post brings Send back, so the applicant can try again.
        try
        {
            var response = await httpClient.PostAsync(webhookURL, content);
            // A success status leaves SubmitDisabled true, and HandleValidSubmit treats that as a
            // completed submission.
            SubmitDisabled = response.IsSuccessStatusCode;
        }
        catch (HttpRequestException)
        {
            // Only HttpRequestException is caught here. Any other exception from the post escapes
            // through HandleValidSubmit.
            SubmitDisabled = false;
        }
    }

    private async Task HandleValidSubmit()
    {
        await SendApplication();
        // On failure the method returns without navigating, so the page and everything typed into
        // it stay in place for another try.
        if (!SubmitDisabled)
        {
            await JSRuntime.InvokeVoidAsync("alert", "There was an error submitting your Sponsor application. Please try again later.");
            return;
        }
        // Navigation runs before the confirmation alert. Because forceLoad is false, it is a
        // client-side route change with no full page reload.
        NavigationManager.NavigateTo("/", forceLoad: false);
        await JSRuntime.InvokeVoidAsync("alert", "Your Sponsor application has been successfully submitted.");
    }

        /// <summary>
        /// A plain holder with the same fourteen fields as the page. Its strings default to null,
        /// while the page properties start as empty strings.
        /// </summary>
        public class CasterApplicationFormData
    {
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string DiscordName { get; set; }
        public string Email { get; set; }
        public string CompanyName { get; set; }
        public string Title { get; set; }
        public string ContactEmail { get; set; }
        public string BusinessAddress { get; set; }
        public string Website { get; set; }
        public string SponsorType { get; set; }
        public string PrizePool { get; set; }
        public string AdvertisingPackage { get; set; }
        public string MerchContribution { get; set; }
        public string ExtraInfo { get; set; }
    }

    protected override async Task OnInitializedAsync()
    {              
        // The cache key is the same text as the API path it stands in for.
        var cacheKey = "/Account/me";

        profileAccount = await cacheService.GetCacheItemAsync<Account>(cacheKey); 

        if (profileAccount == null) 
        {
            // GetFromJsonAsync throws on a non-success status. Because of that, a null here comes
            // only from a successful response whose JSON body is null.
            profileAccount = await Http.GetFromJsonAsync<Account>("/Account/me");

            if (profileAccount != null)
            {
                // Only a non-null account is cached, for ten minutes. A failed lookup is therefore
                // tried again on the next visit.
                await cacheService.SetCacheItemAsync<Account>(cacheKey, profileAccount, TimeSpan.FromMinutes(10 ));
            }
        }

        // Only the four identity fields are prefilled. The company and sponsorship fields always
        // start empty.
        if (profileAccount != null)
        {
                Firstname = profileAccount.FirstName;
                Lastname = profileAccount.LastName;
                DiscordName = profileAccount.DiscordName;
                Email = profileAccount.Email;
        }
    }
}
