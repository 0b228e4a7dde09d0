/*
 * Backs a ticket details page. When Shell navigation sets TicketPK, it loads the ticket, its work
 * order and the matching commute through the query service, and copies their values into bindable
 * properties. Later edits to those properties are written straight back into the loaded ticket and
 * commute objects, and each edit clears that field's error text. Completing the work order
 * validates the stored values and sets error texts, which drive the Has...Error flags; only when
 * every check passes does it save through the storage service and navigate back.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TelviRia.Services.Storage;
using TelviRia.Services.WorkOrderQuery;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;

namespace TelviRia.ViewModels
{
    [QueryProperty(nameof(TicketPK), "ticketPK")]
    public partial class TicketDetailsPageViewModel : ObservableObject
    {
        /// <summary>
        /// Filled from the "ticketPK" navigation query parameter; setting it runs
        /// OnTicketPKChanged, which loads everything else.
        /// </summary>
        [ObservableProperty]
        private string _ticketPK;

        [ObservableProperty]
        private string _customerName;

        [ObservableProperty]
        private DateTime? _startDateTime;

        [ObservableProperty]
        private string _startMiles;

        [ObservableProperty]
        private DateTime? _endDateTime;

        [ObservableProperty]
        private string _endMiles;

        [ObservableProperty]
        private string _comments;

        [ObservableProperty]
        private string _landingRate;

        [ObservableProperty]
        private bool _isLandingRateVisible;

        [ObservableProperty]
        private string _startDateTimeErrorText;

        [ObservableProperty]
        private string _startMilesErrorText;

        [ObservableProperty]
        private string _endDateTimeErrorText;

        [ObservableProperty]
        private string _endMilesErrorText;

        [ObservableProperty]
        private string _landingRateErrorText;

        /// <summary>
        /// Derived flags for the view; the generated setters only notify the error text itself, so
        /// the partial handlers below raise these flags' change notifications.
        /// </summary>
        public bool HasStartDateTimeError => !string.IsNullOrEmpty(StartDateTimeErrorText);
        public bool HasStartMilesError => !string.IsNullOrEmpty(StartMilesErrorText);
        public bool HasEndDateTimeError => !string.IsNullOrEmpty(EndDateTimeErrorText);
        public bool HasEndMilesError => !string.IsNullOrEmpty(EndMilesErrorText);
        public bool HasLandingRateError => !string.IsNullOrEmpty(LandingRateErrorText);

        partial void OnStartDateTimeErrorTextChanged(string value) => OnPropertyChanged(nameof(HasStartDateTimeError));
        partial void OnStartMilesErrorTextChanged(string value) => OnPropertyChanged(nameof(HasStartMilesError));
        partial void OnEndDateTimeErrorTextChanged(string value) => OnPropertyChanged(nameof(HasEndDateTimeError));
        partial void OnEndMilesErrorTextChanged(string value) => OnPropertyChanged(nameof(HasEndMilesError));
        partial void OnLandingRateErrorTextChanged(string value) => OnPropertyChanged(nameof(HasLandingRateError));

        private readonly IStorageService _storageService;
        private readonly IWorkOrderQueryService _workOrderQueryService;

        public TicketDetailsPageViewModel(IStorageService storageService, IWorkOrderQueryService workOrderQueryService)
        {
            _storageService = storageService;
            _workOrderQueryService = workOrderQueryService;
        }

        /// <summary>
        /// True only while OnTicketPKChanged copies model values into properties, so the change
        /// handlers return early instead of writing those values back into the model or clearing
        /// error texts.
        /// </summary>
        private bool _isInitializing = false;

        /// <summary>
        /// Edits are applied to these loaded objects directly; nothing is copied back at save time.
        /// </summary>
        private TelviRia.Models.Bradezo.WorkOrderTicket _ticket;
        private TelviRia.Models.Bradezo.WorkOrder? _workOrder;

        partial void OnTicketPKChanged(string oldValue, string newValue)
        {
            _isInitializing = true;
            // The commute belonging to this ticket is matched by WorkOrderTicketPk, the same
            // lookup every miles handler and ValidateFields repeat.
            var context = _workOrderQueryService.GetTicketContext(newValue);
            _ticket = context.Ticket;
            _workOrder = context.WorkOrder;
            var commute = _workOrder.WorkOrderCommutes.FirstOrDefault(c => c.WorkOrderTicketPk == _ticket?.WorkOrderTicketPk);
            CustomerName = context.Snapshot.CustomerName;
            StartDateTime = _ticket.JobTimeStamp?.DateTime;
            // Miles of zero or less show as an empty field, e.g. StartMiles 0 gives null while
            // 125.5 gives "125.5".
            StartMiles = (commute != null && commute.StartMiles > 0) ? commute.StartMiles.ToString() : null;
            EndDateTime = _ticket.JobTimestampEnd?.DateTime;
            EndMiles = (commute != null && commute.EndMiles > 0) ? commute.EndMiles.ToString() : null;
            Comments = _ticket.Comments;
            IsLandingRateVisible = _ticket.IsLandingRateRequired;
            LandingRate = _ticket.LandingRateCount?.ToString();
            _isInitializing = false;
        }

        /// <summary>
        /// new DateTimeOffset(DateTime) takes its offset from the value's Kind, using the local
        /// offset for local or unspecified times; a cleared picker stores null.
        /// </summary>
        partial void OnStartDateTimeChanged(DateTime? value)
        {
            if (_isInitializing) return;
            if (_ticket != null)
                _ticket.JobTimeStamp = value.HasValue ? new DateTimeOffset(value.Value) : null;
            StartDateTimeErrorText = null;
        }

        /// <summary>
        /// Empty or unparsable text stores 0, which ValidateFields reports as missing, e.g. "abc"
        /// becomes 0 and then "Start Odometer is required".
        /// </summary>
        partial void OnStartMilesChanged(string value)
        {
            if (_isInitializing) return;
            var commute = _workOrder?.WorkOrderCommutes.FirstOrDefault(c => c.WorkOrderTicketPk == _ticket?.WorkOrderTicketPk);
            if (commute != null)
                commute.StartMiles = double.TryParse(value, out var m) ? m : 0;
            StartMilesErrorText = null;
        }

        partial void OnEndDateTimeChanged(DateTime? value)
        {
            if (_isInitializing) return;
            if (_ticket != null)
                _ticket.JobTimestampEnd = value.HasValue ? new DateTimeOffset(value.Value) : null;
            EndDateTimeErrorText = null;
        }

        partial void OnEndMilesChanged(string value)
        {
            if (_isInitializing) return;
            var commute = _workOrder?.WorkOrderCommutes.FirstOrDefault(c => c.WorkOrderTicketPk == _ticket?.WorkOrderTicketPk);
            if (commute != null)
                commute.EndMiles = double.TryParse(value, out var m) ? m : 0;
            EndMilesErrorText = null;
        }

        /// <summary>
        /// Text that is not a whole number clears the count, e.g. "3.5" stores null, which fails
        /// validation when a landing rate is required.
        /// </summary>
        partial void OnLandingRateChanged(string value)
        {
            if (_isInitializing || _ticket == null) return;
            if (int.TryParse(value, out int v))
                _ticket.LandingRateCount = v;
            else
                _ticket.LandingRateCount = null;
            LandingRateErrorText = null;
        }

        /// <summary>
        /// Comments have no validation, so there is no error text to clear.
        /// </summary>
        partial void OnCommentsChanged(string value)
        {
            if (_isInitializing || _ticket == null) return;
            _ticket.Comments = value;
        }

        /// <summary>
        /// Checks the model values rather than the entry text, and assigns every error text on each
        /// call so fields that now pass are cleared; returns true when none failed.
        /// </summary>
        private bool ValidateFields()
        {
            var commute = _workOrder?.WorkOrderCommutes.FirstOrDefault(c => c.WorkOrderTicketPk == _ticket?.WorkOrderTicketPk);
            bool hasError = false;

            if (_ticket?.JobTimeStamp == null)
            {
                StartDateTimeErrorText = "Start Date & Time is required";
                hasError = true;
            }
            else StartDateTimeErrorText = null;

            if (commute == null || commute.StartMiles <= 0)
            {
                StartMilesErrorText = "Start Odometer is required";
                hasError = true;
            }
            else StartMilesErrorText = null;

            if (_ticket?.JobTimestampEnd == null)
            {
                EndDateTimeErrorText = "End Date & Time is required";
                hasError = true;
            }
            else if (_ticket?.JobTimeStamp != null && _ticket.JobTimestampEnd <= _ticket.JobTimeStamp)
            {
                EndDateTimeErrorText = "End Date & Time must be after Start Date & Time";
                hasError = true;
            }
            else EndDateTimeErrorText = null;

            if (commute == null || commute.EndMiles <= 0)
            {
                EndMilesErrorText = "End Odometer is required";
                hasError = true;
            }
            else if (commute.StartMiles > 0 && commute.EndMiles <= commute.StartMiles)
            {
                EndMilesErrorText = "End Odometer must be greater than Start Odometer";
                hasError = true;
            }
            else EndMilesErrorText = null;

            // Checked only for tickets that require a landing rate; other tickets always clear
            // this error.
            if (_ticket?.IsLandingRateRequired == true && _ticket.LandingRateCount == null)
            {
                LandingRateErrorText = "Landing Rate is required";
                hasError = true;
            }
            else LandingRateErrorText = null;

            return !hasError;
        }

        /// <summary>
        /// Generates CompleteWorkOrderCommand for binding. On a validation failure the page stays
        /// open with the errors shown; otherwise the data is saved before navigating back.
        /// </summary>
        [RelayCommand]
        private async Task CompleteWorkOrderAsync()
        {
            if (!ValidateFields())
            {
                return;
            }

            _storageService.SaveWorkOrders();
            
            // Go back to previous page
            await Shell.Current.GoToAsync("..");
        }

        /// <summary>
        /// Unlike completion, this saves without validating, so partially filled fields are kept as
        /// they are.
        /// </summary>
        public void SaveChanges()
        {
            // A started ticket that went up with a sync goes up again with its changes.
            _ticket.IsUploaded = false;
            _storageService.SaveWorkOrders();
        }
    }
}
