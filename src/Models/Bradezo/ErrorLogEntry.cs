/*
 * Holds one error report: when it happened, which app build and device produced it, the screen and
 * context, and the exception details flattened to strings.
 */
namespace TelviRia.Models.Bradezo;

/// <summary>
/// Log entry for tracking application errors
/// </summary>
public class ErrorLogEntry
{
    /// <summary>
    /// Has no default, so an unset value stays DateTime.MinValue.
    /// </summary>
    public DateTime Timestamp { get; set; }
    public string? AppVersion { get; set; }
    public string? BuildNumber { get; set; }
    public string? DeviceModel { get; set; }
    public string? DeviceManufacturer { get; set; }
    public string? Platform { get; set; }
    public string? OsVersion { get; set; }
    public string? ScreenName { get; set; }
    public string? Context { get; set; }
    public string? ExceptionType { get; set; }
    public string? Message { get; set; }
    public string? StackTrace { get; set; }
    public string? InnerException { get; set; }
}
