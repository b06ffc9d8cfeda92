/*
 * Names the subfolders the app keeps under its data location, and the file extension it uses for
 * each kind of file it reads or writes.
 */
namespace InsightConnect.Common.Constants;

public static class FileConstants
{
    public const string ConfigurationFolder = "Configuration";
    public const string BackupFolder = "Backup";
    public const string ToolLogFolder = "ToolLog";
    public const string AppLogFolder = "InsightConnectLog";
    public const string DatabaseFolder = "Database";

    public const string BackupFileExtension = ".bac";
    public const string ConfigFileExtension = ".cfg";
    public const string CycleLogFileExtension = ".csv";
    public const string DisplayHexFileExtension = ".hex";
    /// <summary>
    /// OneImageFileExtension and DisplayFileExtension share .bin, so the extension alone cannot
    /// tell those two kinds of file apart.
    /// </summary>
    public const string OneImageFileExtension = ".bin";
    public const string DisplayFileExtension = ".bin";
    public const string MceFileExtension = ".out";
    public const string WifiCertificateFileExtension = ".pem";
    public const string LicenseFileExtension = ".dat";
    public const string ZipFileExtension = ".zip";
    public const string PdfFileExtension = ".pdf";
}
