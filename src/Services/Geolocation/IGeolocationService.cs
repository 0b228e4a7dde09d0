using Microsoft.Maui.Devices.Sensors;

namespace TelviRia.Services.Geolocation;

/// <summary>
/// Service for obtaining device geolocation using MAUI's built-in Geolocation API.
/// </summary>
public interface IGeolocationService
{
    /// <summary>
    /// Gets the last known location from the device.
    /// </summary>
    Location? LastKnown { get; set; }

    /// <summary>
    /// Event fired when a new location fix is obtained.
    /// </summary>
    event EventHandler<Location> LocationUpdated;

    /// <summary>
    /// Requests the current location asynchronously.
    /// </summary>
    /// <param name="accuracy">Desired location accuracy (default: Best)</param>
    /// <returns>Current location</returns>
    Task<Location?> GetCurrentAsync(GeolocationAccuracy accuracy = GeolocationAccuracy.Best);

    /// <summary>
    /// Starts background location tracking at specified interval.
    /// </summary>
    /// <param name="accuracy">Desired location accuracy (default: Best)</param>
    /// <param name="intervalSeconds">Update interval in seconds (default: 5)</param>
    Task StartAsync(GeolocationAccuracy accuracy = GeolocationAccuracy.Best, int intervalSeconds = 5);

    /// <summary>
    /// Stops background location tracking.
    /// </summary>
    Task StopAsync();
}
