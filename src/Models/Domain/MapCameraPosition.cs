namespace TelviRia.Models.Domain;

/// <summary>
/// Camera move for the map; a null member keeps the map's current value.
/// </summary>
public class MapCameraPosition(Location? center, double? bearing, float? zoom, float? tilt)
{
    public Location? Center { get; } = center;
    public double? Bearing { get; } = bearing;
    public float? Zoom { get; } = zoom;
    public float? Tilt { get; } = tilt;
}
