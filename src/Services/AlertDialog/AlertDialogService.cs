/*
 * Shows modal popups on the app's first window and turns their results into nullable values, where
 * null means no page was available or the popup was dismissed by tapping outside it. The
 * confirmation, text input, date-time and exit-reason popups follow the same steps: find the page,
 * build the dialog view, show it with the shared shape and shadow, then map the result. The error
 * dialog builds on the confirmation popup. Unless the user picks OK, it formats a plain-text
 * report of the exception and device and passes it to the email service. When the report is too
 * long, the email body is truncated and the full text is written to a cache file that goes along
 * as an attachment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Extensions;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using TelviRia.Models.Domain;
using TelviRia.Models.Bradezo;
using TelviRia.Resources.Strings;
using TelviRia.Services.EmailService;
using TelviRia.Services.Events;
using TelviRia.Views.Dialogs;

namespace TelviRia.Services.AlertDialog
{
    public class AlertDialogService : IAlertDialogService
    {
        /// <summary>
        /// Sends the report built in ShowErrorDialogAsync. Its boolean result decides whether a
        /// follow-up 'email not supported' popup is shown.
        /// </summary>
        private readonly IEmailService _emailService;

        // Android/iOS intent size limits make passing raw file contents dangerous (can crash or ANR).
        // Limit summary content and attach the full log file instead of embedding huge bodies.
        private readonly int MAX_LOG_MESSAGE_LENGTH = 100000; // 100KB max for email body

        // Popup shapes and shadows shared across dialogs
        private readonly Shape _popupShape = new RoundRectangle { CornerRadius = 16, StrokeThickness = 0 };
        /// <summary>
        /// These two instances go into the options of every popup this service opens, so changing
        /// either value changes all of them.
        /// </summary>
        private readonly Shadow _popupShadow = new Shadow { Radius = 20, Opacity = 0.5f };

        public AlertDialogService(IEmailService emailService)
        {
            _emailService = emailService;
        }

        public async Task<bool?> ShowConfirmationAsync(string title, string message, string positiveLabel = null,
            string negativeLabel = null, string neutralLabel = null, bool? isDismissible = null)
        {
            // Only the first window's page is used. With no running application or no page there
            // is nothing to host the popup, so the method returns null, the same as a dismissal.
            var page = Application.Current?.Windows[0].Page;

            if (page is null)
                return null;

            var dialog = new ConfirmationAlertDialog(title, message,
                positiveLabel ?? AppResources.OK, negativeLabel, neutralLabel);

            // Tap-outside dismissal is allowed unless the caller passes false. The typed result is
            // a ConfirmationDialogResult whose Value carries the chosen answer.
            var popupResult = await page.ShowPopupAsync<ConfirmationDialogResult>(dialog, new PopupOptions
            {
                CanBeDismissedByTappingOutsideOfPopup = isDismissible ?? true,
                Shape = _popupShape,
                Shadow = _popupShadow,
            });

            if (popupResult.WasDismissedByTappingOutsideOfPopup)
                return null;

            // A popup that closes without a result also yields null here, just like a tap outside.
            return popupResult.Result?.Value;
        }

        public async Task<string> ShowInputAsync(string title, string placeholder = null, string positiveLabel = null,
            string negativeLabel = null, string initialValue = null, Keyboard type = null, Regex regexFilter = null,
            int? maxLength = null, bool? isDismissible = null)
        {
            var page = Application.Current?.Windows[0].Page;

            if (page is null)
                return null;

            // With no keyboard given, input defaults to the numeric keyboard, so callers that want
            // free text must pass one.
            var keyboard = type ?? Keyboard.Numeric;

            var dialog = new InputDialog(title, placeholder, positiveLabel ?? AppResources.OK, negativeLabel,
                initialValue, keyboard, regexFilter, maxLength);

            var popupResult = await page.ShowPopupAsync<string>(dialog, new PopupOptions
            {
                CanBeDismissedByTappingOutsideOfPopup = isDismissible ?? true,
                Shape = _popupShape,
                Shadow = _popupShadow,
            });

            if (popupResult.WasDismissedByTappingOutsideOfPopup)
                return null;

            // The dialog's string is returned as it is. Only the tap-outside case is turned into
            // null explicitly.
            return popupResult.Result;
        }

        public async Task<DateTime?> ShowDateTimeAsync(string title, string positiveLabel = null,
            DateTime? initialValue = null, bool? isDismissible = null)
        {
            var page = Application.Current?.Windows[0].Page;

            if (page is null)
                return null;

            var dialog = new DateTimeDialog(title, positiveLabel ?? AppResources.OK, initialValue);

            var popupResult = await page.ShowPopupAsync<DateTime>(dialog, new PopupOptions
            {
                CanBeDismissedByTappingOutsideOfPopup = isDismissible ?? true,
                Shape = _popupShape,
                Shadow = _popupShadow,
            });

            if (popupResult.WasDismissedByTappingOutsideOfPopup)
                return null;

            return popupResult.Result;
        }

        public async Task<int?> ShowWorkOrderExitConfirmationAsync(List<ExitReason> options)
        {
            var page = Application.Current?.Windows[0].Page;

            if (page is null)
                return null;

            var dialog = new WorkOrderExitConfirmationDialog(options);

            var popupResult = await page.ShowPopupAsync<int>(dialog, new PopupOptions
            {
                // Force the user to make a selection
                CanBeDismissedByTappingOutsideOfPopup = false,
                Shape = _popupShape,
                Shadow = _popupShadow,
            });

            // User cancelled via the Cancel button (result == -1)
            if (popupResult.Result == -1)
                return null;

            // The popup returns an index into options. For example, a result of 2 maps to
            // options[2].ExitReasonPk, so the list given to the dialog must be this same list in
            // the same order.
            return options[popupResult.Result].ExitReasonPk;
        }

        /// <summary>
        /// Returns false when the user picks OK and nothing is sent. Returns true once a send was
        /// attempted, whether or not the email service succeeded. Tap-outside dismissal is turned
        /// off, and the neutral button is the send choice.
        /// </summary>
        public async Task<bool> ShowErrorDialogAsync(string message, Exception exception)
        {
            // Show confirmation dialog with Cancel disabled
            var response = await ShowConfirmationAsync(AppResources.ErrorException, message ?? AppResources.ErrorUnexpected,
                AppResources.OK, null, AppResources.ErrorDialogSend, false);

            // Only an explicit true from the OK button skips reporting. A false or null from
            // ShowConfirmationAsync falls through to building and sending the report.
            if (response == true) return false;

            // User chose to send email
            // Send error to the email
            var appVersion = AppInfo.Current.VersionString;
            // Version, build and device values are read once and used both in the ErrorLogEntry
            // and in the report header.
            var buildNumber = AppInfo.Current.BuildString;
            var deviceModel = DeviceInfo.Current.Model;
            var deviceManufacturer = DeviceInfo.Current.Manufacturer;
            var platform = DeviceInfo.Current.Platform.ToString();
            var osVersion = DeviceInfo.Current.VersionString;

            // Get current screen/page info
            var currentScreen = Shell.Current?.CurrentState?.Location?.OriginalString;

            // Timestamp is read separately from the header's Generated time, so the two can differ
            // slightly. StackTrace is null for an exception that was never thrown. Only the inner
            // exception's message is kept, not its stack.
            var errorLog = new ErrorLogEntry
            {
                Timestamp = DateTime.UtcNow,
                AppVersion = appVersion,
                BuildNumber = buildNumber,
                DeviceModel = deviceModel,
                DeviceManufacturer = deviceManufacturer,
                Platform = platform,
                OsVersion = osVersion,
                ScreenName = currentScreen,
                Context = message,
                ExceptionType = exception.GetType().FullName,
                Message = exception.Message,
                StackTrace = exception.StackTrace,
                InnerException = exception.InnerException?.Message
            };

            // Format error log as text
            var sb = new StringBuilder();
            sb.AppendLine("===== TELVIRIA ERROR LOG =====");
            sb.AppendLine($"Generated: {DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} UTC");
            sb.AppendLine($"App Version: {appVersion} (Build {buildNumber})");
            sb.AppendLine($"Device: {deviceManufacturer} {deviceModel}");
            sb.AppendLine($"Platform: {platform} {osVersion}");
            // The user line is added only when ExceptionReporterService has a user set.
            if (ExceptionReporterService.User != null) sb.AppendLine($"User: {ExceptionReporterService.User}");
            sb.AppendLine();
            sb.AppendLine($"Date: {errorLog.Timestamp:yyyy-MM-dd HH:mm:ss} UTC");
            // Optional fields are written only when present, so a report without a screen,
            // context, inner exception or stack trace simply leaves those lines out.
            if (errorLog.ScreenName != null) sb.AppendLine($"Screen: {errorLog.ScreenName}");
            if (errorLog.Context != null) sb.AppendLine($"Context: {errorLog.Context}");
            sb.AppendLine($"Exception: {errorLog.ExceptionType}");
            sb.AppendLine($"Message: {errorLog.Message}");
            if (errorLog.InnerException != null) sb.AppendLine($"Inner Exception: {errorLog.InnerException}");
            if (errorLog.StackTrace != null)
            {
                sb.AppendLine("Stack Trace:");
                sb.AppendLine(errorLog.StackTrace);
            }

            sb.AppendLine();
            var errorLogText = sb.ToString();

            // Prepare a (possibly truncated) body and an attachment with the full log when necessary
            string bodyToSend;
            // Stays empty unless the log is too long. The IsNullOrEmpty check below relies on this
            // to decide whether an attachment is added.
            string attachmentPath = string.Empty;

            if (errorLogText.Length > MAX_LOG_MESSAGE_LENGTH)
            {
                // Create a short body and attach the full log as a file
                bodyToSend = errorLogText.Substring(0, MAX_LOG_MESSAGE_LENGTH) + "\n\n[Truncated log content due to length]";

                var fileName = $"error_log_{DateTime.UtcNow:yyyyMMdd_HHmmss}.txt";
                attachmentPath = System.IO.Path.Combine(FileSystem.CacheDirectory, fileName);
                // The full log is written to the app cache directory under a name made from the
                // UTC time to the second.
                System.IO.File.WriteAllText(attachmentPath, errorLogText);
            }
            else
            {
                bodyToSend = errorLogText;
            }

            var subject = $"TelviRia Error Log - {DateTime.UtcNow:yyyy-MM-dd}";
            var recipients = new List<string> { "applicationdevelopers@vendor.example" };
            var attachments = new List<EmailAttachment>();
            if (!string.IsNullOrEmpty(attachmentPath)) attachments.Add(new EmailAttachment(attachmentPath));

            // The attachment list is empty for short logs and holds the one cache file for long
            // ones.
            var success = await _emailService.SendEmailAsync(subject, bodyToSend, recipients, attachments);

            // A false result only shows an informational popup; the method still returns true
            // afterwards.
            if (!success)
            {
                // Show error dialog
                await ShowConfirmationAsync(AppResources.ErrorEmailNotSupportedTitle,
                    AppResources.ErrorEmailNotSupportedMessage,
                    AppResources.OK);
            }

            return true;
        }
    }
}
