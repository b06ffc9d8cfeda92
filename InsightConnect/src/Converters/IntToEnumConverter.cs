/*
 * Turns an int into a member of the enum Type passed as the converter parameter, by parsing its
 * decimal text. If either input has the wrong kind, it returns null.
 */
namespace InsightConnect.Converters;

internal class IntToEnumConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object? parameter, System.Globalization.CultureInfo? culture)
    {
        Enum? returnValue = null;

        if (value is int intValue)
        {
            if (parameter is Type enumType && enumType.IsEnum)
            {
                // Enum.Parse accepts numeric text, so a number with no named member still yields a
                // value, e.g. 7 for an enum with members 0 to 2.
                returnValue = (Enum)Enum.Parse(enumType, intValue.ToString());
            }
        }

        return returnValue;
    }

    public object ConvertBack(object value, Type targetType, object? parameter, System.Globalization.CultureInfo? culture)
    {
        throw new NotImplementedException();
    }
}
