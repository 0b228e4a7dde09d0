/*
 * Code-behind for a XAML vertical stack layout; it only loads the markup.
 */
namespace TelviRia.Views.Layouts;

public partial class LocationListItem : VerticalStackLayout
{
    public LocationListItem()
    {
        InitializeComponent();
    }
}
