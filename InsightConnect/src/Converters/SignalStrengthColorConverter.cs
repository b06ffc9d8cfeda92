/*
 * Colours a signal strength given as a double. A value of -60 or above is green, anything below
 * -60 down to -70 inclusive is orange, and anything lower gets the Primary resource colour held in
 * _red. A non-double value also gets _red.
 */
namespace InsightConnect.Converters;

internal class SignalStrengthColorConverter : IValueConverter
{
    private readonly Color _green;
    private readonly Color _orange;
    private readonly Color _red;

    public SignalStrengthColorConverter()
    {
        Application.Current.Resources.TryGetValue("Green", out var green);
        Application.Current.Resources.TryGetValue("Orange", out var orange);
        Application.Current.Resources.TryGetValue("Primary", out var primary);

        _green = green as Color;
        _orange = orange as Color;
        _red = primary as Color;
    }

    public object Convert(object value, Type targetType, object? parameter, System.Globalization.CultureInfo? culture)
    {
        if (value is double signalStrength)
        {
            // Example: -65 fails this test and passes the next, giving orange. -71 fails both and
            // falls through to red, and so does NaN. A boxed int does not match the double pattern
            // either.
            if (signalStrength >= -60)
            {
                return _green;
            }
            else if (signalStrength < -60 && signalStrength >= -70)
            {
                return _orange;
            }
        }

        return _red;
    }

    public object ConvertBack(object value, Type targetType, object? parameter, System.Globalization.CultureInfo? culture)
    {
        throw new NotImplementedException();
    }
}
