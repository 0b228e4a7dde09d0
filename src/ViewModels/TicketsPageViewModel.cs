/*
 * Builds the ticket list for one work order and runs the confirmation steps that come before work
 * on a ticket starts. Navigation sets WorkOrderPK, which rebuilds Tickets from the stored work
 * orders. Each ticket is wrapped in a TicketListItemViewModel that derives its text, counts and
 * colors from the ticket and its matching snapshot. Pressing a NotStarted ticket may open an
 * endangered-species sheet, then a start-work sheet. Each sheet awaits a TaskCompletionSource that
 * the confirm or cancel command completes, or that closing the sheet completes with false. On
 * confirmation the ticket is stamped, marked InProgress and saved, and its info page opens.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.Maui.Graphics;
using TelviRia.Models.Bradezo;
using TelviRia.Resources.Strings;
using TelviRia.Services.AlertDialog;
using TelviRia.Services.Events;
using TelviRia.Services.Storage;
using TelviRia.XamlConverters;

namespace TelviRia.ViewModels;

/// <summary>
/// ViewModel para a lista de locais de trabalho (tickets) de uma OS.
/// </summary>
public class TicketListItemViewModel : ObservableObject
{
    private readonly WorkOrderTicket _model;
    /// <summary>
    /// Null when no snapshot has this ticket's PK; the properties that read it then return empty
    /// strings.
    /// </summary>
    private readonly WorkOrderSnapshot? _snapshot;

    public TicketListItemViewModel(WorkOrderTicket model, WorkOrder workOrder)
    {
        _model = model;
        // Busca o snapshot de cliente correspondente a este ticket
        _snapshot = workOrder.WorkOrderSnapShots
            .FirstOrDefault(s => s.WorkOrderTicketPK == model.WorkOrderTicketPk);
    }

    public WorkOrderTicket Model => _model;

    public string CustomerName => _snapshot?.CustomerName ?? "";

    public string Status => _model.JobStatus ?? "";

    /// <summary>
    /// Any status other than exactly "NotStarted", null included, shows the status pill.
    /// </summary>
    public bool StatusVisible => _model.JobStatus != "NotStarted";

    /// <summary>
    /// Only "Incomplete" gets Warning; every other status, including null, gets Success.
    /// </summary>
    public LabelStyleKey StatusStyleResourceKey =>
        _model.JobStatus == "Incomplete" ? LabelStyleKey.Warning : LabelStyleKey.Success;

    public Color StatusPillColor =>
        _model.JobStatus == "Incomplete"
            ? Color.FromArgb("#FF9800")
            : Color.FromArgb("#4CAF50");

    // ── Localizações ──────────────────────────────────────────────────────────
    private int LocComplete    => _model.WorkOrderTicketLocations.Count(l => l.WorkingStatus == "Completed");
    private int LocIncomplete  => _model.WorkOrderTicketLocations.Count(l => l.WorkingStatus == "Incomplete");
    private int LocTotal       => _model.WorkOrderTicketLocations.Count;
    /// <summary>
    /// Not started is the remainder, so a location whose WorkingStatus is anything other than
    /// Completed or Incomplete, null included, lands here. Example: 5 locations, 2 Completed and 1
    /// Incomplete give "2 Not Started".
    /// </summary>
    private int LocNotStarted  => LocTotal - LocComplete - LocIncomplete;

    public bool LocChipsVisible      => LocTotal > 0;
    public bool LocCompleteVisible   => LocComplete > 0;
    public bool LocIncompleteVisible => LocIncomplete > 0;
    public bool LocNotStartedVisible => LocNotStarted > 0;
    public string LocCompleteLabel   => $"{LocComplete} Complete";
    public string LocIncompleteLabel => $"{LocIncomplete} Incomplete";
    public string LocNotStartedLabel => $"{LocNotStarted} Not Started";

    public Microsoft.Maui.Graphics.Color CardBackgroundColor
    {
        get
        {
            // The theme is read on every get, and nothing in this class raises a change
            // notification for this property.
            var dark = Microsoft.Maui.Controls.Application.Current?.RequestedTheme
                       == Microsoft.Maui.ApplicationModel.AppTheme.Dark;
            return _model.JobStatus switch
            {
                "Completed"  => dark ? Microsoft.Maui.Graphics.Color.FromArgb("#1A2E1A")
                                     : Microsoft.Maui.Graphics.Color.FromArgb("#E8F5E9"),
                "Incomplete" => dark ? Microsoft.Maui.Graphics.Color.FromArgb("#2E1800")
                                     : Microsoft.Maui.Graphics.Color.FromArgb("#FFF3E0"),
                _            => dark ? Microsoft.Maui.Graphics.Color.FromArgb("#1C1C1E")
                                     : Microsoft.Maui.Graphics.Colors.White
            };
        }
    }
    public string WorkOrderNumber => _model.WorkOrderNumber ?? "";

    public string CustomerSite
    {
        get
        {
            if (_snapshot is null) return "";
            // Usa CustomerSiteName quando disponível, caso contrário o código do local
            var siteName   = _snapshot.CustomerSiteName;
            var siteCode   = _snapshot.CustomerSite;
            // Example: name "Depot" and code "D12" give "Depot (D12)". A blank name gives "D12", a
            // blank code gives "Depot", and both null give "".
            return string.IsNullOrWhiteSpace(siteName)
                ? siteCode ?? string.Empty
                : string.IsNullOrWhiteSpace(siteCode) ? siteName : $"{siteName} ({siteCode})";
        }
    }

    /// <summary>
    /// Takes the first product of the first location only. Returns "" when there are no locations
    /// or no products.
    /// </summary>
    public string ServiceKit =>
        _model.WorkOrderTicketLocations
              .FirstOrDefault()?
              .WorkOrderTicketLocationProducts
              .FirstOrDefault()?.Description ?? "";

    public string AllocatedQuantity
    {
        get
        {
            // For work type 4 the location count is shown instead of AllocatedQuantity.
            // Decimal.Round rounds half to even, so 2.345 becomes "2.34", and a null quantity
            // shows "0". ToString follows the current culture, and a unit such as "m" is appended
            // to give "2.34 m".
            var qty = _model.WorkTypePk == 4
                ? Decimal.Round(_model.WorkOrderTicketLocations.Count, 2).ToString()
                : Decimal.Round(_model.AllocatedQuantity ?? 0, 2).ToString();

            if (_model.AllocatedQuantityUnitOfMeasure != null)
                qty += $" {_model.AllocatedQuantityUnitOfMeasure}";
            return qty;
        }
    }
}

/// <summary>
/// ViewModel para TicketsPage
/// </summary>
[QueryProperty(nameof(WorkOrderPK), "workOrderPK")]
public partial class TicketsPageViewModel : ObservableObject
{
    private readonly IStorageService         _storageService;
    private readonly IAlertDialogService     _alertDialogService;
    private readonly IEventsService          _eventsService;

    public TicketsPageViewModel(
        IStorageService     storageService,
        IAlertDialogService alertDialogService,
        IEventsService      eventsService)
    {
        _storageService    = storageService;
        _alertDialogService = alertDialogService;
        _eventsService      = eventsService;
    }

    /// <summary>
    /// Set from the "workOrderPK" query; each change runs RefreshList through OnWorkOrderPKChanged.
    /// </summary>
    [ObservableProperty] private string? _workOrderPK;
    [ObservableProperty] private ObservableCollection<TicketListItemViewModel> _tickets = new();

    // ── Bottom Sheet: ESP confirm (step 1) ──────────────────────────────────
    [ObservableProperty] private bool   _isEspSheetOpen;
    [ObservableProperty] private string? _espQuestion;
    [ObservableProperty] private string? _espInstructions;
    /// <summary>
    /// Replaced with a fresh instance every time the ESP sheet opens; the ESP commands complete
    /// whichever instance is current.
    /// </summary>
    private TaskCompletionSource<bool>? _espTcs;

    // ── Bottom Sheet: Start Work confirm (step 2) ─────────────────────────
    [ObservableProperty] private bool   _isStartWorkSheetOpen;
    [ObservableProperty] private string? _startWorkMessage;
    private TicketListItemViewModel?  _pendingTicket;
    private TaskCompletionSource<bool>? _startWorkTcs;

    // ── Métodos ──────────────────────────────────────────────────────────────

    partial void OnWorkOrderPKChanged(string? oldValue, string? newValue) => RefreshList();

    /// <summary>
    /// If the sheet is closed from the view rather than by a command, this completes the pending
    /// wait with false so the awaiting method can finish. Once the task has completed, closing the
    /// sheet does nothing here.
    /// </summary>
    partial void OnIsStartWorkSheetOpenChanged(bool oldValue, bool newValue)
    {
        if (!newValue && _startWorkTcs?.Task.IsCompleted == false)
            _startWorkTcs.TrySetResult(false);
    }

    partial void OnIsEspSheetOpenChanged(bool oldValue, bool newValue)
    {
        if (!newValue && _espTcs?.Task.IsCompleted == false)
            _espTcs.TrySetResult(false);
    }

    public void RefreshList()
    {
        // The PK is compared as text. First throws if no stored work order matches.
        var workOrder = _storageService.WorkOrders
            .First(wo => wo.WorkOrderPk.ToString() == WorkOrderPK);

        // The collection is replaced rather than cleared, so the generated setter raises a change
        // notification for Tickets.
        Tickets = new ObservableCollection<TicketListItemViewModel>(
            workOrder.WorkOrderTickets.Select(t => new TicketListItemViewModel(t, workOrder))
            ?? System.Array.Empty<TicketListItemViewModel>());
    }

    [RelayCommand]
    private async Task GoToTicketsSummary()
    {
        await Shell.Current.GoToAsync($"TicketsSummaryPage?workOrderPK={WorkOrderPK}");
    }

    [RelayCommand]
    public async Task TicketPressed(TicketListItemViewModel value)
    {
        // A started ticket reopens without asking or stamping again.
        if (value.Model.JobStatus == "InProgress")
        {
            await Shell.Current.GoToAsync($"TicketInfoPage?ticketPK={value.Model.WorkOrderTicketPk}");
            return;
        }

        if (value.Model.JobStatus != "NotStarted")
            return;

        // The ESP path moves on to the start-work sheet only if the ESP question is confirmed.
        if (value.Model.IsEndangeredSpecies)
            await ShowConfirmEspAsync(value);
        else
            await ShowConfirmStartAsync(value);
    }

    // ── ESP confirm (step 1) ──────────────────────────────────────────────────

    private async Task ShowConfirmEspAsync(TicketListItemViewModel ticket)
    {
        EspQuestion     = AppResources.MsgConfirmEsp;
        EspInstructions = ticket.Model.EndangeredSpeciesInstruction ?? "";
        _espTcs         = new TaskCompletionSource<bool>();
        IsEspSheetOpen  = true;

        // Resumes when ConfirmEsp, CancelEsp or a sheet close completes the task.
        bool confirmed = await _espTcs.Task;
        // Closed before the start-work sheet opens, so the two sheets are never shown together.
        // The task has already completed, so the change handler leaves it alone.
        IsEspSheetOpen = false;

        if (confirmed)
            await ShowConfirmStartAsync(ticket);
    }

    [RelayCommand]
    private void ConfirmEsp() => _espTcs?.TrySetResult(true);

    [RelayCommand]
    private void CancelEsp() => _espTcs?.TrySetResult(false);

    // ── Start work confirm (step 2) ───────────────────────────────────────────

    private async Task ShowConfirmStartAsync(TicketListItemViewModel ticket)
    {
        _pendingTicket    = ticket;
        // The customer name comes from the snapshot and is "" when there is no snapshot.
        StartWorkMessage  = string.Format(AppResources.MsgConfirmStart, ticket.CustomerName);
        _startWorkTcs     = new TaskCompletionSource<bool>();
        IsStartWorkSheetOpen = true;

        bool confirmed = await _startWorkTcs.Task;

        if (confirmed)
        {
            // Events are started before the status changes and are not awaited.
            FireEvents(ticket);
            // The stamp and status are set before SaveWorkOrders so that the saved data includes
            // them.
            ticket.Model.JobTimeStamp = DateTimeOffset.Now;
            // A started ticket is unsent work, as a started location is.
            ticket.Model.JobStatus = "InProgress";
            await _storageService.SaveWorkOrders();
            await Shell.Current.GoToAsync($"TicketInfoPage?ticketPK={ticket.Model.WorkOrderTicketPk}");
        }

        // When confirmed, the sheet stays open through the save and navigation. It closes
        // afterwards, when its task has already completed.
        IsStartWorkSheetOpen = false;
    }

    [RelayCommand]
    private void ConfirmStartWork() => _startWorkTcs?.TrySetResult(true);

    [RelayCommand]
    private void CancelStartWork() => _startWorkTcs?.TrySetResult(false);

    private void FireEvents(TicketListItemViewModel ticket)
    {
        var workTypePk      = ticket.Model.WorkTypePk;
        var workOrderPk     = ticket.Model.WorkOrderPk;
        var workOrderTicketPk = ticket.Model.WorkOrderTicketPk;

        // Both tasks are discarded, so their failures never reach this method and the start goes
        // ahead regardless.
        _ = _eventsService.FireAsync(Event.TYPE_STARTJOB, workTypePk, workOrderPk, workOrderTicketPk);
        _ = _eventsService.StartTrackingAsync(Event.TYPE_TRACKJOB, workTypePk, workOrderPk, workOrderTicketPk);
    }
}
