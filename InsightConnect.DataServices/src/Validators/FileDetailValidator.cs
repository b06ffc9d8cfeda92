using InsightConnect.Models.Files;
using InsightConnect.Models.Interfaces;

namespace InsightConnect.DataServices.Validators;

/// <summary>
/// Passes a picked file whose path ends in FileExtension, ignoring case: ".dat" accepts
/// "licence.DAT". No file, or no path, fails.
/// </summary>
public class FileDetailValidator : IValidationRule<FileDetail>
{
	public string ErrorMessage { get; set; }

	public string FileExtension { get; set; }

	public bool Check(FileDetail value)
	{
		return value?.FilePath is { } filePath && Path.GetExtension(filePath).Equals(FileExtension, StringComparison.OrdinalIgnoreCase);
	}
}
