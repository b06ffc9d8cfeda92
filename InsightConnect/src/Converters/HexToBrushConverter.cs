/*
 * Turns a colour string into a solid brush with Color.Parse. Any non-string value, null included,
 * gives a transparent brush.
 */
namespace InsightConnect.Converters;

public class HexToBrushConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object? parameter, System.Globalization.CultureInfo? culture)
    {
        return value is string hexColor ? new SolidColorBrush(Color.Parse(hexColor)) : (object)Brush.Transparent;
    }

    public object ConvertBack(object value, Type targetType, object? parameter, System.Globalization.CultureInfo? culture)
    {
        throw new NotImplementedException();
    }
}
