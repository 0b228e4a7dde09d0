/*
 * A MAUI map page view model that tracks one work-order ticket location. Setting LocationPK from
 * the navigation query loads that location's context, sets the title, starts the overlay download
 * and seeds the path from stored events. Once subscribed, event and geolocation handlers append
 * path points or move the live device pin, and every such change goes through
 * UpdateCameraPosition, which smooths the map bearing. Polylines and Pins are rebuilt from
 * EventLocations on each read. Display settings are read from Preferences in the constructor and
 * written back in the change hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Maps;
using Microsoft.Maui.Storage;
using TelviRia.Models.Domain;
using TelviRia.Models.Bradezo;
using TelviRia.Resources.Strings;
using TelviRia.Services.AccessToken;
using TelviRia.Services.AlertDialog;
using TelviRia.Services.Events;
using TelviRia.Services.Geolocation;
using TelviRia.Services.Storage;
using TelviRia.Services.WorkOrderQuery;

namespace TelviRia.ViewModels;

[QueryProperty(nameof(LocationPK), "locationPK")]
public partial class TrackPageViewModel : ObservableObject
{
    [ObservableProperty] private string _title;
    [ObservableProperty] private string _locationPK;
    [ObservableProperty] private CustomMapOverlay _overlay;
    [ObservableProperty] private bool _settingsVisible;
    [ObservableProperty] private bool _autoCenter;
    [ObservableProperty] private bool _autoRotate;
    /// <summary>
    /// Polylines and Pins are notified here because their getters read these values; in-place
    /// changes to EventLocations raise nothing, so the code that adds points notifies both itself.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Polylines), nameof(Pins))] private bool _pathVisible;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Polylines), nameof(Pins))] private MapType _mapType;
    [ObservableProperty] private double _overlayOpacity;
    [ObservableProperty] private MapCameraPosition _cameraPosition;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Polylines), nameof(Pins))] private List<Location> _eventLocations;

    private readonly IWorkOrderQueryService _workOrderQueryService;
    private readonly IAlertDialogService _alertDialogService;
    private readonly IStorageService _storageService;
    private readonly IEventsService _eventsService;
    private readonly IAccessTokenProvider _accessTokenProvider;
    private readonly IGeolocationService _geolocationService;
    private Location _deviceLocation;
    /// <summary>
    /// Null means there is no smoothing history, so the next course seeds it directly; it is
    /// cleared whenever AutoRotate is off or the current point has no course.
    /// </summary>
    private double? _smoothedBearing;

    private enum PreferencesKey
    {
        AutoCenter,
        AutoRotate,
        PathVisible,
        MapType,
        OverlayOpacity
    }

    private const double INITIAL_OVERLAY_OPACITY = 0.7;

    // Smoothing constants for GPS bearing updates
    private const double BEARING_SMOOTHING_ALPHA = 0.7; // Exponential moving average filter
    private const double MIN_SPEED_FOR_ROTATION_MPS = 1.0; // 1 m/s = 3.6 km/h — ignore rotation below this
    private const double MIN_ANGLE_DELTA_DEGREES = 2.0; // Ignore micro-noise below 2 degrees

    /// <summary>
    /// Only events of these two types add points to the path.
    /// </summary>
    private static readonly HashSet<string> TrackingEvents =
    [
        Event.TYPE_TRACKSITE,
        Event.TYPE_SMARTFLOW
    ];

    public TrackPageViewModel(
        IWorkOrderQueryService workOrderQueryService,
        IAlertDialogService alertDialogService,
        IStorageService storageService,
        IEventsService eventsService,
        IAccessTokenProvider accessTokenProvider,
        IGeolocationService geolocationService)
    {
        _workOrderQueryService = workOrderQueryService;
        _alertDialogService = alertDialogService;
        _storageService = storageService;
        _eventsService = eventsService;
        _accessTokenProvider = accessTokenProvider;
        _geolocationService = geolocationService;

        // Assigning the backing fields directly skips the generated setters, so no preference is
        // written back and no camera update runs during construction.
        _autoCenter = Preferences.Default.Get(PreferencesKey.AutoCenter.ToString(), true);
        _autoRotate = Preferences.Default.Get(PreferencesKey.AutoRotate.ToString(), false);
        _pathVisible = Preferences.Default.Get(PreferencesKey.PathVisible.ToString(), true);
        // MapType is stored as its integer value, matching what OnMapTypeChanged writes.
        _mapType = (MapType)Preferences.Default.Get(PreferencesKey.MapType.ToString(), 0);
        _overlayOpacity = Preferences.Default.Get(PreferencesKey.OverlayOpacity.ToString(), INITIAL_OVERLAY_OPACITY);
        _eventLocations = [];
    }

    /// <summary>
    /// Null until LocationPK is set; IsLocationEvent compares incoming events against it.
    /// </summary>
    private WorkOrderTicketLocation Location { get; set; }

    public void UpdateDeviceLocation(Location newLocation)
    {
        // Only LivePin is notified here; moving the camera is left to OnLocationUpdated.
        _deviceLocation = newLocation;
        OnPropertyChanged(nameof(LivePin));
    }

    public CustomPin LivePin
    {
        get
        {
            // A new pin is built on every read; there is none until the first device fix arrives,
            // and a missing course gives rotation 0.
            if (_deviceLocation == null)
                return null;

            return new CustomPin
            {
                Location = _deviceLocation,
                Rotation = (float)(_deviceLocation.Course ?? 0),
                IsFlat = true,
                Anchor = (0.5f, 0.5f),
                PinType = CustomPinType.GreenArrow
            };
        }
    }

    public List<Polyline> Polylines
    {
        get
        {
            // Returns null rather than an empty list while the path is hidden.
            if (!PathVisible)
                return null;

            Polyline polyline = new()
            {
                StrokeWidth = 2,
                StrokeColor = MapType == MapType.Street ? Colors.Blue : Colors.Yellow
            };

            // All points, in arrival order, form a single polyline.
            EventLocations.ForEach(polyline.Geopath.Add);
            return [polyline];
        }
    }

    public List<CustomPin> Pins
    {
        get
        {
            if (!PathVisible)
                return null;

            var pinColor = MapType == MapType.Street
                ? CustomPinType.Blue
                : CustomPinType.Yellow;

            // One pin per path point, each rotated by that event's own bearing.
            return EventLocations
                .Select(location => new CustomPin
                {
                    Location = location,
                    Rotation = (float)(location.Course ?? 0),
                    IsFlat = true,
                    Anchor = (0.5f, 0.5f),
                    PinType = pinColor
                })
                .ToList();
        }
    }

    public void SubscribeEventListener()
    {
        _eventsService.EventFired += OnEventFired;
        _geolocationService.LocationUpdated += OnLocationUpdated;
    }

    public void UnsubscribeEventListener()
    {
        _eventsService.EventFired -= OnEventFired;
        _geolocationService.LocationUpdated -= OnLocationUpdated;
    }

    private void OnLocationUpdated(object sender, Location location)
    {
        // The geolocation event may be raised off the UI thread; the pin and camera updates raise
        // bound property changes, so they are posted to the main thread.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            UpdateDeviceLocation(location);
            UpdateCameraPosition();
        });
    }

    private void OnEventFired(object sender, Event evt)
    {
        if (!IsLocationEvent(evt))
            return;

        Location location = GetLocationFromEvent(evt);
        if (location != null)
        {
            // The list is changed in place, so Polylines and Pins must be notified explicitly to
            // redraw.
            EventLocations.Add(location);
            OnPropertyChanged(nameof(Polylines));
            OnPropertyChanged(nameof(Pins));
            UpdateCameraPosition();
        }
    }

    private void PopulatePath()
    {
        var events = _storageService.Events;
        var locations = events?
            .Where(IsLocationEvent)
            .Select(GetLocationFromEvent)
            .OfType<Location>()
            .ToList();

        // Stored events with no usable coordinates were dropped by OfType, so an all-empty result
        // leaves the path and camera untouched.
        if (locations?.Count > 0)
        {
            EventLocations.AddRange(locations);
            OnPropertyChanged(nameof(Polylines));
            OnPropertyChanged(nameof(Pins));
            UpdateCameraPosition();
        }
    }

    private bool IsLocationEvent(Event evt)
    {
        return evt.WorkOrderTicketLocationPK == Location?.WorkOrderTicketLocationPk
               && TrackingEvents.Contains(evt.EventTypePK);
    }

    private Location GetLocationFromEvent(Event evt)
    {
        // An event missing either coordinate yields null, which callers skip.
        if (!evt.Latitude.HasValue || !evt.Longitude.HasValue)
            return null;

        return new Location
        {
            Latitude = evt.Latitude.Value,
            Longitude = evt.Longitude.Value,
            Accuracy = evt.Accuracy,
            Course = evt.Bearing,
            Speed = evt.Speed
        };
    }

    /// <summary>
    /// OnLocationPKChanged does not await this, so PopulatePath runs while the download is pending
    /// and Overlay is set only when it finishes.
    /// </summary>
    private async void LoadOverlay(WorkOrderTicketLocation location)
    {
        // If any link, file name or bound is missing, no overlay is shown and no error is
        // reported.
        if (location.MobileLink == null || location.FileName == null
            || location.SouthWestLatitude == null || location.SouthWestLongitude == null
            || location.NorthEastLatitude == null || location.NorthEastLongitude == null)
        {
            return;
        }

        var bounds = (
            new Location(location.SouthWestLatitude.Value, location.SouthWestLongitude.Value),
            new Location(location.NorthEastLatitude.Value, location.NorthEastLongitude.Value)
        );

        try
        {
            // The URL is a plain concatenation, so MobileLink has to end with its own separator.
            string url = location.MobileLink + location.FileName;
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
            var imageBytes = await http.GetByteArrayAsync(url);

            // The factory wraps the same byte array in a new stream on each call, so the image can
            // be loaded more than once.
            ImageSource image = ImageSource.FromStream(() => new System.IO.MemoryStream(imageBytes));

            Overlay = new CustomMapOverlay
            {
                Image = image,
                Bounds = bounds
            };
        }
        catch (Exception ex)
        {
            // Download failures, including the 15-second timeout, are shown as a dialog with the
            // exception message appended.
            await _alertDialogService.ShowErrorDialogAsync(AppResources.ErrorDownloadOverlay + "\n\n" + ex.Message, ex);
        }
    }

    private void UpdateCameraPosition()
    {
        // The device fix takes precedence; without one, the camera follows the latest event point.
        Location current = _deviceLocation ?? EventLocations.LastOrDefault();
        if (current == null)
            return;

        // Ignore micro-course updates while stationary to avoid map jitter.
        if (AutoRotate && current.Course.HasValue)
        {
            double targetBearing = current.Course.Value;

            if (!_smoothedBearing.HasValue)
            {
                _smoothedBearing = NormalizeAngle(targetBearing);
            }
            else
            {
                // Example: smoothed 350, target 10 gives a delta of +20, a step of 0.7 × 20 = 14,
                // and 364 normalized to 4, so the turn crosses north instead of swinging back
                // through 180.
                double delta = ShortestAngleDelta(_smoothedBearing.Value, targetBearing);

                bool isMovingFastEnough = current.Speed is >= MIN_SPEED_FOR_ROTATION_MPS;
                bool hasMeaningfulTurn = Math.Abs(delta) >= MIN_ANGLE_DELTA_DEGREES;

                // A null speed fails the pattern test, so a stationary or speedless fix updates
                // the bearing only on a turn of at least 2 degrees.
                if (isMovingFastEnough || hasMeaningfulTurn)
                {
                    double smoothedDelta = BEARING_SMOOTHING_ALPHA * delta;
                    double nextBearing = _smoothedBearing.Value + smoothedDelta;
                    _smoothedBearing = NormalizeAngle(nextBearing);
                }
            }
        }
        else
        {
            _smoothedBearing = null;
        }

        // With AutoRotate on, _smoothedBearing is null only when current has no course, so the
        // fallback also yields null.
        double? bearing = AutoRotate
            ? (_smoothedBearing ?? current.Course)
            : null;

        CameraPosition = new MapCameraPosition(
            AutoCenter ? current : null,
            bearing,
            CameraPosition is null ? 19 : null,
            tilt: 0
        );
    }

    private static double NormalizeAngle(double angle)
    {
        // The % operator keeps the sign of the dividend, so -30 becomes 330 and 725 becomes 5; the
        // result lies in [0, 360).
        double normalized = angle % 360;
        if (normalized < 0)
            normalized += 360;
        return normalized;
    }

    private static double ShortestAngleDelta(double from, double to)
    {
        // The result lies in (-180, 180]; for example, from 10 to 350 gives 340 - 360 = -20.
        double delta = NormalizeAngle(to) - NormalizeAngle(from);
        if (delta > 180)
            delta -= 360;
        if (delta <= -180)
            delta += 360;
        return delta;
    }

    /// <summary>
    /// Exposes the map type as an int; the setter goes through MapType, so its change hook still
    /// persists the value.
    /// </summary>
    public int MapTypeIndex
    {
        get => (int)MapType;
        set => MapType = (MapType)value;
    }

    partial void OnLocationPKChanged(string oldValue, string newValue)
    {
        // Location must be assigned before PopulatePath, because IsLocationEvent filters stored
        // events against it.
        var context = _workOrderQueryService.GetLocationContext(newValue);
        Location = context.Location;
        Title = Location.GetLocationDescription(context.Ticket.WorkTypePk);
        LoadOverlay(context.Location);
        PopulatePath();
    }

    partial void OnAutoCenterChanged(bool value)
    {
        Preferences.Default.Set(PreferencesKey.AutoCenter.ToString(), value);
        // Toggling re-applies the camera at once instead of waiting for the next location.
        UpdateCameraPosition();
    }

    partial void OnAutoRotateChanged(bool value)
    {
        Preferences.Default.Set(PreferencesKey.AutoRotate.ToString(), value);
        // Dropping the history means that re-enabling rotation starts from the current course, not
        // from a stale bearing.
        if (!value)
            _smoothedBearing = null;
        UpdateCameraPosition();
    }

    partial void OnPathVisibleChanged(bool value)
    {
        // Only persists the setting; the redraw comes from the Polylines and Pins notifications.
        Preferences.Default.Set(PreferencesKey.PathVisible.ToString(), value);
    }

    partial void OnMapTypeChanged(MapType value)
    {
        Preferences.Default.Set(PreferencesKey.MapType.ToString(), (int)value);
        // Bindings on MapTypeIndex must be told too, because it has no backing field of its own.
        OnPropertyChanged(nameof(MapTypeIndex));
    }

    /// <summary>
    /// Opacity is saved only when this command runs, not on every change of OverlayOpacity.
    /// </summary>
    [RelayCommand]
    private void OverlayOpacityChanged()
    {
        Preferences.Default.Set(PreferencesKey.OverlayOpacity.ToString(), OverlayOpacity);
    }

    [RelayCommand]
    private void ToggleSettings()
    {
        SettingsVisible = !SettingsVisible;
    }
}
