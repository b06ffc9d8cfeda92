using InsightConnect.DataServices.Converters;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Interfaces;

namespace InsightConnect.DataServices.Validators;

/// <summary>
/// One rule for a bounded number that writes its own message: Check sets ErrorMessage to the
/// first thing the value breaks (not a number, a decimal when NoDecimal, below MinimumValue,
/// above MaximumValue) and to null when it passes.
/// </summary>
public class RangeValidator(ILocalizationService localizationService) : IValidationRule<string>
{
	public string ErrorMessage { get; set; }

	public double MinimumValue { get; set; }

	public double MaximumValue { get; set; }

	public bool NoDecimal { get; set; }

	public bool Check(string value)
	{
		ErrorMessage = GetErrorMessage(value);
		return ErrorMessage is null;
	}

	private string? GetErrorMessage(string value)
	{
		if (!ValueTypeConverter.TryConvertToDouble(value, out var number))
			return localizationService.GetValue("Error_Common_Invalid_Number");

		if (NoDecimal && !new DecimalValidator().Check(value))
			return localizationService.GetValue("Error_Common_NoDecimal");

		if (number < MinimumValue)
			return string.Format(localizationService.GetValue("Error_Common_GreaterEqual"), MinimumValue);

		if (number > MaximumValue)
			return string.Format(localizationService.GetValue("Error_Common_LesserEqual"), MaximumValue);

		return null;
	}
}
