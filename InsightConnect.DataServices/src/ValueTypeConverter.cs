/*
 * Parses text as a double in the current culture, treating NaN as failure.
 */
using System.Globalization;

namespace InsightConnect.DataServices.Converters;

public static class ValueTypeConverter
{
	public static bool TryConvertToDouble(string input, out double result)
	{
		// Thousands separators and exponent notation are not allowed, so such input fails.
		bool convertResult = double.TryParse(input, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out result);
		// On a NaN parse this returns false, but result still holds NaN.
		return convertResult && !double.IsNaN(result);
	}
}
