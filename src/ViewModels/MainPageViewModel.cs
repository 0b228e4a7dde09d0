/*
 * Routes away from the splash screen. After a one-second pause and a location-permission request,
 * it goes to session recovery when unsent data exists and to sign-in otherwise.
 */
using TelviRia.Config;
using TelviRia.Pages;
using TelviRia.Services.Permission;
using TelviRia.Services.WorkOrderQuery;

namespace TelviRia.ViewModels
{
    public class MainPageViewModel : ObservableObject
    {
        private readonly IPermissionsService _permissionsService;
        private readonly IWorkOrderQueryService _workOrderQueryService;

        public MainPageViewModel(IPermissionsService permissionsService, IWorkOrderQueryService workOrderQueryService)
        {
            _permissionsService = permissionsService;
            _workOrderQueryService = workOrderQueryService;

            // Init is started without being awaited, so construction returns at once and the
            // navigation happens later.
            Init();
        }

        private async void Init()
        {
            // Show the splash image briefly before navigating
            await Task.Delay(1000);

            // Ask for location permission up front
            await _permissionsService.RequestLocationPermissionAsync();

            // Checked only after the permission prompt finishes; unsent data takes priority over
            // sign-in.
            var nextPage = _workOrderQueryService.HasUnsentData()
                ? typeof(SessionRecoveryPage)
                : typeof(LoginPage);

            // The leading // makes the route absolute, so the chosen page becomes the shell root.
            await Shell.Current.GoToAsync($"//{nextPage.Name}");
        }
    }
}
