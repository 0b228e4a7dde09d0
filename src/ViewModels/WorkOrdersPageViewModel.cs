/*
 * Backs the work-order list page. The list is rebuilt from the storage service's work orders after
 * each sync, and a sync uploads unsent tickets first, then downloads the day's work orders and the
 * option lookups. Leaving the page is negotiated through a TaskCompletionSource: ConfirmExitAsync
 * opens one of two sheets and awaits the source, and the sheet commands complete it with leave,
 * stay, or e-mail and stay.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using TelviRia.Config;
using TelviRia.Models.Api;
using TelviRia.Models.Bradezo;
using TelviRia.Services.AlertDialog;
using TelviRia.Services.Api;
using TelviRia.Services.Events;
using TelviRia.Services.Storage;
using TelviRia.Services.WorkOrderQuery;

namespace TelviRia.ViewModels;

public partial class WorkOrdersPageViewModel : ObservableObject
{
    private readonly IApiService _apiService;
    private readonly IAlertDialogService _alertDialogService;
    private readonly IEventsService _eventsService;
    private readonly IWorkOrderQueryService _workOrderQueryService;

    // true: leave, false: stay, null: e-mail the data and stay.
    private TaskCompletionSource<bool?>? _exitTcs;

    public IStorageService StorageService { get; }

    [ObservableProperty] private ObservableCollection<WorkOrderListItemViewModel> _workOrders = new();
    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private string? _loadingText;
    [ObservableProperty] private bool _isUnsentDataSheetOpen;
    [ObservableProperty] private bool _isConfirmExitSheetOpen;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(LastSyncedText), nameof(HasSynced))]
    private DateTime? _lastSynced;

    public bool HasSynced => LastSynced != null;
    /// <summary>
    /// Formats the time of the last sync on a 24-hour clock; HasSynced tells the page whether there
    /// is anything to show.
    /// </summary>
    public string LastSyncedText => $"Last synced: {LastSynced:HH:mm}";

    public WorkOrdersPageViewModel(IStorageService storageService, IApiService apiService,
        IAlertDialogService alertDialogService, IEventsService eventsService, IWorkOrderQueryService workOrderQueryService)
    {
        StorageService = storageService;
        _apiService = apiService;
        _alertDialogService = alertDialogService;
        _eventsService = eventsService;
        _workOrderQueryService = workOrderQueryService;
    }

    /// <summary>
    /// Replaces the collection with a new one, one item per stored work order, rather than editing
    /// it in place.
    /// </summary>
    public void RefreshList() =>
        WorkOrders = new(StorageService.WorkOrders.Select(wo => new WorkOrderListItemViewModel(wo)));

    /// <summary>
    /// Uploads what is unsent, then downloads today's work orders of the technician and the lookups
    /// (stored by the API service as they arrive).
    /// </summary>
    [RelayCommand]
    public async Task SyncWorkOrders()
    {
        IsLoading = true;
        try
        {
            LoadingText = "Uploading data...";
            // If the upload throws, nothing is downloaded and LastSynced keeps its old value.
            await _workOrderQueryService.UploadTickets();

            LoadingText = "Downloading work orders...";
            var workOrders = await _apiService.GetWorkOrdersAsync(new GetWorkOrdersRequest
            {
                ServiceDate = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                TechnicianPK = StorageService.Technician!.TechnicianPK
            });

            LoadingText = "Downloading options...";
            await _apiService.GetExitReasonOptionsAsync();
            await _apiService.GetPrecipitationOptionsAsync();
            await _apiService.GetWindDirectionOptionsAsync();
            // Problems are requested for each distinct work type among the downloaded tickets; for
            // example, tickets of types 3, 3 and 7 give [3, 7].
            await _apiService.GetProblemOptionsAsync(new GetProblemOptionsRequest
            {
                WorkTypePKs = workOrders.SelectMany(wo => wo.WorkOrderTickets).Select(t => t.WorkTypePk).Distinct().ToList()
            });
            await GetEventConfigsResponse.LoadIntoStorageAsync(_apiService, StorageService);

            // Reached only when every upload and download step has succeeded.
            LastSynced = DateTime.Now;
        }
        catch (Exception ex)
        {
            await _alertDialogService.ShowErrorDialogAsync("Sync failed.", ex);
        }
        finally
        {
            // Runs in finally, so the list reflects storage even after a failed sync.
            RefreshList();
            IsLoading = false;
        }
    }

    public async Task ShowVersionWarningAsync()
    {
        if (AppState.IsVersionOutdated)
            await _alertDialogService.ShowConfirmationAsync("Update available",
                $"Version {AppState.LatestVersion} is available — download via Dalradex MDM.");
    }

    [RelayCommand]
    private async Task WorkOrderPressed(WorkOrderListItemViewModel workOrder) =>
        await Shell.Current.GoToAsync($"TicketsPage?workOrderPK={workOrder.PK}");

    /// <summary>
    /// Asks before leaving (through the unsent-data sheet when data is unsent, else the confirm-exit
    /// sheet) and then for the exit reason; on leaving fires "logout" and stops tracking.
    /// Returns true when the back navigation to Login may go ahead.
    /// </summary>
    public async Task<bool> ConfirmExitAsync()
    {
        // Going back while a sheet is open dismisses it.
        if (_exitTcs?.TrySetResult(false) == true)
            return false;

        // A finished source stays in the field, but TrySetResult on it returns false, so the next
        // back press falls through to here and builds a new one.
        _exitTcs = new TaskCompletionSource<bool?>();
        if (_workOrderQueryService.HasUnsentData())
            IsUnsentDataSheetOpen = true;
        else
            IsConfirmExitSheetOpen = true;

        // Waits until a sheet command, or another back press, completes the source.
        var choice = await _exitTcs.Task;
        IsUnsentDataSheetOpen = IsConfirmExitSheetOpen = false;

        // The null choice (e-mail) sends the backup and then stays, because null is not true.
        if (choice == null)
            await StorageService.EmailBackup();
        if (choice != true)
            return false;

        // A null exit reason means the dialog was dismissed, and the page stays.
        if (await _alertDialogService.ShowWorkOrderExitConfirmationAsync(StorageService.ExitReasonOptions) == null)
            return false;

        // Logout is fired before tracking stops.
        await _eventsService.FireAsync(Event.TYPE_LOGOUT);
        await _eventsService.StopTrackingAsync();
        return true;
    }

    [RelayCommand]
    private void ExitWithoutSync() => _exitTcs?.TrySetResult(true);

    [RelayCommand]
    private void EmailDataAndStay() => _exitTcs?.TrySetResult(null);

    [RelayCommand]
    private void CancelUnsentData() => _exitTcs?.TrySetResult(false);

    [RelayCommand]
    private void AcceptExit() => _exitTcs?.TrySetResult(true);

    [RelayCommand]
    private void CancelExit() => _exitTcs?.TrySetResult(false);
}
