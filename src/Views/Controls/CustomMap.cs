/*
 * Extends the MAUI map with bindable properties for custom pins, a live pin, polylines, an overlay
 * and its opacity, a focused region and a camera position. Each CLR property only wraps GetValue
 * and SetValue, so reading and drawing them is left to the platform handler.
 */
using Microsoft.Maui.Controls.Maps;
using TelviRia.Models.Domain;

namespace TelviRia.Views.Controls;

/// <summary>
/// Map with the custom pins, live pin, paths, ground overlay, focused region and camera that the
/// platform handler draws.
/// </summary>
public class CustomMap : Microsoft.Maui.Controls.Maps.Map
{
    public static readonly BindableProperty PinsProperty =
        BindableProperty.Create(nameof(Pins), typeof(IList<CustomPin>), typeof(CustomMap));

    public static readonly BindableProperty LivePinProperty =
        BindableProperty.Create(nameof(LivePin), typeof(CustomPin), typeof(CustomMap));

    public static readonly BindableProperty PolylinesProperty =
        BindableProperty.Create(nameof(Polylines), typeof(IList<Polyline>), typeof(CustomMap));

    public static readonly BindableProperty OverlayProperty =
        BindableProperty.Create(nameof(Overlay), typeof(CustomMapOverlay), typeof(CustomMap));

    /// <summary>
    /// No default values are given, so every property here starts as null.
    /// </summary>
    public static readonly BindableProperty OverlayOpacityProperty =
        BindableProperty.Create(nameof(OverlayOpacity), typeof(double?), typeof(CustomMap));

    /// <summary>
    /// The region is a nullable pair of south-west and north-east corners.
    /// </summary>
    public static readonly BindableProperty FocusedRegionProperty =
        BindableProperty.Create(nameof(FocusedRegion), typeof((Location SouthWest, Location NorthEast)?), typeof(CustomMap));

    /// <summary>
    /// Two-way by default, so a camera value the handler writes back reaches the bound source
    /// without the binding having to ask for it.
    /// </summary>
    public static readonly BindableProperty CameraPositionProperty =
        BindableProperty.Create(nameof(CameraPosition), typeof(MapCameraPosition), typeof(CustomMap),
            defaultBindingMode: BindingMode.TwoWay);

    public IList<CustomPin>? Pins
    {
        get => (IList<CustomPin>?)GetValue(PinsProperty);
        set => SetValue(PinsProperty, value);
    }

    public CustomPin? LivePin
    {
        get => (CustomPin?)GetValue(LivePinProperty);
        set => SetValue(LivePinProperty, value);
    }

    public IList<Polyline>? Polylines
    {
        get => (IList<Polyline>?)GetValue(PolylinesProperty);
        set => SetValue(PolylinesProperty, value);
    }

    public CustomMapOverlay? Overlay
    {
        get => (CustomMapOverlay?)GetValue(OverlayProperty);
        set => SetValue(OverlayProperty, value);
    }

    public double? OverlayOpacity
    {
        get => (double?)GetValue(OverlayOpacityProperty);
        set => SetValue(OverlayOpacityProperty, value);
    }

    public (Location SouthWest, Location NorthEast)? FocusedRegion
    {
        get => ((Location SouthWest, Location NorthEast)?)GetValue(FocusedRegionProperty);
        set => SetValue(FocusedRegionProperty, value);
    }

    public MapCameraPosition? CameraPosition
    {
        get => (MapCameraPosition?)GetValue(CameraPositionProperty);
        set => SetValue(CameraPositionProperty, value);
    }
}
