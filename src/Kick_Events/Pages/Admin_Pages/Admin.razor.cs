/*
 * Supplies the admin page with navigation handlers and an action that creates test accounts. Each
 * navigation method sends the browser to one admin section through the page's NavigationManager
 * member. CreateTestAccounts calls a server endpoint through the page's Http member and reports
 * the outcome with a browser alert through jsr.
 */
using System.Net.Http;

using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Kick_Events.Pages.Admin_Pages
{
    public partial class Admin
    {
        /// <summary>
        /// Passing false as forceLoad keeps navigation inside the running app instead of reloading
        /// the page from the server; every handler here passes false.
        /// </summary>
        private void NavigateToLiveAdmin()
        {
            NavigationManager.NavigateTo("Admin/Live", false);
        }
        private void NavigateToOverlay()
        {
            NavigationManager.NavigateTo("Admin/Overlay", false);
        }
		private void NavigateToGamesAdmin()
		{
			NavigationManager.NavigateTo("Admin/Games", false);
		}
		private void NavigateToTagsAdmin()
		{
			NavigationManager.NavigateTo("Admin/Tags", false);
		}
		private void NavigateToAccountsAdmin()
		{
			NavigationManager.NavigateTo("Admin/Accounts", false);
		}
		private void NavigateToEventTypeAdmin()
		{
			NavigationManager.NavigateTo("Admin/EventTypes", false);
		}

        private void NavigateToProofTypeAdmin()
        {
            NavigationManager.NavigateTo("Admin/ProofTypes", false);
        }

		private void NavigateToEventsAdmin()
		{
			NavigationManager.NavigateTo("Admin/Events", false);
		}
		/// <summary>
		/// Unlike the other targets, this route is not under the Admin prefix.
		/// </summary>
		private void NavigateToTeamsAdmin()
        {
	        NavigationManager.NavigateTo("TeamManagement", false);

        }
		private void NavigateToCastersAdmin()
		{
			NavigationManager.NavigateTo("Admin/Casters", false);
		}
		private void NavigateToAdminNotifs()
		{
			NavigationManager.NavigateTo("Admin/Notifications", false);
		}
		/// <summary>
		/// A leading slash resolves the path from the site root, while paths without one resolve
		/// against the app's base URI.
		/// </summary>
		private void NavigateToDiscordNotifs()
		{
			NavigationManager.NavigateTo("/Admin/Notifications/Discord", false);
		}
		private void NavigateToSQLEditor()
		{
			NavigationManager.NavigateTo("/Admin/SQLManagement", false);
		}
        private void NavigateToCALVIFENGuardian()
        {
            NavigationManager.NavigateTo("/Admin/Guardian", false);
        }
        private void NavigateToGameAccountTypes()
        {
            NavigationManager.NavigateTo("/Admin/GameAccountTypes", false);
        }
        /// <summary>
        /// Every outcome, whether success, a non-success status or an exception, ends in an alert,
        /// since an async void method has no task through which a caller could see an error.
        /// </summary>
        private async void CreateTestAccounts()
        {
            try
            {
                HttpResponseMessage response = await Http.GetAsync("api/auth/generatetestusers");
                if (response.IsSuccessStatusCode)
                {
                    await jsr.InvokeVoidAsync("alert", "Test accounts created.");
                }
                else
                {
                    await jsr.InvokeVoidAsync("alert", "Error creating test accounts.");
                }
            }
            catch (Exception ex)
            {
                await jsr.InvokeVoidAsync("alert", "Error creating test accounts. " + ex.Message);
            }
        }
    }
}
