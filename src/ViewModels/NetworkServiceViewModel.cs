namespace TelviRia.ViewModels;

/// <summary>Represents the ViewModel class 'NetworkServiceViewModel'.</summary>
public static class NetworkServiceViewModel
{
    /// <summary>Performs the is online operation.</summary>
    /// <returns>The result produced by the operation.</returns>
    public static bool IsOnline => Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet;
}
