using System.Globalization;
using CommunityToolkit.Maui.Converters;

namespace InsightConnect.Converters;

/// <summary>
/// Converter to convert a string that represents a hex color to a Color.
/// </summary>
internal class StringHexToColorConverter : IValueConverter
{
    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is string stringHex)
        {
            // Color.Parse is used here, so a malformed hex string is not mapped to the transparent
            // fallback.
            return Color.Parse(stringHex);
        }

        return Colors.Transparent;
    }

    /// <inheritdoc />
    public object ConvertBack(
        object value,
        System.Type targetType,
        object parameter,
        System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
