/*
 * Output file formats: Csv is 0 and the default, and Pdf is 1.
 */
namespace InsightConnect.Common.Enums;

public enum FileType
{
    Csv,
    Pdf,
}
