using InsightConnect.Models.Interfaces;

namespace InsightConnect.DataServices.Validators;

/// <summary>
/// Fails when the value is already in ItemsList, e.g. a file name that exists.
/// </summary>
public class DuplicateValidator<T> : IValidationRule<T>
{
	public string ErrorMessage { get; set; }

	public IEnumerable<T> ItemsList { get; set; }

	public bool Check(T value)
	{
		return ItemsList?.Contains(value) != true;
	}
}
