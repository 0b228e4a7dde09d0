/*
 * Drives the info page of one ticket. When Shell sets TicketPK, the query service supplies a
 * TicketContext, and each fact shown is computed from that context on read, so RefreshData raises
 * a change for every property at once. Edits go through bottom sheets whose open flags and inputs
 * are bound state; each confirmation writes onto the ticket or its commute in the context, marks
 * the ticket not uploaded and saves through the storage service. Completing is a chain: an
 * optional incomplete-locations sheet, the complete-ticket sheet, the status choice, the
 * end-travel sheet, then ConfirmEndTravelAsync saves, fires events, uploads when online and
 * navigates back.
 */
using TelviRia.Models.Bradezo;
using TelviRia.Models.Domain;
using TelviRia.Services.AlertDialog;
using TelviRia.Services.Api;
using TelviRia.Services.Events;
using TelviRia.Services.Storage;
using TelviRia.Services.WorkOrderQuery;

namespace TelviRia.ViewModels;

/// <summary>
/// The page binds in code, and those bindings cannot see source-generated members: the bound state is
/// declared as partial properties and the commands are written out.
/// </summary>
[QueryProperty(nameof(TicketPK), "ticketPK")]
public partial class TicketInfoPageViewModel : ObservableObject
{
    /// <summary>
    /// Instructions longer than this many characters get the Show more toggle. For example, 151
    /// characters show it and 150 do not; while collapsed the label keeps 3 lines with tail
    /// truncation.
    /// </summary>
    private const int InstructionsCollapsedLength = 150;

    private readonly IStorageService _storageService;
    private readonly IWorkOrderQueryService _workOrderQueryService;
    private readonly IEventsService _eventsService;
    private readonly IApiService _apiService;
    private readonly IAlertDialogService _alertDialogService;
    /// <summary>
    /// Null until TicketPK is set. The read-only facts then fall back to empty values, but the
    /// confirm handlers dereference it with ! and so need a loaded ticket.
    /// </summary>
    private TicketContext? _context;
    /// <summary>
    /// Set by ChooseStatus on the complete-ticket sheet and written to the ticket only later, in
    /// ConfirmEndTravelAsync, so it carries the choice across the end-travel sheet.
    /// </summary>
    private string? _chosenStatus;

    public TicketInfoPageViewModel(IStorageService storageService, IWorkOrderQueryService workOrderQueryService,
        IEventsService eventsService, IApiService apiService, IAlertDialogService alertDialogService)
    {
        _storageService = storageService;
        _workOrderQueryService = workOrderQueryService;
        _eventsService = eventsService;
        _apiService = apiService;
        _alertDialogService = alertDialogService;
    }

