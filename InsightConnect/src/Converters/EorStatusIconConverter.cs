/*
 * Maps the same three result types to an image file name: a check mark for a passed cycle and a
 * cross for a failed one. For RtsEor, a Neutral direction gives an empty string and full power
 * gives the infinity image. Both of these checks run before the pass check.
 */
using InsightConnect.Common.Enums;
using InsightConnect.Models.PageParsers.ClutchTool;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.Revolution;

namespace InsightConnect.Converters;

internal class EorStatusIconConverter : IValueConverter
{
    private string _failImage = "eor_cross.png";
    private string _passImage = "eor_check.png";
    private string _infinityImage = "infinity.png";

    public object Convert(object value, Type targetType, object? parameter, System.Globalization.CultureInfo? culture)
    {
        if (value is Eor qxEor)
        {
            if (qxEor.IsPassCycle) { return _passImage; }
            return _failImage;
        }

        if (value is RtsEor revolutionEor)
        {
            if (revolutionEor.Direction == Direction.Neutral) { return string.Empty; }
            if (revolutionEor.IsFullPower) { return _infinityImage; }
            if (revolutionEor.IsPassCycle) { return _passImage; }
            return _failImage;
        }

        if (value is ClutchEor clutchEor)
        {
            if (clutchEor.IsPassCycle) { return _passImage; }
            return _failImage;
        }

        // Unknown types and null fall back to the cross image.
        return _failImage;
    }

    public object ConvertBack(object value, Type targetType, object? parameter, System.Globalization.CultureInfo? culture)
    {
        throw new NotImplementedException();
    }
}
