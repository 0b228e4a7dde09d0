/*
 * Maps a LabelStyleKey binding value to a Style of the same name in the running application's
 * resources. The Success, Warning and Error keys each select their own style. Any other key falls
 * back to the "Label" style. The result is null when Application.Current is null or the resource
 * is not a Style.
 */
namespace TelviRia.XamlConverters;

public class LabelStyleConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        if (value is LabelStyleKey styleKey)
        {
            return styleKey switch
            {
                LabelStyleKey.Success => Microsoft.Maui.Controls.Application.Current?.Resources["Success"] as Microsoft.Maui.Controls.Style,
                LabelStyleKey.Warning => Microsoft.Maui.Controls.Application.Current?.Resources["Warning"] as Microsoft.Maui.Controls.Style,
                LabelStyleKey.Error => Microsoft.Maui.Controls.Application.Current?.Resources["Error"] as Microsoft.Maui.Controls.Style,
                _ => (Microsoft.Maui.Controls.Application.Current?.Resources["Label"] as Microsoft.Maui.Controls.Style)
            };
        }

        // A null or non-LabelStyleKey value also gets the plain "Label" style, so the label always
        // has a default.
        return Microsoft.Maui.Controls.Application.Current?.Resources["Label"] as Microsoft.Maui.Controls.Style;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        // Only source-to-target conversion is supported; a binding that pushes values back throws
        // here.
        throw new NotSupportedException();
    }
    
}
