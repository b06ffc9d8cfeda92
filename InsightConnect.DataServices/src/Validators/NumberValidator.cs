using InsightConnect.DataServices.Converters;
using InsightConnect.Models.Interfaces;

namespace InsightConnect.DataServices.Validators;

/// <summary>
/// Passes text that reads as a number under <see cref="ValueTypeConverter.TryConvertToDouble"/>.
/// </summary>
public class NumberValidator : IValidationRule<string>
{
	public string ErrorMessage { get; set; }

	public bool Check(string value)
	{
		return ValueTypeConverter.TryConvertToDouble(value, out _);
	}
}
