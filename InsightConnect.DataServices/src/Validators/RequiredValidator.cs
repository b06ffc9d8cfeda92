using InsightConnect.Models.Interfaces;

namespace InsightConnect.DataServices.Validators;

/// <summary>
/// Fails on null, empty or white-space text.
/// </summary>
public class RequiredValidator : IValidationRule<string>
{
	public string ErrorMessage { get; set; }

	public bool Check(string value)
	{
		return !string.IsNullOrWhiteSpace(value);
	}
}
