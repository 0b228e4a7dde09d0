namespace TelviRia.Services.Events;

/// <summary>
/// Context for error reports: the user they are reported for.
/// </summary>
public static class ExceptionReporterService
{
    public static string? User { get; private set; }

    public static void SetUser(string? user) => User = user;
}
