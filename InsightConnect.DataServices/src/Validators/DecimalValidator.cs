using System.Globalization;
using InsightConnect.Models.Interfaces;

namespace InsightConnect.DataServices.Validators;

/// <summary>
/// Passes whole numbers only. Any decimal point fails, "5.0" included, because the callers save
/// these fields through integer parsing.
/// </summary>
public class DecimalValidator : IValidationRule<string>
{
	public string ErrorMessage { get; set; }

	public bool Check(string value)
	{
		return double.TryParse(value, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign, CultureInfo.CurrentCulture, out _);
	}
}
