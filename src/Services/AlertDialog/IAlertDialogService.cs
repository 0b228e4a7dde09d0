using System.Text.RegularExpressions;
using TelviRia.Models.Bradezo;

namespace TelviRia.Services.AlertDialog;

public interface IAlertDialogService
{
    Task<bool?> ShowConfirmationAsync(string title, string message, string positiveLabel = null,
        string negativeLabel = null, string neutralLabel = null, bool? isDismissible = null);

    Task<string> ShowInputAsync(string title, string placeholder = null, string positiveLabel = null,
        string negativeLabel = null, string initialValue = null, Keyboard type = null, Regex regexFilter = null,
        int? maxLength = null, bool? isDismissible = null);

    Task<DateTime?> ShowDateTimeAsync(string title, string positiveLabel = null,
        DateTime? initialValue = null, bool? isDismissible = null);

    /// <summary>The chosen exit reason's key, or null when cancelled.</summary>
    Task<int?> ShowWorkOrderExitConfirmationAsync(List<ExitReason> options);

    /// <summary>Shows the error; returns true when the user chose to send the error log by e-mail.</summary>
    Task<bool> ShowErrorDialogAsync(string message, Exception exception);
}
