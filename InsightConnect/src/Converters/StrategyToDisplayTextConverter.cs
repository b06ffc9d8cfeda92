using System.Globalization;
using CommunityToolkit.Maui.Converters;
using InsightConnect.Common.Enums;
using InsightConnect.Localization.Strings;

namespace InsightConnect.Converters;

/// <summary>
/// Converter to convert the strategy to the correct display text.
/// </summary>
internal class StrategyToDisplayTextConverter : IValueConverter
{
    /// <inheritdoc/>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is Enum enumValue)
        {
            // Each strategy is mapped to a localized label.
            return enumValue switch
            {
                Strategy.Torque => AppResource.Common_Strategy_Torque,
                Strategy.Angle => AppResource.Common_Strategy_Angle,
                Strategy.Delay => AppResource.Common_Strategy_Delay,
                _ => string.Empty,
            };
        }

        // Any value that is not an enum yields an empty string, so an unset binding shows nothing.
        return string.Empty;
    }

    /// <inheritdoc/>
    public object ConvertBack(
        object value,
        System.Type targetType,
        object parameter,
        System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
