// Stands in for CommunityToolkit.Maui's IsStringNotNullOrEmptyConverter.
using System.Globalization;

namespace CommunityToolkit.Maui.Converters;

public class IsStringNotNullOrEmptyConverter : IValueConverter
{
    /// <summary>
    /// A value that is not a string gives false in this stub, unlike the toolkit's converter, which
    /// throws ArgumentException for it.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        !string.IsNullOrEmpty(value as string);

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
