using InsightConnect.Models.Interfaces;

namespace InsightConnect.DataServices.Validators;

/// <summary>
/// Passes text of at most MaximumLength characters; null counts as empty.
/// </summary>
public class MaxLengthValidator : IValidationRule<string>
{
	public string ErrorMessage { get; set; }

	public int MaximumLength { get; set; }

	public bool Check(string value)
	{
		return (value?.Length ?? 0) <= MaximumLength;
	}
}
