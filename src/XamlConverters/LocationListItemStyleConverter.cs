/*
 * Turns a LocationListItemStyleKey into the application resource Style of the same name, marking
 * items for irrigation, endangered, or both. Unlike the label converter, it has no fallback: any
 * other key or value gives null, so unmarked items get no style from this binding.
 */
namespace TelviRia.XamlConverters;

public class LocationListItemStyleConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        if (value is LocationListItemStyleKey styleKey)
        {
            return styleKey switch
            {
                LocationListItemStyleKey.Irrigation => Microsoft.Maui.Controls.Application.Current?.Resources["Irrigation"] as Microsoft.Maui.Controls.Style,
                LocationListItemStyleKey.Endangered => Microsoft.Maui.Controls.Application.Current?.Resources["Endangered"] as Microsoft.Maui.Controls.Style,
                LocationListItemStyleKey.IrrigationEndangered => Microsoft.Maui.Controls.Application.Current?.Resources["IrrigationEndangered"] as Microsoft.Maui.Controls.Style,
                _ => null
            };
        }

        // A null or non-key value, such as an unset binding source, takes this path.
        return null;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        // Styles flow only from key to view, so converting back is unsupported and throws.
        throw new NotSupportedException();
    }
}
