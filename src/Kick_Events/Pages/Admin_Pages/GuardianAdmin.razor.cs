/*
 * Backs an admin page, limited to the Admin and Gamemaster roles, that loads validation reports
 * from the guardian/report endpoints and lets the user validate or delete each one, reloading the
 * list after a delete. Separately, it parses a pasted JSON array of process records and splits
 * them into safe and unknown lists by exact name match against a fixed set of names. The Mark
 * methods then move single records between the safe, unsafe and unknown lists. The handlers are
 * not awaited by one another, so each one updates page state on its own.
 */
using KickEventsDataTier;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.QuickGrid;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Reflection.Metadata;
using System.Text.Json;
using System.Threading.Tasks;

namespace Kick_Events.Pages.Admin_Pages
{
	[Authorize(Roles = "Admin,Gamemaster")]
	[Route("/Admin/Guardian")]
	public partial class GuardianAdmin
	{
		[Inject]
		private CustomAuthenticationStateProvider authStateProvider { get; set; }

		[Inject]
		private IConfiguration Configuration { get; set; }

		[Inject]
		private HttpClient Http { get; set; }

		[Inject]
		private IJSRuntime jsr { get; set; }

		[Inject]
		private NavigationManager NavigationManager { get; set; }

		/// <summary>
		/// Handed to the grid so it shows 15 reports per page; the grid keeps the current page
		/// index in this same object.
		/// </summary>
		private PaginationState pagination = new PaginationState { ItemsPerPage = 15 };

		/// <summary>
		/// Replaced as a whole by LoadValidations when the server returns a non-null list; a null
		/// response keeps the previous contents.
		/// </summary>
		private List<GuardianValidation> validations = new();

		private string apiBaseUrl = "";

		private string jsonInput = string.Empty;

		/// <summary>
		/// ProcessJson clears all three lists and fills only Safe and Unknown, so Unsafe gains
		/// entries only through MarkAsUnsafe.
		/// </summary>
		private List<Process> SafeProcesses = new List<Process>();
		private List<Process> UnsafeProcesses = new List<Process>();
		private List<Process> UnknownProcesses = new List<Process>();

		protected override Task OnInitializedAsync()
		{
			// A missing configuration key falls back to an empty string rather than null.
			apiBaseUrl = Configuration["APIBaseAddress"] ?? string.Empty;
			
			// Started without being awaited, so initialization completes before the reports
			// arrive; LoadValidations calls StateHasChanged itself to show them.
			LoadValidations();

			return base.OnInitializedAsync();
		}

		private async void LoadValidations()
		{
			// The relative path is resolved against the injected HttpClient's base address.
			var result = await Http.GetFromJsonAsync<List<GuardianValidation>>("guardian/report/validation");
			if (result is not null)
			{
				validations = result;
			}

			// Required because this method finishes after the lifecycle method has already
			// returned, so no re-render would follow the new data otherwise.
			StateHasChanged();
		}

		private async void OnValidate(GuardianValidation context)
		{
			// Sends the whole report object as JSON; the outcome is only reported through an
			// alert, and the local list is not changed.
			var response = await Http.PostAsJsonAsync("guardian/report/zip/validate", context);
			
			if (response.IsSuccessStatusCode)
			{
				await jsr.InvokeVoidAsync("alert", "Validation Successful");
			}
			else
			{
				await jsr.InvokeVoidAsync("alert", "Validation Failed");
			}
		}

		private async void OnDelete(GuardianValidation context)
		{
			// The browser confirm dialog returns false on Cancel, which ends the method before any
			// request is sent.
			bool confirmed = await jsr.InvokeAsync<bool>("confirm", $"Are you sure you want to delete the report for '{context.Account.PlatformUsername}'?");

			if (!confirmed)
			{
				return;
			}
			
			var response = await Http.DeleteAsync($"guardian/report/validation?id={context.Id}");
			
			if (!response.IsSuccessStatusCode)
			{
				await jsr.InvokeVoidAsync("alert", "Deletion Failed");
			}

			// Reloads whether or not the delete succeeded, so the list reflects the server's state
			// in both cases.
			LoadValidations();
		}
		
