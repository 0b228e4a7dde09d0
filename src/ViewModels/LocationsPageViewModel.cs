/*
 * Drives the list of a ticket's locations. Navigation supplies ticketPK, and each change rebuilds
 * the ticket context and the location items; RefreshData can also be called again to rebuild them.
 * Pressing a location that has not started opens a confirmation sheet and remembers that location
 * until it is confirmed or cancelled; confirming starts it, while any other location opens
 * directly. A long press opens a sheet for the ticket's landing rate count, but only when the
 * ticket requires one.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using TelviRia.Models.Bradezo;
using TelviRia.Models.Domain;
using TelviRia.Resources.Strings;
using TelviRia.Services.Events;
using TelviRia.Services.Storage;
using TelviRia.Services.WorkOrderQuery;

namespace TelviRia.ViewModels;

#nullable enable

[QueryProperty(nameof(TicketPK), "ticketPK")]
public partial class LocationsPageViewModel(
    IWorkOrderQueryService workOrderQueryService,
    IStorageService storageService,
    IEventsService eventsService) : ObservableObject
{
    private TicketContext? _context;
    private LocationListItemViewModel? _pendingLocation;

    [ObservableProperty] private string? _ticketPK;
    [ObservableProperty] private string? _title;
    [ObservableProperty] private ObservableCollection<LocationListItemViewModel> _locations = [];

    [ObservableProperty] private bool _isStartLocationSheetOpen;
    [ObservableProperty] private string? _startLocationMessage;

    [ObservableProperty] private bool _isLandingRateSheetOpen;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ConfirmLandingRateEnabled))]
    private string? _landingRateSheetValue;

    /// <summary>
    /// NumberStyles.None accepts digits only. For example, "12" enables confirming, while "", "
    /// 12", "-1", "1,000" and values above int.MaxValue do not.
    /// </summary>
    public bool ConfirmLandingRateEnabled =>
        int.TryParse(LandingRateSheetValue, NumberStyles.None, CultureInfo.InvariantCulture, out _);

    partial void OnTicketPKChanged(string? value) => RefreshData();

    public void RefreshData()
    {
        _context = workOrderQueryService.GetTicketContext(TicketPK);
        Title = _context.Snapshot.CustomerName;
        Locations = new(_context.Ticket.WorkOrderTicketLocations
            .Select(l => new LocationListItemViewModel(l, _context.WorkOrder, _context.Ticket)));
    }

    [RelayCommand]
    private async Task LocationPressed(LocationListItemViewModel item)
    {
        // Null, empty and "NotStarted" all count as not started; any other status skips the
        // confirmation.
        if (item.Model.WorkingStatus is null or "" or "NotStarted")
        {
            _pendingLocation = item;
            StartLocationMessage = string.Format(AppResources.MsgConfirmStart, item.Description);
            IsStartLocationSheetOpen = true;
            return;
        }
        await OpenLocationAsync(item.Model);
    }

    [RelayCommand]
    private async Task ConfirmStartLocation()
    {
        IsStartLocationSheetOpen = false;
        if (_pendingLocation?.Model is not { } location || _context?.Ticket is not { } ticket)
            return;
        // This is cleared before the awaits below, so a second confirm finds nothing pending and
        // returns.
        _pendingLocation = null;

        // Neither call is awaited, so locating and sending do not delay the save and the
        // navigation. The new tracking replaces any tracking already running.
        _ = eventsService.FireAsync(Event.TYPE_STARTSITE, ticket.WorkTypePk, ticket.WorkOrderPk,
            ticket.WorkOrderTicketPk, location.WorkOrderTicketLocationPk);
        _ = eventsService.StartTrackingAsync(Event.TYPE_TRACKSITE, ticket.WorkTypePk, ticket.WorkOrderPk,
            ticket.WorkOrderTicketPk, location.WorkOrderTicketLocationPk);

        location.StartDateTime = DateTime.Now;
        location.WorkingStatus = "InProgress";
        location.IsUploaded = false;
        await storageService.SaveWorkOrders();
        await OpenLocationAsync(location);
    }

    [RelayCommand]
    private void CancelStartLocation()
    {
        _pendingLocation = null;
        IsStartLocationSheetOpen = false;
    }

    [RelayCommand]
    private void LocationLongPressed(LocationListItemViewModel item)
    {
        // The pressed item is not used. The sheet edits the ticket's count and is prefilled with
        // the current value, or left empty when there is none.
        if (_context?.Ticket is not { IsLandingRateRequired: true } ticket)
            return;
        LandingRateSheetValue = ticket.LandingRateCount?.ToString(CultureInfo.InvariantCulture);
        IsLandingRateSheetOpen = true;
    }

    [RelayCommand]
    private async Task ConfirmLandingRate()
    {
        if (!ConfirmLandingRateEnabled || _context?.Ticket is not { } ticket)
            return;
        // This parse cannot fail, because ConfirmLandingRateEnabled has just checked the same
        // parse.
        ticket.LandingRateCount = int.Parse(LandingRateSheetValue!, NumberStyles.None, CultureInfo.InvariantCulture);
        ticket.IsUploaded = false;
        IsLandingRateSheetOpen = false;
        await storageService.SaveWorkOrders();
    }

    [RelayCommand]
    private void CancelLandingRate() => IsLandingRateSheetOpen = false;

    [RelayCommand]
    private Task GoToLocationsMap() => Shell.Current.GoToAsync($"LocationsMapPage?ticketPK={TicketPK}");

    private static Task OpenLocationAsync(WorkOrderTicketLocation location) =>
        Shell.Current.GoToAsync($"LocationTULVPage?locationPK={location.WorkOrderTicketLocationPk}");
}
