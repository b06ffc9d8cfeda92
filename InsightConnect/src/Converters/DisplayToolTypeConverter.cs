using System.Globalization;
using InsightConnect.Common.Enums;
using InsightConnect.Localization.Strings;

namespace InsightConnect.Converters;

/// <summary>
/// Shows a stored tool's family (its ToolFamily number) as the short family name of the recent
/// tools list; an unknown number shows nothing.
/// </summary>
public class DisplayToolTypeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not int toolFamily)
        {
            return string.Empty;
        }

        return (ToolFamily)toolFamily switch
        {
            ToolFamily.QX => AppResource.Common_Tool_QX,
            ToolFamily.Revolution => AppResource.Common_Tool_RTS,
            ToolFamily.ClutchTool => AppResource.Common_Tool_Clutch,
            ToolFamily.Accessory => AppResource.Common_Tool_Accessory_ShortName,
            _ => string.Empty
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