		private void ProcessJson()
		{
			// Empty or whitespace input leaves all three lists as they were.
			if (string.IsNullOrWhiteSpace(jsonInput))
				return;

			try
			{
				// Lets a key such as "processName" bind to ProcessName.
				var options = new JsonSerializerOptions
				{
					PropertyNameCaseInsensitive = true
				};

				var parsedProcesses = JsonSerializer.Deserialize<List<Process>>(jsonInput, options);
				// A JSON literal null deserializes to null. Returning here, like the catch below,
				// keeps the previous lists, because they are only cleared after a successful
				// parse.
				if (parsedProcesses == null) return;

				SafeProcesses.Clear();
				UnsafeProcesses.Clear();
				UnknownProcesses.Clear();
				// The set uses the default case-sensitive comparer, so names must match exactly.
				// For example, "explorer" goes to SafeProcesses but "Explorer" goes to
				// UnknownProcesses.
				var safeProcessList = new HashSet<string> { "svchost", "Registry", "System", "dwm", "Memory Compression", "MpDefenderCoreService", "AggregatorHost", "sihost", "taskhostw", "explorer", "RuntimeBroker", "SecurityHealthSystray", "SecurityHealthService", "smss", "csrss", "wininit", "services", "WUDFHost", "fontdrvhost", "lghub_updater", "StartMenuExperienceHost", "SearchApp", "OneDrive", "msedge", "Discord", "Battle.net", "steam", "lghub_system_tray", "lghub_agent", "Overwolf", "steamwebhelper", "steamservice", "cmd", "OverwolfBrowser", "SystemSettings", "ApplicationFrameHost", "firefox", "NVDisplay.Container", "Secure System", "winlogon", "ArmouryCrate.Service", "AsusFanControlService", "AdobeUpdateService", "service", "GameSDK", "nvcontainer", "logi_lamparray_service", "LightingService", "RtkAudUService64", "ROGLiveService", "sqlwriter", "TeamViewer_Service", "ArmouryCrate.UserSessionHelper", "SidebarDiagnostics", "ArmourySocketServer", "MSIAfterburner", "AacAmbientLighting", "asus_framework", "NVIDIA Web Helper", "ArmouryHtmlDebugServer", "AacKingstonDramHal_x64", "ArmourySwAgent", "backgroundTaskHost", "NVIDIA Share", "PhoneExperienceHost", "RtkAudUService64", "StreamDeck", "QtWebEngineProcess", "NZXT CAM", "cam_helper", "wallpaper32", "BEACN", "XboxPcAppFT", "Spotify", "XboxGameBarSpotify", "AdobeNotificationClient", "AdobeIPCBroker", "Adobe Desktop Service", "OverwolfHelper", "OverwolfHelper64", "curseforge", "javaw", "CALVIFENGuardian", "Overwatch", "gamingservices", "gamingservicesnet", "Aac3572DramHal_x86", "AacKingstonDramHal_x86", "NoiseCancelingEngine", "conhost", "SearchHost", "msedgewebview2", "brave", "Adobe Crash Processor", "Microsoft.ServiceHub.Controller", "ServiceHub.VSDetouredHost", "ServiceHub.IdentityHost", "ServiceHub.ThreadedWaitDialog", "MSBuild", "node", "copilot-agent-win", "Bitwarden", "WmiPrvSE", "GameBarPresenceWriter", "GameBarFTServer", "GameBar", "Overwolf promotions", "Aac3572MbHal_x86", "AcPowerNotification", "AsusCertService", "asusns", "atkexComSvc", "audiodg", "crashpad_handler", "ctfmon", "dllhost", "extensionCardHal_x86", "FileCoAuth", "jhi_service", "LockApp", "LsaIso", "lsass", "MoUsoCoreWorker", "MsMpEng", "NahimicService", "NahimicSvc32", "NahimicSvc64", "NisSrv", "nvfvsdksvc_x64", "nvrla", "nvsphelper64", "PresentMon_x64", "SearchIndexer", "SearchProtocolHost", "ShellExperienceHost", "smartscreen", "spoolsv", "TextInputHost", "unsecapp", "unsecapp", "UserOOBEBroker", "Widgets", "WidgetService", "wlanext", "WmiApSrv", "WMIRegistrationService", "AuDBServer", "audiodg", "Aura.App", "Aura.Service", "AuWatchDogService", "BASupSrvc", "BASupSrvcCnfg", "BASupSrvcUpdater", "CalculatorApp", "chrome", "CC_Engine_x64", "com.barraider.spotify", "CompPkgSrv", "CorsairCpuIdService", "crashpad_handler", "dasHost", "ElgatoAudioControlServer", "ElgatoAudioControlServerWatcher", "fmplugin", "FoxitPDFReaderUpdateService", "GameOverlayUI", "LEDKeeper2", "LightKeeperService", "MicrosoftEdgeUpdate", "MoUsoCoreWorker", "MSI_Case_Service", "MSI_Central_Service", "MSI_Companion_Service", "MSI.CentralServer", "MSI.TerminalServer", "Mystic_Light_Service", "NvBroadcast.Container", "NVIDIA Broadcast", "NVIDIA Broadcast UI", "RedM", "RedM_ChromeBrowser", "RedM_b1491_DumpServer", "node20", "RedM_b1491_GTAProcess", "RedM_ROSLauncher", "NetworkManagementAndControl", "NetworkManagement", "RedM_ROSService", "RedM_SteamChild", "SearchFilterHost", "SgrmBroker", "tmHInstall", "Video.UI", "VoiceControl_Engine", "VoiceControl_Service", "winagent", "VBCSCompiler", "AsusFCNotification", "Camera Hub", "LogonUI", "mDNSResponder", "OneApp.IGCC.WinService", "rdpclip", "Agent", "EABackgroundService", "EpicGamesLauncher", "EpicWebHelper", "MBAMService", "MusNotifyIcon", "NGenuity2Helper", "RiotClientCrashHandler", "RiotClientServices", "TiWorker", "TrustedInstaller", "vgtray", "XSplit.bp", "XSplit.bp", "XSplitVCam", "XSpltVidSvc", "AISuite3", "amdfendrsr", "AsSysCtrlService", "atieclxx", "atiesrxx", "DipAwayMode", "GpuFanHelper", "iCUE", "Intel_PIE_Service", "Taskmgr", "TbtP2pShortcutService", "ThunderboltService", "amdow", "AMDRSServ", "AMDRSSrcExt", "AUEPDU", "AUEPMaster", "browser_assistant", "browser_assistant", "cncmd", "CPUMetricsServer", "Lightshot", "Microsoft.Media.Player", "OfficeC2RClient", "OfficeClickToRun", "opera", "opera_crashreporter", "RadeonSoftware", "SDXHelper", "SystemSettingsBroker" }; // Populate with known safe process names

				foreach (var process in parsedProcesses)
				{
					// A record with a null ProcessName is not found in the set, so it goes to
					// UnknownProcesses.
					if (safeProcessList.Contains(process.ProcessName))
					{
						SafeProcesses.Add(process);
					}
					else
					{
						UnknownProcesses.Add(process);
					}
				}

				// Sorting by name happens only here; records moved later by the Mark methods are
				// appended at the end of their new list.
				SafeProcesses = SafeProcesses.OrderBy(p => p.ProcessName).ToList();
				UnknownProcesses = UnknownProcesses.OrderBy(p => p.ProcessName).ToList();
			}
			catch (System.Text.Json.JsonException ex)
			{
				// Reached for malformed JSON or a value that can't be converted, such as a
				// StartTime that isn't a parsable date; the raw input is written to the console.
				Console.WriteLine("Error parsing JSON: " + ex.Message);
				Console.WriteLine("Invalid JSON: " + jsonInput);
			}
		}

