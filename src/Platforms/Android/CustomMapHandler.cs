/*
 * Mirrors a CustomMap's ground overlay, polylines, pins, live-tracking pin, focused region and
 * camera onto an Android Google Map. Each property change goes through the mapper to a static Map
 * method. Every such method returns early until the GoogleMap arrives through the asynchronous
 * ready callback, which then replays all of these properties once. The handler keeps the native
 * markers, polylines, overlay and icon descriptors in fields so later updates can change or remove
 * them, and DisconnectHandler tears them down. Pins are drawn incrementally: only items past the
 * previously rendered count are added, unless the collection instance changes or shrinks.
 */
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Graphics.Drawables;
using Java.Lang;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Maps;
using Microsoft.Maui.Maps.Handlers;
using Microsoft.Maui.Platform;
using TelviRia.Models.Domain;
using TelviRia.Views.Controls;

namespace TelviRia.Platforms.Android
{
    public class CustomMapHandler : MapHandler
    {
        /// <summary>
        /// Chained to MapHandler.Mapper so the base map properties stay mapped. The entries here
        /// are consulted first for their keys, including Pins, which the base mapper also handles.
        /// </summary>
        public static new readonly IPropertyMapper<CustomMap, CustomMapHandler> Mapper
            = new PropertyMapper<CustomMap, CustomMapHandler>(MapHandler.Mapper)
            {
                [nameof(CustomMap.Overlay)] = MapOverlay,
                [nameof(CustomMap.OverlayOpacity)] = MapOverlayOpacity,
                [nameof(CustomMap.Polylines)] = MapPolylines,
                [nameof(CustomMap.Pins)] = MapPins,
                [nameof(CustomMap.LivePin)] = MapLivePin,
                [nameof(CustomMap.FocusedRegion)] = MapFocusedRegion,
                [nameof(CustomMap.CameraPosition)] = MapCameraPosition,
            };

        /// <summary>
        /// Null until OnMapReady supplies the map and again after disconnect. Every mapper checks
        /// it, so property changes made before the map is ready are picked up only by the replay in
        /// OnMapReady.
        /// </summary>
        private GoogleMap? _googleMap;
        private GroundOverlay? _groundOverlay;
        /// <summary>
        /// Descriptor currently shown by the ground overlay. AddOrUpdateOverlay replaces it and
        /// disposes the previous one only after the overlay has switched images.
        /// </summary>
        private BitmapDescriptor? _overlayDescriptor;
        private Marker? _liveMarker;
        /// <summary>
        /// Keyed by drawable resource name and kept until disconnect. Only successful lookups are
        /// stored, so a missing resource is looked up again on every call.
        /// </summary>
        private readonly Dictionary<string, BitmapDescriptor> _iconCache = [];
        /// <summary>
        /// Keyed by the native marker id so OnMarkerClick can find the pin's command. The live
        /// marker is not stored here, so ClearPins leaves it in place.
        /// </summary>
        private readonly Dictionary<string, (Marker Marker, CustomPin Pin)> _markerMap = [];
        private readonly List<Polyline> _polylines = [];
        /// <summary>
        /// Together with _renderedPins, records which collection instance and how many of its items
        /// are already on the map. MapPins uses this to decide between appending and rebuilding.
        /// </summary>
        private int _renderedPinCount;
        private IList<CustomPin>? _renderedPins;

        public CustomMapHandler() : base(Mapper) { }

        protected override void ConnectHandler(MapView platformView)
        {
            base.ConnectHandler(platformView);
            // The GoogleMap is delivered later through the callback, so nothing can be drawn at
            // this point.
            platformView.GetMapAsync(new MapReadyCallback(this));
        }

