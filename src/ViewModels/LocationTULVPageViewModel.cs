/*
 * Loads one work order ticket location when navigation supplies its key, copies its times,
 * weather, precipitation, wind direction and problem into editable properties, and lists its
 * products. Single-select chip lists are built from the active stored options, and each chip
 * carries a callback that clears the others. Product usage is edited in a sheet that one command
 * opens and two others apply or close. Completing or marking a location incomplete fires an
 * end-site event, returns tracking to the ticket, stores the changes and navigates back. Every
 * member that reads the location needs the key to have been set first.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Text.Json;
using TelviRia.Config;
using TelviRia.Models.Bradezo;
using TelviRia.Models.Domain;
using TelviRia.Resources.Strings;
using TelviRia.Services.AlertDialog;
using TelviRia.Services.Events;
using TelviRia.Services.Storage;
using TelviRia.Services.WorkOrderQuery;

namespace TelviRia.ViewModels
{
    /// <summary>
    /// Represents the view model for the TULV questionnaire page.
    /// </summary>
    [QueryProperty(nameof(LocationPK), "locationPK")]
    public partial class LocationTULVPageViewModel : ObservableObject
    {
        private readonly IWorkOrderQueryService _workOrderQueryService;
        private readonly IStorageService _storageService;
        private readonly IEventsService _eventsService;
        private readonly IAlertDialogService _alertDialogService;
        /// <summary>
        /// Set only when LocationPK changes, and the Location shortcut and every command read
        /// through it.
        /// </summary>
        private TicketLocationContext _context;
        /// <summary>
        /// The product whose usage sheet is open; EditProductUsage sets it and ConfirmEditUsage
        /// reads it, so a confirm needs an earlier edit.
        /// </summary>
        private ProductListItemViewModel _editedProduct;

        /// <summary>
        /// Filled from the locationPK query value, and each change reloads the whole page state.
        /// </summary>
        [ObservableProperty] private string _locationPK;
        [ObservableProperty] private DateTime? _startDateTime;
        [ObservableProperty] private DateTime? _endDateTime;
        /// <summary>
        /// Weather values are held as text for entry and turned back into numbers by ParseDecimal
        /// on save.
        /// </summary>
        [ObservableProperty] private string _temperature;
        [ObservableProperty] private string _windSpeed;
        [ObservableProperty] private List<PrecipitationChipViewModel> _precipitationChips = [];
        [ObservableProperty] private List<WindDirectionChipViewModel> _windDirectionChips = [];
        [ObservableProperty] private List<ProblemOptionViewModel> _problemOptions = [];
        [ObservableProperty] private List<ProductListItemViewModel> _products = [];
        [ObservableProperty] private bool _isEditUsageSheetOpen;
        [ObservableProperty] private string _editUsageTitle;
        [ObservableProperty] private string _editUsageValue;

        public LocationTULVPageViewModel(IWorkOrderQueryService workOrderQueryService, IStorageService storageService,
            IEventsService eventsService, IAlertDialogService alertDialogService)
        {
            _workOrderQueryService = workOrderQueryService;
            _storageService = storageService;
            _eventsService = eventsService;
            _alertDialogService = alertDialogService;
        }

        private WorkOrderTicketLocation Location => _context.Location;

        partial void OnLocationPKChanged(string value)
        {
            // Loaded first, since every later line reads the location or ticket through it.
            _context = _workOrderQueryService.GetLocationContext(value);
            StartDateTime = Location.StartDateTime;
            EndDateTime = Location.EndDateTime;
            // A null value becomes null text, which ParseDecimal turns back into null, so an
            // untouched empty field saves unchanged.
            Temperature = Location.Temperature?.ToString();
            WindSpeed = Location.WindSpeed?.ToString();
            // Each chip list keeps exactly the pressed chip selected.
            PrecipitationChips = _storageService.PrecipitationOptions.Where(p => p.IsActive)
                .Select(p => new PrecipitationChipViewModel(p, chip => PrecipitationChips.ForEach(c => c.IsSelected = c == chip))
                    { IsSelected = p.PercipitationPk == Location.PercipitationPk })
                .ToList();
            // Only active options are listed, so a location pointing at an inactive one shows no
            // selected chip and a save writes null for it. Each callback reads the list property
            // when the chip is pressed, so it sees the finished list.
            WindDirectionChips = _storageService.WindDirectionOptions.Where(w => w.IsActive)
                .Select(w => new WindDirectionChipViewModel(w, chip => WindDirectionChips.ForEach(c => c.IsSelected = c == chip))
                    { IsSelected = w.WindDirectionPk == Location.WindDirectionPk })
                .ToList();
            // "None" (no model) comes first and stands for a location without a problem.
            ProblemOptions = _storageService.ProblemOptions.Where(p => p.IsActive && p.WorkTypePk == _context.Ticket.WorkTypePk)
                .Prepend(null)
                .Select(p => new ProblemOptionViewModel(p, option => ProblemOptions.ForEach(o => o.IsSelected = o == option))
                    { IsSelected = p?.ProblemPk == Location.ProblemPk })
                .ToList();
            Products = Location.WorkOrderTicketLocationProducts.Select(p => new ProductListItemViewModel(p)).ToList();
        }

        [RelayCommand]
        private void EditProductUsage(ProductListItemViewModel product)
        {
            _editedProduct = product;
            EditUsageTitle = product.Description;
            // An empty usage shows as null text, leaving the entry blank.
            EditUsageValue = product.Model.UsedQuantity?.ToString();
            IsEditUsageSheetOpen = true;
        }

        [RelayCommand]
        private void ConfirmEditUsage()
        {
            // Text that doesn't parse stores null rather than keeping the old quantity, so
            // entering "abc" clears it.
            _editedProduct.Model.UsedQuantity = ParseDecimal(EditUsageValue);
            // Both the product and its location are flagged so that both are sent again.
            _editedProduct.Model.IsUploaded = false;
            Location.IsUploaded = false;
            // The model is changed directly, so the list item is asked to refresh its shown
            // quantity.
            _editedProduct.NotifyUsedQuantityChanged();
            IsEditUsageSheetOpen = false;
        }

        [RelayCommand]
        private void CancelEditUsage() => IsEditUsageSheetOpen = false;

        /// <summary>
        /// Passes the same locationPK query key this page reads, so the next page works on the same
        /// location.
        /// </summary>
        [RelayCommand]
        private Task GoToImagesAsync() => Shell.Current.GoToAsync($"LocationImagesPage?locationPK={LocationPK}");

        [RelayCommand]
        private Task GoToTrackAsync() => Shell.Current.GoToAsync($"TrackPage?locationPK={LocationPK}");

        [RelayCommand]
        private Task CompleteAsync() => EndLocationAsync("Completed");

        [RelayCommand]
        private Task IncompleteAsync() => EndLocationAsync("Incomplete");

        private async Task EndLocationAsync(string workingStatus)
        {
            // An end time already entered is kept, and only an empty one is filled with the
            // current local time.
            EndDateTime ??= DateTime.Now;
            // These two status strings are the ones ConfirmExitAsync accepts as finished.
            Location.WorkingStatus = workingStatus;
            Location.IsUploaded = false;
            // The end-site event names the location, while the tracking restart below names only
            // the ticket.
            await _eventsService.FireAsync(Event.TYPE_ENDSITE, _context.Ticket.WorkTypePk, _context.WorkOrder.WorkOrderPk,
                _context.Ticket.WorkOrderTicketPk, Location.WorkOrderTicketLocationPk);
            // Tracking goes back to the ticket's, as started with the ticket.
            await _eventsService.StartTrackingAsync(Event.TYPE_TRACKJOB, _context.Ticket.WorkTypePk, _context.WorkOrder.WorkOrderPk,
                _context.Ticket.WorkOrderTicketPk);
            // Runs after the end time and status are set, so both are stored, and the location is
            // already flagged for upload.
            SaveChanges();
            // ".." goes back to the previous page.
            await Shell.Current.GoToAsync("..");
        }

        /// <summary>
        /// True when the location is completed or marked incomplete, or the technician agrees to leave it unfinished.
        /// </summary>
        public async Task<bool> ConfirmExitAsync() =>
            Location.WorkingStatus is "Completed" or "Incomplete"
            || await _alertDialogService.ShowConfirmationAsync("Leave location?",
                "This location is not completed or marked incomplete yet.",
                AppResources.ButtonContinue, AppResources.ButtonCancel) == true;

        /// <summary>
        /// Writes the entered values to the location and stores the work orders; a changed location is sent again.
        /// </summary>
        public void SaveChanges()
        {
            // Selections become keys: the first selected chip's key, or null when none is
            // selected. Choosing the None problem gives null too.
            var values = (StartDateTime, EndDateTime, ParseDecimal(Temperature), ParseDecimal(WindSpeed),
                PrecipitationChips.FirstOrDefault(c => c.IsSelected)?.Model.PercipitationPk,
                WindDirectionChips.FirstOrDefault(c => c.IsSelected)?.Model.WindDirectionPk,
                ProblemOptions.FirstOrDefault(o => o.IsSelected)?.Model?.ProblemPk);
            // Tuples compare element by element, so the location is rewritten and flagged only
            // when some value differs. For example, Temperature "21.5" against a stored 21.5
            // counts as unchanged, while clearing the field turns it into null and flags the
            // location.
            if (values != (Location.StartDateTime, Location.EndDateTime, Location.Temperature, Location.WindSpeed,
                    Location.PercipitationPk, Location.WindDirectionPk, Location.ProblemPk))
            {
                (Location.StartDateTime, Location.EndDateTime, Location.Temperature, Location.WindSpeed,
                    Location.PercipitationPk, Location.WindDirectionPk, Location.ProblemPk) = values;
                Location.IsUploaded = false;
            }
            // Work orders are stored on every save, changed or not, and the result is discarded
            // without being awaited.
            _ = _storageService.SaveWorkOrders();
        }

        /// <summary>
        /// Parses with the current culture's number format, so "7" gives 7 and null or unparsable
        /// text gives null.
        /// </summary>
        private static decimal? ParseDecimal(string text) => decimal.TryParse(text, out var value) ? value : null;
    }
}
