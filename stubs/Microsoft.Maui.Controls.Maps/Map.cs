// Stands in for Microsoft.Maui.Controls.Maps' Map and Polyline, and Microsoft.Maui.Maps' MapType and MapSpan (no drawing).
using Microsoft.Maui.Maps;

namespace Microsoft.Maui.Controls.Maps
{
    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty =
            BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);

        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        public MapType MapType { get => (MapType)GetValue(MapTypeProperty); set => SetValue(MapTypeProperty, value); }

        public bool IsShowingUser { get => (bool)GetValue(IsShowingUserProperty); set => SetValue(IsShowingUserProperty, value); }

        public MapSpan? VisibleRegion { get; private set; }

        /// <summary>
        /// Sets VisibleRegion at once and raises its change; in MAUI the region is reported back by
        /// the platform map after it has moved.
        /// </summary>
        public void MoveToRegion(MapSpan region)
        {
            VisibleRegion = region;
            OnPropertyChanged(nameof(VisibleRegion));
        }
    }

    public class Polyline
    {
        public Color? StrokeColor { get; set; }

        public float StrokeWidth { get; set; } = 1;

        public IList<Location> Geopath { get; } = new List<Location>();
    }
}

namespace Microsoft.Maui.Maps
{
    public enum MapType
    {
        Street,
        Satellite,
        Hybrid
    }

    public class MapSpan(Location center, double latitudeDegrees, double longitudeDegrees)
    {
        public Location Center { get; } = center;

        public double LatitudeDegrees { get; } = latitudeDegrees;

        public double LongitudeDegrees { get; } = longitudeDegrees;
    }
}