		public void MarkAsSafe(Process process)
		{
			// Contains and Remove compare by reference because Process doesn't override Equals, so
			// the argument must be the same instance held in a list. A record that is already
			// safe, or in no list, is left unchanged.
			if (UnknownProcesses.Contains(process))
			{
				UnknownProcesses.Remove(process);
				SafeProcesses.Add(process);
			}
			else if (UnsafeProcesses.Contains(process))
			{
				UnsafeProcesses.Remove(process);
				SafeProcesses.Add(process);
			}
		}

		public void MarkAsUnsafe(Process process)
		{
			// Same reference matching as MarkAsSafe; a record already in UnsafeProcesses is left
			// unchanged.
			if (UnknownProcesses.Contains(process))
			{
				UnknownProcesses.Remove(process);
				UnsafeProcesses.Add(process);
			}
			else if (SafeProcesses.Contains(process))
			{
				SafeProcesses.Remove(process);
				UnsafeProcesses.Add(process);
			}
		}

		public void MarkAsUnknown(Process process)
		{
			// Same reference matching; a record already unknown, or in no list, stays where it is.
			if (SafeProcesses.Contains(process))
			{
				SafeProcesses.Remove(process);
				UnknownProcesses.Add(process);
			}
			else if (UnsafeProcesses.Contains(process))
			{
				UnsafeProcesses.Remove(process);
				UnknownProcesses.Add(process);
			}
		}

		/// <summary>
		/// Shape of one entry in the pasted JSON array; ProcessJson binds property names to it
		/// case-insensitively.
		/// </summary>
		public class Process
		{
			public string ProcessName { get; set; }
			public int Id { get; set; }
			public DateTime StartTime { get; set; }
			/// <summary>
			/// Kept as text, so any JSON string is accepted without being parsed into a duration.
			/// </summary>
			public string TotalProcessorTime { get; set; }
			public int BasePriority { get; set; }
			public int HandleCount { get; set; }
			public long PagedMemorySize64 { get; set; }
			public long PagedSystemMemorySize64 { get; set; }
			public long PeakPagedMemorySize64 { get; set; }
			public long PeakVirtualMemorySize64 { get; set; }
			public long PeakWorkingSet64 { get; set; }
			public long PrivateMemorySize64 { get; set; }
			public long VirtualMemorySize64 { get; set; }
			public long WorkingSet64 { get; set; }
		}
	}
}
