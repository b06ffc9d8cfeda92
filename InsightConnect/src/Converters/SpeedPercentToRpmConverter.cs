/*
 * Turns a speed percentage string into an RPM label, using the shared tool state. The motor's
 * maximum speed, the factory calibration value and the pole count give the tool's top RPM, and the
 * percentage is scaled against that top speed. Missing state or input that does not parse gives 0.
 */
using System.Globalization;
using CommunityToolkit.Maui.Converters;
using InsightConnect.DataServices.Converters;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Localization.Strings;
using InsightConnect.Services;

namespace InsightConnect.Converters;

/// <summary>
/// Converter to convert speed percent to RPM.
/// </summary>
public class SpeedPercentToRpmConverter : IValueConverter
{
    private readonly IAppToolState _appToolState;

    /// <summary>
    /// Initialises a new instance of the <see cref="SpeedPercentToRpmConverter" /> class.
    /// </summary>
    public SpeedPercentToRpmConverter()
    {
        // The tool state is resolved once, at construction, so the service provider must be ready
        // before this converter is created. Convert still reads the current status and calibration
        // on every call.
        _appToolState = ServicesProvider.GetService<IAppToolState>();
    }

    /// <inheritdoc/>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        Models.PageParsers.QX.CurrentStatus? currentStatus = _appToolState.CurrentStatus;
        Models.PageParsers.QX.Factory.FactoryCalibration? calibration = _appToolState.FactoryCalibration;
        // If the value, the status or the calibration is missing, the result is the integer 0
        // rather than a string.
        if (value == null || currentStatus == null || calibration == null)
        {
            return 0;
        }

        // Only strings that parse as whole numbers are accepted. A boxed int or text such as
        // "50.5" falls through to the final 0.
        if (value is string speedPercentString && int.TryParse(speedPercentString, out int speedPercent))
        {
            // The top RPM is recomputed on every call, so a change in status or calibration shows
            // up at the next binding update.
            float maxRpm = ToolValueConverter.GetToolSpeedInRpm(
                    currentStatus.MotorMaxSpeed,
                    calibration.AscValue,
                    _appToolState.NumberofPoles);
            return $"{ToolValueConverter.SpeedPercentToRpm(speedPercent, maxRpm)} {AppResource.Unit_RPM}";
        }

        return 0;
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
