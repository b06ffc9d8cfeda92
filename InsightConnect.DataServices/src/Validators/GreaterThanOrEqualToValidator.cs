using InsightConnect.DataServices.Converters;
using InsightConnect.Models.Interfaces;

namespace InsightConnect.DataServices.Validators;

/// <summary>
/// Passes a number at or above MinimumValue; text that is not a number fails.
/// </summary>
public class GreaterThanOrEqualToValidator : IValidationRule<string>
{
	public string ErrorMessage { get; set; }

	public double MinimumValue { get; set; }

	public bool Check(string value)
	{
		return ValueTypeConverter.TryConvertToDouble(value, out var number) && number >= MinimumValue;
	}
}
