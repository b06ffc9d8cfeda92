/*
 * Converts a value and torque unit pair into the number shown in that unit. It returns UnsetValue
 * when the target cannot take a string or either value is null.
 */
using System.Globalization;
using CommunityToolkit.Maui.Converters;
using InsightConnect.Common.Enums;
using InsightConnect.DataServices.Converters;

namespace InsightConnect.Converters;

/// <summary>
/// Converter to convert the torque to the correct display text.
/// </summary>
internal class TorqueDisplayValueConverter : IMultiValueConverter
{
    /// <inheritdoc/>
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values == null || !targetType.IsAssignableFrom(typeof(string)))
        {
            return BindableProperty.UnsetValue;
        }

        if (values[0] == null || values[1] == null)
        {
            return BindableProperty.UnsetValue;
        }

        // This unboxing cast requires a boxed float. Any other numeric type throws
        // InvalidCastException.
        var torqueValue = (float)values[0];
        var unit = (TorqueUnit)values[1];

        // The converted value is returned without a unit label appended.
        return TorqueUnitConverter.GetConvertedValue(torqueValue, unit);
    }

    /// <inheritdoc/>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