        protected override void DisconnectHandler(MapView platformView)
        {
            // Unsubscribe before dropping the map reference so the native map does not keep
            // calling into a disconnected handler.
            if (_googleMap is not null)
                _googleMap.MarkerClick -= OnMarkerClick;

            ClearPins();
            _liveMarker?.Remove();
            _liveMarker = null;
            // Reset so that after a reconnect the first MapPins call draws every pin again instead
            // of skipping the first ones.
            _renderedPinCount = 0;

            ClearPolylines();
            _iconCache.Clear();

            _groundOverlay?.Remove();
            _groundOverlay = null;

            _overlayDescriptor?.Dispose();
            _overlayDescriptor = null;

            _googleMap = null;
            base.DisconnectHandler(platformView);
        }

        // --- Property mappers ---

        private static void MapPins(IMapHandler handler, IMap map)
        {
            if (handler is not CustomMapHandler mauiMap || mauiMap.VirtualView is not CustomMap customMap)
                return;

            if (mauiMap._googleMap is null)
                return;

            var pins = customMap.Pins;
            if (pins is null || pins.Count == 0)
            {
                mauiMap.ClearPins();
                mauiMap._renderedPinCount = 0;
                return;
            }

            // If the collection was replaced or reset (shrank), recreate completely
            if (!ReferenceEquals(pins, mauiMap._renderedPins) || pins.Count < mauiMap._renderedPinCount)
            {
                // Example: 3 pins were rendered and the same list now holds 5, so only indexes 3
                // and 4 are added below. If it holds 2, or a different list is assigned,
                // everything is cleared and the count restarts at 0. A pin replaced in place
                // without a count change is not redrawn.
                mauiMap.ClearPins();
                mauiMap._renderedPinCount = 0;
            }

            // Add only the new pins
            mauiMap.AddPins(customMap, mauiMap._renderedPinCount);
            mauiMap._renderedPinCount = pins.Count;
            // Stored by reference so the next call can tell a mutated list from a newly assigned
            // one.
            mauiMap._renderedPins = pins;
        }

        private static void MapLivePin(IMapHandler handler, IMap map)
        {
            if (handler is not CustomMapHandler mauiMap || mauiMap.VirtualView is not CustomMap customMap)
                return;

            if (mauiMap._googleMap is null)
                return;

            var livePin = customMap.LivePin;
            if (livePin is null)
            {
                // Remove the marker when live pin is cleared
                mauiMap._liveMarker?.Remove();
                mauiMap._liveMarker = null;
                return;
            }

            var position = new LatLng(livePin.Location.Latitude, livePin.Location.Longitude);

            // The marker is built once. Later calls only move and rotate it, so a new icon, anchor
            // or flat setting takes effect only after LivePin is set to null and back.
            if (mauiMap._liveMarker is null)
            {
                // Create a new marker for live tracking
                var options = new MarkerOptions()
                    .SetPosition(position)
                    .SetRotation(livePin.Rotation ?? 0)
                    .Flat(livePin.IsFlat ?? false);

                var iconBitmap = mauiMap.GetIcon(livePin.ResourcePath);
                if (iconBitmap is not null)
                    options.SetIcon(iconBitmap);

                if (livePin.Anchor.HasValue)
                    options.Anchor(livePin.Anchor.Value.U, livePin.Anchor.Value.V);

                mauiMap._liveMarker = mauiMap._googleMap.AddMarker(options);

                // Live marker should be on top
                if (mauiMap._liveMarker is not null)
                    mauiMap._liveMarker.ZIndex = 1;
            }
            else
            {
                // Update position and rotation of existing marker
                mauiMap._liveMarker.Position = position;
                // A null rotation resets the marker to 0 rather than keeping its current heading.
                mauiMap._liveMarker.Rotation = livePin.Rotation ?? 0;
            }
        }

        /// <summary>
        /// Appends markers for pins from startIndex onward; a startIndex at or past the end adds
        /// nothing. Each created marker is recorded with its pin for click handling and clearing.
        /// </summary>
        private void AddPins(CustomMap map, int startIndex = 0)
        {
            if (map.Pins is null || _googleMap is null)
                return;

            var newPins = map.Pins.Skip(startIndex);
            foreach (var pin in newPins)
            {
                var options = new MarkerOptions()
                    .SetTitle(pin.Label)
                    .SetSnippet(pin.Address)
                    .SetIcon(GetIcon(pin.ResourcePath))
                    .SetRotation(pin.Rotation ?? 0)
                    .Flat(pin.IsFlat ?? false)
                    .SetPosition(new LatLng(pin.Location.Latitude, pin.Location.Longitude));

                if (pin.Anchor.HasValue)
                    options.Anchor(pin.Anchor.Value.U, pin.Anchor.Value.V);

                var marker = _googleMap.AddMarker(options);
                if (marker is not null)
                    _markerMap[marker.Id] = (marker, pin);
            }
        }

