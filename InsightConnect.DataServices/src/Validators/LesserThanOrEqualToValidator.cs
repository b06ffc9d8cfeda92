using InsightConnect.DataServices.Converters;
using InsightConnect.Models.Interfaces;

namespace InsightConnect.DataServices.Validators;

/// <summary>
/// Passes a number at or below MaximumValue; text that is not a number fails.
/// </summary>
public class LesserThanOrEqualToValidator : IValidationRule<string>
{
	public string ErrorMessage { get; set; }

	public double MaximumValue { get; set; }

	public bool Check(string value)
	{
		return ValueTypeConverter.TryConvertToDouble(value, out var number) && number <= MaximumValue;
	}
}
