/*
 * Picks a colour for a result object of type Eor, RtsEor or ClutchEor: green when its cycle
 * passed, and the resource named Primary, held as _red, when it did not. An RtsEor whose direction
 * is Neutral or which is at full power gets the neutral colour instead. The three colours are
 * looked up once, in the constructor, from the current application's resources. Binding is
 * one-way, because ConvertBack throws.
 */
using InsightConnect.Common.Enums;
using InsightConnect.Models.PageParsers.ClutchTool;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.Revolution;

namespace InsightConnect.Converters;

internal class EorStatusColorConverter : IValueConverter
{
    private readonly Color _green;
    private readonly Color _red;
    private readonly Color _neutral;

    public EorStatusColorConverter()
    {
        // A key missing from the resources leaves its field null, so Convert returns null for that
        // case.
        Application.Current.Resources.TryGetValue("Green", out var green);
        Application.Current.Resources.TryGetValue("Primary", out var primary);
        Application.Current.Resources.TryGetValue("Neutral", out var neutral);

        _green = green as Color;
        _red = primary as Color;
        _neutral = neutral as Color;
    }

    public object Convert(object value, Type targetType, object? parameter, System.Globalization.CultureInfo? culture)
    {
        if (value is Eor qxEor)
        {
            if (qxEor.IsPassCycle) { return _green; }
            return _red;
        }

        if (value is RtsEor revolutionEor)
        {
            // Both neutral checks run before IsPassCycle, so such a record never shows green or
            // red.
            if (revolutionEor.Direction == Direction.Neutral) { return _neutral; }

            if (revolutionEor.IsFullPower) { return _neutral; }

            if (revolutionEor.IsPassCycle) { return _green; }
            return _red;
        }

        if (value is ClutchEor clutchEor)
        {
            if (clutchEor.IsPassCycle) { return _green; }
            return _red;
        }

        // Any other type, and null, gets the fail colour.
        return _red;
    }

    public object ConvertBack(object value, Type targetType, object? parameter, System.Globalization.CultureInfo? culture)
    {
        throw new NotImplementedException();
    }
}
