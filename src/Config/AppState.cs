/*
 * Process-wide static state: whether the running app version is outdated, and the latest version
 * string.
 */
namespace TelviRia.Config;

public static class AppState
{
    public static bool IsVersionOutdated { get; set; }
    public static string? LatestVersion { get; set; }
}
