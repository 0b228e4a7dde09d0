namespace TelviRia.Interfaces;

/// <summary>
/// A page that asks before the user navigates back from it.
/// </summary>
public interface IConfirmBackNavigation
{
    /// <summary>
    /// Returns true to let the back navigation go ahead.
    /// </summary>
    Task<bool> ConfirmBackNavigationAsync();
}