        private void ClearPins()
        {
            foreach (var entry in _markerMap.Values)
                entry.Marker.Remove();
            _markerMap.Clear();
        }

        /// <summary>
        /// Resolves a drawable by name through GetIdentifier, decodes it, converts it to a map
        /// descriptor and caches the result. A blank name, an unknown resource or an undecodable
        /// image yields null and is not cached.
        /// </summary>
        private BitmapDescriptor? GetIcon(string? resourceName)
        {
            if (string.IsNullOrWhiteSpace(resourceName))
                return null;

            if (_iconCache.TryGetValue(resourceName, out var cached))
                return cached;

            var resourceId = Context?.Resources?.GetIdentifier(resourceName, "drawable", Context.PackageName);
            if (resourceId is null or 0)
                return null;

            var bitmap = BitmapFactory.DecodeResource(Context?.Resources, resourceId.Value);
            if (bitmap is null)
                return null;

            var descriptor = BitmapDescriptorFactory.FromBitmap(bitmap);
            // The descriptor is built from the bitmap, so the decoded bitmap's memory is released
            // right away.
            bitmap.Recycle();
            bitmap.Dispose();
            _iconCache[resourceName] = descriptor;
            return descriptor;
        }

        /// <summary>
        /// Shows the info window explicitly and runs the pin's OnClicked command when the marker
        /// belongs to a regular pin. The live marker has no entry in _markerMap, so it only shows
        /// its window.
        /// </summary>
        private void OnMarkerClick(object? sender, GoogleMap.MarkerClickEventArgs args)
        {
            args.Marker.ShowInfoWindow();
            if (_markerMap.TryGetValue(args.Marker.Id, out var entry))
                entry.Pin.OnClicked?.Execute(null);
            // Marking the event handled skips the map's default click behaviour, such as moving
            // the camera to the marker.
            args.Handled = true;
        }