    /// <summary>
    /// Set by Shell from the "ticketPK" query parameter; OnTicketPKChanged reloads the context
    /// whenever it changes.
    /// </summary>
    [ObservableProperty] public partial string? TicketPK { get; set; }
    [ObservableProperty] public partial bool Loading { get; set; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(InstructionsMaxLines), nameof(InstructionsLineBreakMode), nameof(InstructionsToggleText))]
    public partial bool InstructionsExpanded { get; set; }

    [ObservableProperty] public partial bool IsStartTravelSheetOpen { get; set; }
    /// <summary>
    /// Raw entry text; ParseMiles turns it into a number only for the confirm rule and on
    /// confirmation.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ConfirmStartTravelEnabled), nameof(ShowStartTravelMilesHint))]
    public partial string? StartTravelMilesValue { get; set; }
    [ObservableProperty] public partial DateTime? StartTravelDateTime { get; set; }

    [ObservableProperty] public partial bool IsEndTravelSheetOpen { get; set; }
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ConfirmEndTravelEnabled), nameof(ShowEndTravelMilesHint))]
    public partial string? EndTravelMilesValue { get; set; }
    [ObservableProperty] public partial DateTime? EndTravelDateTime { get; set; }

    [ObservableProperty] public partial bool IsIncompleteLocationsSheetOpen { get; set; }

    [ObservableProperty] public partial bool IsCompleteTicketSheetOpen { get; set; }
    /// <summary>
    /// Display text only, formatted when the sheet opens; it is not written to the ticket.
    /// </summary>
    [ObservableProperty] public partial string? CompleteTicketDateTime { get; set; }
    [ObservableProperty] public partial string? CompleteTicketTechName { get; set; }

    [ObservableProperty] public partial bool IsInputSheetOpen { get; set; }
    [ObservableProperty] public partial string? InputSheetTitle { get; set; }
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ConfirmInputEnabled))]
    public partial string? InputSheetValue { get; set; }

    private WorkOrderTicket? Ticket => _context?.Ticket;
    private WorkOrderSnapshot? Snapshot => _context?.Snapshot;
    /// <summary>
    /// The work order's first commute whose ticket key matches this ticket. It is null when there
    /// is none, and GetOrAddCommute then creates one.
    /// </summary>
    private WorkOrderCommute? Commute =>
        _context?.WorkOrder.WorkOrderCommutes.FirstOrDefault(c => c.WorkOrderTicketPk == _context.Ticket.WorkOrderTicketPk);
    private List<WorkOrderTicketLocation> Locations => Ticket?.WorkOrderTicketLocations ?? [];
    /// <summary>
    /// Statuses are compared as exact strings. Any other value, null included, counts toward
    /// LocationsNotStarted.
    /// </summary>
    private int LocationsComplete => Locations.Count(l => l.WorkingStatus == "Completed");
    private int LocationsIncomplete => Locations.Count(l => l.WorkingStatus == "Incomplete");
    /// <summary>
    /// Worked example: 5 locations with 2 "Completed" and 1 "Incomplete" give 5 - 2 - 1 = 2 not
    /// started.
    /// </summary>
    private int LocationsNotStarted => Locations.Count - LocationsComplete - LocationsIncomplete;

    // ── Facts ───────────────────────────────────────────────────────────────
    public string CustomerName => Snapshot?.CustomerName ?? "";
    public string CustomerAddressLine1 => Snapshot?.CustomerAddressLine1 ?? "";
    public string CustomerAddressLine2 => Snapshot?.CustomerAddressLine2 ?? "";
    public string CustomerPermit => Snapshot?.CustomerPermit ?? "";
    public string CustomerSite => Snapshot?.CustomerSite ?? "";
    /// <summary>
    /// The ticket's own SiteName, which ConfirmInputAsync overwrites, wins over the snapshot's
    /// CustomerSiteName.
    /// </summary>
    public string SiteName => Ticket?.SiteName ?? Snapshot?.CustomerSiteName ?? "";
    /// <summary>
    /// With both names null the interpolation gives a single space, which Trim turns into "". With
    /// one name missing, only the other remains.
    /// </summary>
    public string Supervisor => $"{Snapshot?.SupervisorFirstName} {Snapshot?.SupervisorLastName}".Trim();
    public string SupervisorPhone => Snapshot?.SupervisorPhoneNo ?? "";
    public string PrimaryTechnician => Snapshot?.PrimaryTechnician ?? "";
    public string PrimaryLicense => Snapshot?.PrimaryLicense ?? "";
    public string? SecondaryTechnician => Snapshot?.SecondaryTechnician;
    public string? SecondaryLicense => Snapshot?.SecondaryLicense;
    public string WorkOrderNumber => Ticket?.WorkOrderNumber ?? "";
    public string Status => Ticket?.JobStatus ?? "";
    public Color StatusPillColor => Status switch
    {
        "Completed" => Color.FromArgb("#4CAF50"),
        "Incomplete" => Color.FromArgb("#FF9800"),
        _ => Colors.Gray
    };
    public bool LocationsCompleteVisible => LocationsComplete > 0;
    public bool LocationsIncompleteVisible => LocationsIncomplete > 0;
    public bool LocationsNotStartedVisible => LocationsNotStarted > 0;
    public string LocationsCompleteLabel => $"{LocationsComplete} Complete";
    public string LocationsIncompleteLabel => $"{LocationsIncomplete} Incomplete";
    public string LocationsNotStartedLabel => $"{LocationsNotStarted} Not Started";
    /// <summary>
    /// Only the first product of the first location is used, and it is "" when either list is
    /// empty.
    /// </summary>
    public string ServiceKit => Locations.FirstOrDefault()?.WorkOrderTicketLocationProducts.FirstOrDefault()?.Description ?? "";
    public string ServiceDescription => Ticket?.ServiceDescription ?? "";
    /// <summary>
    /// A new merged list is built on every read: one row per item number across all the ticket's
    /// locations.
    /// </summary>
    public List<ProductListItemViewModel> Products =>
        Ticket is null ? [] : TicketsSummaryPageViewModel.GetTicketProducts(Ticket);

    public string Instructions => Ticket?.Instructions ?? "";
    public bool ShowInstructionsToggle => Instructions.Length > InstructionsCollapsedLength;
    /// <summary>
    /// -1 lifts the line limit on a MAUI Label; collapsed instructions are held to 3 lines.
    /// </summary>
    public int InstructionsMaxLines => InstructionsExpanded ? -1 : 3;
    public LineBreakMode InstructionsLineBreakMode => InstructionsExpanded ? LineBreakMode.WordWrap : LineBreakMode.TailTruncation;
    public string InstructionsToggleText => InstructionsExpanded ? "Show less" : "Show more";

    // ── Sheet rules ─────────────────────────────────────────────────────────
    public bool ConfirmStartTravelEnabled => ParseMiles(StartTravelMilesValue) > 0;
    public bool ShowStartTravelMilesHint => !ConfirmStartTravelEnabled;
    /// <summary>
    /// The end reading must exceed the commute's start reading, with a missing or negative start
    /// counted as 0. For example, with a start of 1200.5, "1200" stays disabled and "1201" enables
    /// the button.
    /// </summary>
    public bool ConfirmEndTravelEnabled => ParseMiles(EndTravelMilesValue) > Math.Max(0, Commute?.StartMiles ?? 0);
    public bool ShowEndTravelMilesHint => !ConfirmEndTravelEnabled;
    public bool ConfirmInputEnabled => !string.IsNullOrWhiteSpace(InputSheetValue);

    // ── Commands ────────────────────────────────────────────────────────────
    public IAsyncRelayCommand GoToDetailsCommand =>
        field ??= new AsyncRelayCommand(() => Shell.Current.GoToAsync($"TicketDetailsPage?ticketPK={TicketPK}"));
    public IAsyncRelayCommand GoToLocationsCommand =>
        field ??= new AsyncRelayCommand(() => Shell.Current.GoToAsync($"LocationsPage?ticketPK={TicketPK}"));
    public IRelayCommand ToggleInstructionsCommand => field ??= new RelayCommand(() => InstructionsExpanded = !InstructionsExpanded);
    public IRelayCommand CallSupervisorCommand => field ??= new RelayCommand(CallSupervisor);
    public IRelayCommand EditSiteNameCommand => field ??= new RelayCommand(EditSiteName);
    public IRelayCommand CancelInputCommand => field ??= new RelayCommand(() => IsInputSheetOpen = false);
    public IAsyncRelayCommand ConfirmInputCommand => field ??= new AsyncRelayCommand(ConfirmInputAsync);
    public IRelayCommand CancelStartTravelCommand => field ??= new RelayCommand(() => IsStartTravelSheetOpen = false);
    public IAsyncRelayCommand ConfirmStartTravelCommand => field ??= new AsyncRelayCommand(ConfirmStartTravelAsync);
    public IRelayCommand CompleteWorkOrderCommand => field ??= new RelayCommand(CompleteWorkOrder);
    public IRelayCommand CancelIncompleteLocationsCommand => field ??= new RelayCommand(() => IsIncompleteLocationsSheetOpen = false);
    /// <summary>
    /// Accepting the warning about unfinished locations carries on to the same complete-ticket
    /// sheet that CompleteWorkOrder opens when all locations are done.
    /// </summary>
    public IRelayCommand ConfirmIncompleteLocationsCommand => field ??= new RelayCommand(() =>
    {
        IsIncompleteLocationsSheetOpen = false;
        OpenCompleteTicketSheet();
    });
    public IRelayCommand CancelCompleteTicketCommand => field ??= new RelayCommand(() => IsCompleteTicketSheetOpen = false);
    public IRelayCommand ChooseCompleteTicketCommand => field ??= new RelayCommand(() => ChooseStatus("Completed"));
    public IRelayCommand ChooseIncompleteTicketCommand => field ??= new RelayCommand(() => ChooseStatus("Incomplete"));
    public IRelayCommand CancelEndTravelCommand => field ??= new RelayCommand(() => IsEndTravelSheetOpen = false);
    public IAsyncRelayCommand ConfirmEndTravelCommand => field ??= new AsyncRelayCommand(ConfirmEndTravelAsync);

    /// <summary>
    /// The facts are computed properties with no notifications of their own, so after the context
    /// is swapped RefreshData must announce them all.
    /// </summary>
    partial void OnTicketPKChanged(string? value)
    {
        _context = _workOrderQueryService.GetTicketContext(value);
        RefreshData();
    }

    /// <summary>
    /// An empty property name tells INotifyPropertyChanged listeners that all properties may have
    /// changed.
    /// </summary>
    public void RefreshData() => OnPropertyChanged(string.Empty);

    /// <summary>Asks for the travel start when the ticket's commute has no start odometer yet.</summary>
    public void RequestRequiredStartInformation()
    {
        // When there is no commute, the lifted comparison is false and the sheet opens; it stays
        // closed only when a start reading above zero is already stored.
        if (Commute?.StartMiles > 0)
            return;

        StartTravelMilesValue = null;
        // Prefills the start time from the ticket's stored job time in local time, or from now
        // when the ticket has none.
        StartTravelDateTime = Ticket?.JobTimeStamp?.LocalDateTime ?? DateTime.Now;
        IsStartTravelSheetOpen = true;
    }

    /// <summary>
    /// Parses in the current culture; any failure yields 0 rather than an exception.
    /// </summary>
    private static double ParseMiles(string? value) => double.TryParse(value, out var miles) ? miles : 0;

    /// <summary>
    /// Adding the new commute to the work order's own list makes the next SaveWorkOrders store it,
    /// and makes the Commute property find it from then on.
    /// </summary>
    private WorkOrderCommute GetOrAddCommute()
    {
        if (Commute is { } commute)
            return commute;

        commute = new WorkOrderCommute { WorkOrderTicketPk = Ticket!.WorkOrderTicketPk };
        _context!.WorkOrder.WorkOrderCommutes.Add(commute);
        return commute;
    }

    private async Task ConfirmStartTravelAsync()
    {
        // IsUploaded is cleared before the save so that the stored ticket is picked up as unsent.
        GetOrAddCommute().StartMiles = ParseMiles(StartTravelMilesValue);
        Ticket!.JobTimeStamp = StartTravelDateTime;
        Ticket.IsUploaded = false;
        IsStartTravelSheetOpen = false;
        await _storageService.SaveWorkOrders();
        RefreshData();
    }

    private void CallSupervisor()
    {
        // Does nothing when there is no number or the device cannot dial.
        if (!string.IsNullOrEmpty(SupervisorPhone) && PhoneDialer.Default.IsSupported)
            PhoneDialer.Default.Open(SupervisorPhone);
    }

    private void EditSiteName()
    {
        InputSheetTitle = "Site Name";
        InputSheetValue = SiteName;
        IsInputSheetOpen = true;
    }

    private async Task ConfirmInputAsync()
    {
        // The entry's return key reaches this command even while the button is disabled.
        if (!ConfirmInputEnabled)
            return;

        // The value was checked above to hold non-whitespace text, so the ! and Trim cannot fail.
        // Only SiteName is re-announced, since nothing else shown depends on it.
        Ticket!.SiteName = InputSheetValue!.Trim();
        Ticket.IsUploaded = false;
        IsInputSheetOpen = false;
        await _storageService.SaveWorkOrders();
        OnPropertyChanged(nameof(SiteName));
    }

    private void CompleteWorkOrder()
    {
        // Any location not exactly "Completed" (incomplete or not started) routes through the
        // warning sheet first. A ticket with no locations goes straight to the complete-ticket
        // sheet.
        if (Locations.Any(l => l.WorkingStatus != "Completed"))
            IsIncompleteLocationsSheetOpen = true;
        else
            OpenCompleteTicketSheet();
    }

    private void OpenCompleteTicketSheet()
    {
        // "g" is the short date and short time pattern of the current culture.
        CompleteTicketDateTime = DateTime.Now.ToString("g");
        CompleteTicketTechName = _storageService.Technician?.FullName;
        IsCompleteTicketSheetOpen = true;
    }

    private void ChooseStatus(string status)
    {
        _chosenStatus = status;
        IsCompleteTicketSheetOpen = false;
        // Prefills the end reading only when a positive one is already stored; otherwise the entry
        // starts empty.
        EndTravelMilesValue = Commute?.EndMiles > 0 ? Commute.EndMiles.ToString() : null;
        EndTravelDateTime = DateTime.Now;
        IsEndTravelSheetOpen = true;
    }

    /// <summary>
    /// Closes the ticket: end of travel, status and end stamp, endjob, tracking back to travel; online the
    /// commute and the ticket go up at once, offline (or when that fails) they wait for the next sync.
    /// </summary>
    private async Task ConfirmEndTravelAsync()
    {
        // The local save comes before any network call, so the closed state of the ticket is kept
        // even if the upload below fails or is skipped.
        var ticket = Ticket!;
        var commute = GetOrAddCommute();
        commute.EndMiles = ParseMiles(EndTravelMilesValue);
        ticket.JobStatus = _chosenStatus;
        ticket.JobTimestampEnd = EndTravelDateTime;
        ticket.IsUploaded = false;
        IsEndTravelSheetOpen = false;
        await _storageService.SaveWorkOrders();

        // The endjob event carries the ticket's work type, work order and ticket keys; tracking
        // then switches to the travel type.
        await _eventsService.FireAsync(Event.TYPE_ENDJOB, ticket.WorkTypePk, ticket.WorkOrderPk, ticket.WorkOrderTicketPk);
        await _eventsService.StartTrackingAsync(Event.TYPE_TRACKTRAVEL);

        if (NetworkServiceViewModel.IsOnline)
        {
            Loading = true;
            try
            {
                // The commute first: a ticket that went up is not sent again, and its commute goes only with it.
                await _apiService.SendWorkOrderCommuteAsync(commute);
                await _apiService.SendWorkOrderTicketAsync(ticket);
                // Saved again only after both sends return without throwing. On an exception the
                // error dialog shows and the ticket stays stored as not uploaded.
                await _storageService.SaveWorkOrders();
            }
            catch (Exception ex)
            {
                await _alertDialogService.ShowErrorDialogAsync("Upload failed.", ex);
            }
            finally
            {
                Loading = false;
            }
        }

        // Navigates back whether the upload succeeded, failed or was not attempted.
        await Shell.Current.GoToAsync("..");
    }
}
