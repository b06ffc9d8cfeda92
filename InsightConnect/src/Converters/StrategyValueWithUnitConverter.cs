/*
 * Builds display text from three bound values: a number, a torque unit and a strategy. For Angle
 * and Delay strategies, the raw number gets a degree or millisecond suffix. Any other strategy
 * converts the number into the chosen torque unit and adds that unit's localized label.
 */
using System.Globalization;
using CommunityToolkit.Maui.Converters;
using InsightConnect.Common.Enums;
using InsightConnect.DataServices.Converters;
using InsightConnect.Localization.Strings;
using InsightConnect.Services;

namespace InsightConnect.Converters;

/// <summary>
/// Converter to convert the strategy to the actual value and unit.
/// </summary>
internal class StrategyValueWithUnitConverter : IMultiValueConverter
{
    private readonly Interfaces.Services.ILocalizationService _localizationService;

    /// <summary>
    /// Initialises a new instance of the <see cref="StrategyValueWithUnitConverter" /> class.
    /// </summary>
    public StrategyValueWithUnitConverter()
    {
        _localizationService = ServicesProvider.GetService<Interfaces.Services.ILocalizationService>();
    }

    /// <inheritdoc/>
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // Targets that cannot take a string get UnsetValue, and so do missing values, which makes
        // the binding use its fallback.
        if (values == null || !targetType.IsAssignableFrom(typeof(string)))
        {
            return BindableProperty.UnsetValue;
        }

        // An array shorter than three entries throws IndexOutOfRangeException here.
        if (values[0] == null || values[1] == null || values[2] == null)
        {
            return BindableProperty.UnsetValue;
        }

        // These are unboxing casts, so values[0] must be a boxed float. A double or an int throws
        // InvalidCastException.
        var torqueValue = (float)values[0];
        var unit = (TorqueUnit)values[1];
        var strategy = (Strategy)values[2];

        if (strategy == Strategy.Angle)
        {
            return $"{torqueValue} {"°"}";
        }
        else if (strategy == Strategy.Delay)
        {
            return $"{torqueValue} {AppResource.Unit_Milli_Second}";
        }

        // The unit is used twice: once to convert the number and once to pick its localized label.
        return $"{TorqueUnitConverter.GetConvertedValue(torqueValue, unit)} {TorqueUnitConverter.GetDisplayUnit(unit, _localizationService)}";
    }

    /// <inheritdoc/>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
