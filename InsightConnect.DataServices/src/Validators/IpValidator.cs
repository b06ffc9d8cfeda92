using System.Globalization;
using InsightConnect.Models.Interfaces;

namespace InsightConnect.DataServices.Validators;

/// <summary>
/// Passes dotted IPv4 text, four numbers from 0 to 255 such as "192.168.1.10"; "10.1" and
/// "1.2.3.256" fail.
/// </summary>
public class IpValidator : IValidationRule<string>
{
	private const int AddressParts = 4;

	public string ErrorMessage { get; set; }

	public bool Check(string value)
	{
		var parts = value?.Split('.');
		return parts?.Length == AddressParts && parts.All(p => byte.TryParse(p, NumberStyles.None, CultureInfo.InvariantCulture, out _));
	}
}
