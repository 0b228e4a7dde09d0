namespace TelviRia.ViewModels;

/// <summary>The device's network state, as the view models and services read it.</summary>
public static class NetworkServiceViewModel
{
    /// <summary>True when the device has internet access.</summary>
    public static bool IsOnline => Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet;
}