        /// <summary>
        /// Runs as async void from the mapper, so every exception is caught here; a failure leaves
        /// the previous overlay as it was.
        /// </summary>
        private static async void MapOverlay(IMapHandler handler, IMap map)
        {
            try
            {
                if (handler is not CustomMapHandler mauiMap)
                    return;

                if (mauiMap.VirtualView is not CustomMap customMap)
                    return;

                if (mauiMap._googleMap is null)
                    return;

                var customMapOverlay = customMap.Overlay;
                if (customMapOverlay is null)
                {
                    mauiMap._groundOverlay?.Remove();
                    mauiMap._groundOverlay = null;
                    return;
                }

                if (await mauiMap.GetBitmapFromImageSourceAsync(customMapOverlay.Image) is not Bitmap bitmap)
                    return;

                // Loading the image awaits, and the map may have disconnected or the Overlay
                // property may have changed meanwhile. Drawing is skipped unless the same overlay
                // is still current.
                if (mauiMap._googleMap is null || customMap.Overlay != customMapOverlay)
                    return;

                if (bitmap is not null)
                    mauiMap.AddOrUpdateOverlay(bitmap, customMap.OverlayOpacity, customMapOverlay.Bounds);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Only results whose platform drawable is a BitmapDrawable give a bitmap. Any other
        /// drawable type, a missing MauiContext or a load error returns null.
        /// </summary>
        private async Task<Bitmap?> GetBitmapFromImageSourceAsync(ImageSource imageSource)
        {
            if (imageSource is null || MauiContext is null)
                return null;

            try
            {
                var imageResult = await imageSource.GetPlatformImageAsync(MauiContext);
                if (imageResult?.Value is BitmapDrawable bitmapDrawable)
                    return bitmapDrawable.Bitmap;
            }
            catch (System.Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Reuses the existing ground overlay when there is one, updating its image and bounds
        /// instead of adding a second overlay. Opacity is reapplied on each update.
        /// </summary>
        private void AddOrUpdateOverlay(Bitmap bitmap, double? opacity, (Location SouthWest, Location NorthEast) bounds)
        {
            if (_googleMap is null)
                return;

            var oldDescriptor = _overlayDescriptor;
            _overlayDescriptor = BitmapDescriptorFactory.FromBitmap(bitmap);
            var bitmapBounds = new LatLngBounds(
                new LatLng(bounds.SouthWest.Latitude, bounds.SouthWest.Longitude),
                new LatLng(bounds.NorthEast.Latitude, bounds.NorthEast.Longitude));

            if (_groundOverlay is not null)
            {
                _groundOverlay.SetImage(_overlayDescriptor);
                _groundOverlay.SetPositionFromBounds(bitmapBounds);
            }
            else
            {
                var options = new GroundOverlayOptions()
                    .InvokeImage(_overlayDescriptor)
                    .PositionFromBounds(bitmapBounds);
                _groundOverlay = _googleMap.AddGroundOverlay(options);
            }

            if (_groundOverlay is not null)
                _groundOverlay.Transparency = GetTransparency(opacity);

            // Disposed last, after the overlay no longer shows the old descriptor.
            oldDescriptor?.Dispose();
        }

        private static void MapOverlayOpacity(IMapHandler handler, IMap map)
        {
            if (handler is not CustomMapHandler mauiMap)
                return;

            if (mauiMap.VirtualView is not CustomMap customMap)
                return;

            if (mauiMap._googleMap is null)
                return;

            if (mauiMap._groundOverlay is not null)
                mauiMap._groundOverlay.Transparency = GetTransparency(customMap.OverlayOpacity);
        }

        /// <summary>
        /// Converts the CustomMap's opacity into the map's transparency, where 0 is fully opaque.
        /// Example: opacity 0.8 gives 1 - 0.8 = 0.2, and a null opacity is treated as 1.0, giving
        /// 0.
        /// </summary>
        private static float GetTransparency(double? transparency)
        {
            var value = transparency ?? 1.0;
            return 1f - (float)value;
        }

        private static void MapFocusedRegion(IMapHandler handler, IMap map)
        {
            if (handler is not CustomMapHandler mauiMap)
                return;

            if (mauiMap.VirtualView is not CustomMap customMap)
                return;

            if (mauiMap._googleMap is null)
                return;

            // A null region leaves the camera where it is.
            if (customMap.FocusedRegion is null)
                return;

            var focusedRegion = customMap.FocusedRegion.Value;
            mauiMap.MoveToBoundsInternal(focusedRegion);
        }

        private void MoveToBoundsInternal((Location SouthWest, Location NorthEast) bounds)
        {
            if (bounds.SouthWest is null || bounds.NorthEast is null)
                return;

            var bitmapBounds = new LatLngBounds(
                new LatLng(bounds.SouthWest.Latitude, bounds.SouthWest.Longitude),
                new LatLng(bounds.NorthEast.Latitude, bounds.NorthEast.Longitude));

            // The padding of 100 pixels keeps the region's edges inside the visible map area.
            var cameraUpdate = CameraUpdateFactory.NewLatLngBounds(bitmapBounds, 100);
            _googleMap?.AnimateCamera(cameraUpdate);
        }

        /// <summary>
        /// Rebuilds from scratch on every change: all existing lines are removed, then every
        /// polyline in the collection is added again.
        /// </summary>
        private static void MapPolylines(IMapHandler handler, IMap map)
        {
            if (handler is not CustomMapHandler mauiMap)
                return;

            if (mauiMap.VirtualView is not CustomMap customMap)
                return;

            if (mauiMap._googleMap is null)
                return;

            mauiMap.ClearPolylines();
            mauiMap.AddPolylines(customMap);
        }

        private void ClearPolylines()
        {
            _polylines.ForEach(p => p.Remove());
            _polylines.Clear();
        }

        private void AddPolylines(CustomMap map)
        {
            if (map.Polylines is null || _googleMap is null)
                return;

            foreach (var polyline in map.Polylines)
            {
                // A line needs at least two points, so shorter or missing geopaths are skipped.
                if (polyline.Geopath is null || polyline.Geopath.Count < 2)
                    continue;

                var color = polyline.StrokeColor ?? Microsoft.Maui.Graphics.Colors.Blue;
                var options = new PolylineOptions()
                    .InvokeWidth(polyline.StrokeWidth)
                    .InvokeColor(color.ToPlatform().ToArgb())
                    .Geodesic(true);

                foreach (var location in polyline.Geopath)
                    options.Add(new LatLng(location.Latitude, location.Longitude));

                var googlePolyline = _googleMap.AddPolyline(options);
                _polylines.Add(googlePolyline);
            }
        }

        private static void MapCameraPosition(IMapHandler handler, IMap map)
        {
            if (handler is not CustomMapHandler mauiMap)
                return;

            if (mauiMap.VirtualView is not CustomMap customMap)
                return;

            if (mauiMap._googleMap is null)
                return;

            if (customMap.CameraPosition is null)
                return;

            // Each null field of the snapshot keeps the map's current value. Example: a snapshot
            // with only Zoom set to 15 animates to zoom 15 and keeps the current target, bearing
            // and tilt.
            var cameraSnapshot = customMap.CameraPosition;
            var camera = mauiMap._googleMap.CameraPosition;
            var target = cameraSnapshot.Center is not null
                ? new LatLng(cameraSnapshot.Center.Latitude, cameraSnapshot.Center.Longitude)
                : camera.Target;
            var bearing = (float)(cameraSnapshot.Bearing ?? camera.Bearing);
            var zoom = cameraSnapshot.Zoom ?? camera.Zoom;
            var tilt = cameraSnapshot.Tilt ?? camera.Tilt;

            var cameraPosition = new CameraPosition.Builder()
                .Target(target)
                .Bearing(bearing)
                .Zoom(zoom)
                .Tilt(tilt)
                .Build();

            var cameraUpdate = CameraUpdateFactory.NewCameraPosition(cameraPosition);
            mauiMap._googleMap.AnimateCamera(cameraUpdate);
        }

        // IOnMapReadyCallback implementation
        private class MapReadyCallback : Java.Lang.Object, IOnMapReadyCallback
        {
            /// <summary>
            /// Weak, so a callback that outlives its handler does not keep it alive; OnMapReady
            /// then does nothing.
            /// </summary>
            private readonly WeakReference<CustomMapHandler> _handler;

            public MapReadyCallback(CustomMapHandler handler)
            {
                _handler = new WeakReference<CustomMapHandler>(handler);
            }

            public void OnMapReady(GoogleMap googleMap)
            {
                if (!_handler.TryGetTarget(out var mauiMap))
                    return;

                mauiMap._googleMap = googleMap;
                // Subscribed here because the map object first exists at this point;
                // DisconnectHandler removes this subscription.
                googleMap.MarkerClick += mauiMap.OnMarkerClick;

                // Apply all properties after map is ready
                mauiMap.UpdateValue(nameof(CustomMap.Overlay));
                // Each UpdateValue reruns a mapper that returned early while _googleMap was null.
                // The overlay and polylines come first, the pins next, and the two camera moves
                // last.
                mauiMap.UpdateValue(nameof(CustomMap.OverlayOpacity));
                mauiMap.UpdateValue(nameof(CustomMap.Polylines));
                mauiMap.UpdateValue(nameof(CustomMap.Pins));
                mauiMap.UpdateValue(nameof(CustomMap.LivePin));
                mauiMap.UpdateValue(nameof(CustomMap.FocusedRegion));
                mauiMap.UpdateValue(nameof(CustomMap.CameraPosition));
            }
        }
    }
}
