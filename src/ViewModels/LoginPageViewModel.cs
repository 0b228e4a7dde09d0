/*
 * Runs sign-in from the login screen. The login command authenticates, loads server event
 * configuration into storage, tags exception reports with the user, flags an outdated app version,
 * re-checks authorization, replaces the stored technician, fires the login and travel-tracking
 * events, and then navigates to work orders. IsLoading and the storage busy flag stay raised for
 * the whole sequence and are cleared in finally. A cancelled sign-in leaves the page quietly, and
 * any other exception shows the login-failed dialog.
 */
using TelviRia.Config;
using TelviRia.Exceptions;
using TelviRia.Models.Api;
using TelviRia.Models.Bradezo;
using TelviRia.Models.Domain;
using TelviRia.Pages;
using TelviRia.Resources.Strings;
using TelviRia.Services.Api;
using TelviRia.Services.AlertDialog;
using TelviRia.Services.Auth;
using TelviRia.Services.Events;
using TelviRia.Services.Storage;

namespace TelviRia.ViewModels
{
    public partial class LoginPageViewModel : ObservableObject
    {
        private readonly IAuthService _authService;
        private readonly IApiService _apiService;
        private readonly IAlertDialogService _alertDialogService;
        private readonly IEventsService _eventsService;
        private readonly IStorageService _storageService;

        [ObservableProperty] 
        private bool _isLoading = false;

        /// <summary>
        /// Fixed at construction: the localized format receives the version string as argument 0
        /// and the build string as argument 1.
        /// </summary>
        public string AppVersion { get; }

        public LoginPageViewModel(IAuthService authService, IApiService apiService,
            IAlertDialogService alertDialogService, IStorageService storageService, IEventsService eventsService)
        {
            _authService = authService;
            _apiService = apiService;
            _alertDialogService = alertDialogService;
            _eventsService = eventsService;
            _storageService = storageService;

            // Set App + Build Version
            AppVersion = string.Format(AppResources.AppVersion, AppInfo.Current.VersionString, AppInfo.Current.BuildString);
        }

        [RelayCommand]
        private async Task LoginAsync()
        {
            IsLoading = true;
            // Set before any awaited work so it covers every step; the finally block resets both
            // flags, even after a cancellation.
            _storageService.IsBusy = true;
            try
            {
                // Authenticate with Microsoft Entra ID
                var tech = await _authService.LoginAsync();

                // Fetch server event configuration
                await GetEventConfigsResponse.LoadIntoStorageAsync(_apiService, _storageService);

                // Set user context for exception reporting
                ExceptionReporterService.SetUser(tech.LoginEmail ?? tech.EmailAddress);

                // Failures here never reach the handlers below, because CheckVersionAsync swallows
                // them.
                await CheckVersionAsync();

                // Verify the token is still valid
                var isAuthorized = await _authService.CheckAuthAsync();
                // Anything but true throws; the reason is not UserCancelled, so the general
                // handler shows the login-failed dialog.
                if (isAuthorized != true)
                    throw new AuthException("Access revoked while validating identity.", AuthFailureReason.InvalidCredentials);

                // Detect TechnicianPK change — update the stored record only after successful auth
                var existingPK = _storageService.Technician?.TechnicianPK;
                // Example: stored PK 12 and a new sign-in with PK 15 deletes record 12 before the
                // new technician is stored. With no stored technician, or with the same PK,
                // nothing is deleted.
                if (existingPK != null && existingPK != tech.TechnicianPK)
                    await _storageService.DeleteTechnicianAsync(existingPK.Value);

                _storageService.Technician = tech;

                // Runs after the technician is stored, so if an event call throws, navigation is
                // skipped and the dialog appears, but the new technician stays stored.
                await FireEventsAsync();

                // Navigate to work orders
                await Shell.Current.GoToAsync($"//{nameof(LoginPage)}/{nameof(WorkOrdersPage)}?from=login");
            }
            // User canceled — stay on sign-in page silently
            catch (AuthException ex) when (ex.Reason == AuthFailureReason.UserCancelled) { }
            catch (Exception ex)
            {
                await ShowErrorDialog(AppResources.LoginFailed, ex);
            }
            finally
            {
                _storageService.IsBusy = false;
                IsLoading = false;
            }
        }

        /// <summary>
        /// Only ever sets the outdated flags and never clears them. A missing value, an API error
        /// or a parse problem is swallowed.
        /// </summary>
        private async Task CheckVersionAsync()
        {
            try
            {
                var request = new GetAppPropertyRequest()
                {
                    AppPropertyName = AppPropertyKey.MobileCurrentVersion,
                    IsActive = true
                };

                var response = await _apiService.GetAppPropertyAsync(request);
                // An empty response or a null value throws into the catch below, so the flags stay
                // as they were.
                var latestVersionInProd = response.FirstOrDefault()?.Value ?? throw new Exception("Failed to retrieve latest version from API.");

                var currentVersion = AppInfo.Current.VersionString;

                // Numeric comparison is used when both strings parse as Version, so 1.10.0 against
                // 1.9.0 counts as newer. Otherwise ordinal comparison applies, where "1.10" sorts
                // before "1.9".
                var isNewer = Version.TryParse(latestVersionInProd, out var latest) && Version.TryParse(currentVersion, out var current)
                    ? latest > current
                    : string.CompareOrdinal(latestVersionInProd, currentVersion) > 0;

                if (isNewer)
                {
                    AppState.IsVersionOutdated = true;
                    AppState.LatestVersion = latestVersionInProd;
                }
            }
            catch { }
        }

        private async Task ShowErrorDialog(string title, Exception exception)
        {
            await _alertDialogService.ShowErrorDialogAsync(title, exception);
        }

        private async Task FireEventsAsync()
        {
            await _eventsService.FireAsync(Event.TYPE_LOGIN);
            await _eventsService.StartTrackingAsync(Event.TYPE_TRACKTRAVEL);
        }

        /// <summary>
        /// Clears all stored state and stops travel tracking, undoing what a login set up.
        /// </summary>
        public void ResetService()
        {
            _storageService.Clear();
            _eventsService.StopTrackingAsync();
        }
    }
}
