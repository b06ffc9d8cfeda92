using InsightConnect.DataServices.Converters;
using InsightConnect.Models.Interfaces;

namespace InsightConnect.DataServices.Validators;

/// <summary>
/// Passes a number that is a whole multiple of Interval: with 20, the values 0, 20 and 40 pass
/// and 30 fails.
/// </summary>
public class IntervalValidator : IValidationRule<string>
{
	public string ErrorMessage { get; set; }

	public int Interval { get; set; }

	public bool Check(string value)
	{
		return ValueTypeConverter.TryConvertToDouble(value, out var number) && number % Interval == 0;
	}
}
