/*
 * Supplies the help page with supervisor contacts taken from the snapshots of stored work orders,
 * and dials a chosen contact. Contacts starts empty until LoadContacts fills it. Contacts are
 * deduplicated on first name, last name and phone together, so the same supervisor with two phone
 * numbers appears twice.
 */
using TelviRia.Models.Bradezo;
using TelviRia.Services.AlertDialog;
using TelviRia.Services.Storage;

namespace TelviRia.ViewModels;

public partial class HelpPageViewModel : ObservableObject
{
    private readonly IStorageService _storageService;
    private readonly IAlertDialogService _alertDialogService;

    [ObservableProperty] private List<WorkOrderSnapshot> _contacts = [];

    public HelpPageViewModel(IStorageService storageService, IAlertDialogService alertDialogService)
    {
        _storageService = storageService;
        _alertDialogService = alertDialogService;
    }

    /// <summary>The supervisors of today's work orders, each once.</summary>
    public void LoadContacts() =>
        Contacts = _storageService.WorkOrders
            .SelectMany(wo => wo.WorkOrderSnapShots)
            .DistinctBy(s => (s.SupervisorFirstName, s.SupervisorLastName, s.SupervisorPhoneNo))
            .ToList();

    /// <summary>
    /// A failure to open the dialer, such as on a device without phone support, is shown in the
    /// error dialog with no message. The user's choice about e-mailing the log is ignored.
    /// </summary>
    [RelayCommand]
    private async Task Call(WorkOrderSnapshot contact)
    {
        try
        {
            PhoneDialer.Default.Open(contact.SupervisorPhoneNo);
        }
        catch (Exception ex)
        {
            await _alertDialogService.ShowErrorDialogAsync(null, ex);
        }
    }
}
