using TelviRia.Config;
using TelviRia.Exceptions;
using TelviRia.Models.Api;
using TelviRia.Services.AlertDialog;
using TelviRia.Services.Api;
using TelviRia.Services.Auth;
using TelviRia.Services.Storage;

namespace TelviRia.ViewModels
{
    /// <summary>
    /// View model for the session recovery page, which appears when the app detects unsent work orders
    /// and attempts to restore the session. If it restores successfully, it navigates to the work orders
    /// page; if it fails, it offers options to email the data or go to the login page.
    /// </summary>
    public partial class SessionRecoveryPageViewModel : ObservableObject
    {
        private readonly IStorageService _storageService;
        private readonly IAuthService _authService;
        private readonly IAlertDialogService _alertDialogService;
        private readonly IApiService _apiService;

        /// <summary>
        /// This is captured at construction, before any sign-in on this page, to compare against
        /// the technician who signs in during the fallback.
        /// </summary>
        private readonly int? _cachedTechnicianPK;

        [ObservableProperty]
        private bool _isLoading;

        /// <summary>
        /// Initializes a new instance of the <see cref="SessionRecoveryPageViewModel"/> class.
        /// </summary>
        /// <param name="storageService">Local storage service for caching work orders.</param>
        /// <param name="authService">Authentication service.</param>
        /// <param name="alertDialogService">Alert dialog service.</param>
        /// <param name="apiService">API request service.</param>
        public SessionRecoveryPageViewModel(IStorageService storageService, IAuthService authService, IAlertDialogService alertDialogService, IApiService apiService)
        {
            _storageService = storageService;
            _alertDialogService = alertDialogService;
            _authService = authService;
            _apiService = apiService;
            _cachedTechnicianPK = _storageService.Technician?.TechnicianPK;
        }

        [RelayCommand]
        private async Task EmailDataAsync()
        {
            await _storageService.EmailBackup();
        }

        /// <summary>
        /// Uses cached tokens to restore the session, falling back to a new sign-in.
        /// On success, navigates to the work orders page. On failure, shows an error dialog.
        /// </summary>
        [RelayCommand]
        private async Task RestoreWorkOrderAsync()
        {
            IsLoading = true;

            // Any failure in refresh, version check or navigation is swallowed here and falls
            // through to an interactive sign-in.
            try
            {
                // Use brute force approach to restore session. Tokens are (presumably) still in the cache and can be used to restore session.
                await _authService.RefreshAsync();
                await CheckVersionAsync();
                await GoToWorkOrdersAsync();
                // This skips the fallback once the silent path has navigated.
                IsLoading = false;
                return;
            }
            catch { }

            try
            {
                // If the silent refresh fails, sign in again and make sure it is the same technician.
                var tech = await _authService.LoginAsync();

                // A different technician is rejected, leaving the stored unsent work untouched.
                // Unlike the login page, neither path here stores the technician or fires login
                // events.
                if (tech.TechnicianPK != _cachedTechnicianPK)
                    throw new Exception("TechnicianPK mismatch!");

                await CheckVersionAsync();

                await GoToWorkOrdersAsync();
            }
            // User canceled — stay silently
            catch (AuthException ex) when (ex.Reason == AuthFailureReason.UserCancelled) { }
            catch (Exception ex)
            {
                // Cancellation was filtered out above, so only real failures show a dialog.
                await _alertDialogService.ShowErrorDialogAsync(null, ex);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// This is the same check as on the login page: it only sets the outdated flag, and every
        /// failure is swallowed.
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
                var latestVersionInProd = response.FirstOrDefault()?.Value ?? throw new Exception("Failed to retrieve latest version from API.");

                var currentVersion = AppInfo.Current.VersionString;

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

        /// <summary>
        /// Performs the navigation to the Work Orders Page.
        /// </summary>
        private static async Task GoToWorkOrdersAsync()
        {
            // WorkOrdersPage is pushed on the LoginPage root, so navigating back lands on sign-in
            // rather than this page.
            await Shell.Current.GoToAsync($"//LoginPage/{nameof(Pages.WorkOrdersPage)}");
        }

        [RelayCommand]
        private async Task GoToLoginAsync()
        {
            // This drops the unsent work orders and then all stored state before returning to
            // sign-in. Nothing is backed up here.
            _storageService.WorkOrders = new(); // Clear work orders
            // Saved now: Clear() cancels the pending save, which would leave the unsent work on file.
            await _storageService.SaveWorkOrders();

            _storageService.Clear();

            await Shell.Current.GoToAsync($"//{nameof(Pages.LoginPage)}");
        }

        /// <summary>
        /// Command to cancel out of the app entirely.
        /// </summary>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        [RelayCommand]
        private static async Task CancelAsync()
        {
            // This closes this activity and the ones below it in the task. Nothing is saved or
            // cleared first.
#if ANDROID
            Platform.CurrentActivity?.FinishAffinity();
#else
            Application.Current?.Quit();
#endif
        }
    }
}
