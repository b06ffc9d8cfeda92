using System.Globalization;

namespace InsightConnect.Converters;

/// <summary>
/// True when the bound value differs from the converter parameter. An enum parameter is compared
/// by its number, so an Id bound as int can be checked against an enum member.
/// </summary>
public class NotEqualToConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (parameter is Enum && value is not null and not Enum)
        {
            return System.Convert.ToInt64(value, culture) != System.Convert.ToInt64(parameter, culture);
        }

        return !Equals(value, parameter);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
