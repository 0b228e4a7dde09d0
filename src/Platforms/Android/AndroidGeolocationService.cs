/*
 * Supplies device location on Android in two ways: a one-shot fix through MAUI's Geolocation after
 * a permission request, and continuous updates from the platform LocationManager. StartAsync
 * registers one listener on the main thread with each enabled GPS or network provider. Every
 * callback goes to OnLocationReceived, which drops fixes worse than 25 meters, converts the rest
 * to a MAUI Location, stores it in LastKnown and raises LocationUpdated. StopAsync unregisters the
 * listener and clears the manager, and StartAsync calls it first when already running.
 */
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;
using TelviRia.Services.Geolocation;
using TelviRia.Services.Permission;
using Location = Microsoft.Maui.Devices.Sensors.Location;
using Object = Java.Lang.Object;
using Platform = Microsoft.Maui.ApplicationModel.Platform;

namespace TelviRia.Platforms.Android;

public class AndroidGeolocationService : IGeolocationService
{
    private readonly IPermissionsService _permissionsService;
    
    /// <summary>
    /// Fixes whose reported accuracy radius exceeds this are discarded; fixes that report no
    /// accuracy are kept.
    /// </summary>
    private const double MaxAccuracyMeters = 25.0;
    
    private LocationManager? _locationManager;
    private LocationListenerImpl? _listener;
    /// <summary>
    /// Set before registration, so it stays true even when no activity or manager is found; only
    /// StopAsync resets it.
    /// </summary>
    private bool _isRunning;

    public AndroidGeolocationService(IPermissionsService permissionsService)
    {
        _permissionsService = permissionsService;
    }

    public Microsoft.Maui.Devices.Sensors.Location? LastKnown { get; set; }
    public event EventHandler<Microsoft.Maui.Devices.Sensors.Location>? LocationUpdated;

    public async Task<Microsoft.Maui.Devices.Sensors.Location?> GetCurrentAsync(
        GeolocationAccuracy accuracy = GeolocationAccuracy.Best)
    {
        if (!await _permissionsService.RequestLocationPermissionAsync())
            return null;

        // Waits up to 10 seconds; a null result also overwrites LastKnown.
        LastKnown = await Microsoft.Maui.Devices.Sensors.Geolocation.GetLocationAsync(
            new GeolocationRequest(accuracy, TimeSpan.FromSeconds(10)));
        return LastKnown;
    }

    public async Task StartAsync(GeolocationAccuracy accuracy = GeolocationAccuracy.Best, int intervalSeconds = 5)
    {
        // Stopping first removes the old listener, so two listeners never feed the same event.
        if (_isRunning)
            await StopAsync();

        if (!await _permissionsService.RequestLocationPermissionAsync())
            return;

        _isRunning = true;

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            var context = Platform.CurrentActivity;
            // Without a current activity nothing is registered and the method returns normally.
            if (context is null) return;

            _locationManager = (LocationManager)context.GetSystemService(Context.LocationService)!;
            if (_locationManager is null) return;

            _listener = new LocationListenerImpl(OnLocationReceived);
            // Converts seconds to milliseconds, e.g. 5 becomes 5000; the long literal keeps the
            // product in 64 bits.
            var interval = intervalSeconds * 1000L;

            // Each enabled provider gets the same listener, so GPS and network fixes interleave,
            // each throttled to moves of at least 2 meters; with neither enabled no updates
            // arrive.
            if (_locationManager.IsProviderEnabled(LocationManager.GpsProvider))
                _locationManager.RequestLocationUpdates(LocationManager.GpsProvider, interval, 2f, _listener, Looper.MainLooper!);
            if (_locationManager.IsProviderEnabled(LocationManager.NetworkProvider))
                _locationManager.RequestLocationUpdates(LocationManager.NetworkProvider, interval, 2f, _listener, Looper.MainLooper!);
        });
    }

    public async Task StopAsync()
    {
        _isRunning = false;

        // Removal runs on the main thread, where registration happened.
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            if (_locationManager is not null && _listener is not null)
                _locationManager.RemoveUpdates(_listener);
            
            _listener = null;
            _locationManager = null;
        });
    }

    private void OnLocationReceived(global::Android.Locations.Location location)
    {
        var accuracy = location.HasAccuracy ? (double?)location.Accuracy : null;
        // An accuracy of 30 matches and the fix is dropped; a null accuracy fails the pattern and
        // the fix passes.
        if (accuracy is > MaxAccuracyMeters) return;

        // Optional Android fields become null when their Has flag is false; Time is in Unix
        // milliseconds.
        var updatedLocation = new Microsoft.Maui.Devices.Sensors.Location
        {
            Latitude = location.Latitude,
            Longitude = location.Longitude,
            Accuracy = accuracy,
            Course = location.HasBearing ? (double?)location.Bearing : null,
            Speed = location.HasSpeed ? (double?)location.Speed : null,
            Altitude = location.HasAltitude ? (double?)location.Altitude : null,
            Timestamp = DateTimeOffset.FromUnixTimeMilliseconds(location.Time)
        };

        LastKnown = updatedLocation;
        LocationUpdated?.Invoke(this, updatedLocation);
    }

    /// <summary>
    /// Adapts the Java listener interface to a delegate; deriving from Java.Lang.Object lets
    /// LocationManager accept it. Provider and status callbacks are ignored.
    /// </summary>
    private sealed class LocationListenerImpl : Object, ILocationListener
    {
        private readonly Action<global::Android.Locations.Location> _onLocation;

        public LocationListenerImpl(Action<global::Android.Locations.Location> onLocation)
        {
            _onLocation = onLocation;
        }

        public void OnLocationChanged(global::Android.Locations.Location location) =>
            _onLocation(location);
        public void OnProviderDisabled(string provider) { }
        public void OnProviderEnabled(string provider) { }
        public void OnStatusChanged(string? provider, Availability status, Bundle? extras) { }
    }
    
}
