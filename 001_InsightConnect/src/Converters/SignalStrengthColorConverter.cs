namespace InsightConnect.Converters;

internal class SignalStrengthColorConverter : IValueConverter
{
    private readonly Color _green;
    private readonly Color _orange;
    private readonly Color _red;

    public SignalStrengthColorConverter()
    {
        Application.Current.Resources.TryGetValue("Green", out var valueOne);
        Application.Current.Resources.TryGetValue("Orange", out var valueTwo);
        Application.Current.Resources.TryGetValue("Primary", out var valueThree);

        _green = valueOne as Color;
        _orange = valueTwo as Color;
        _red = valueThree as Color;
    }

    /// <summary>
    /// Thresholds are in dBm: -60 and above is green, from -70 up to just below -60 is orange, and
    /// anything weaker or non-double uses the Primary color.
    /// </summary>
    public object Convert(object value, Type targetType, object? parameter, System.Globalization.CultureInfo? culture)
    {
        if (value is double signalStrength)
        {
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
