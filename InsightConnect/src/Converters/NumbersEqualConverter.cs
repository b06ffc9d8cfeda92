using System.Globalization;

namespace InsightConnect.Converters;

/// <summary>
/// True when all bound values are numbers of equal value, whatever their numeric types (for
/// example the active pset number as byte and a pset's number as int); false when any is missing
/// or not a number.
/// </summary>
public class NumbersEqualConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values is null || values.Length == 0 || values.Any(v => v is not IConvertible or string or bool))
        {
            return false;
        }

        var first = System.Convert.ToDecimal(values[0], culture);
        return values.All(v => System.Convert.ToDecimal(v, culture) == first);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
