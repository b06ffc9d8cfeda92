/*
 * Most paths are built from a folder name and a file name under the app folders. The JSON, text
 * and byte helpers read and write those paths. The share, open, pick and save calls pass files to
 * the platform.
 */
using InsightConnect.Models.Files;

namespace InsightConnect.Interfaces.Services;

/// <summary>
/// Files under the app data folder, app package files, sharing and picking.
/// </summary>
public interface IFileService
{
    string AppDataDirectory { get; }

    string CacheDirectory { get; }

    string GetFilePath(string folderName, string fileName);

    IEnumerable<string> GetFiles(string filePath, string folderName);

    IEnumerable<string> GetFileNames(string folderName, bool withFileExtension = false);

    IEnumerable<FileDetail> GetFileDetails(string folderName);

    IEnumerable<FileDetail> GetFileDetails(string folderName, string filePath);

    string CreateDirectory(string folderName);

    bool IsFileExists(string folderName, string fileName);

    bool IsFileExists(string filePath);

    bool DeleteFile(string filePath);

    Task<bool> WriteToJsonFile<T>(string filePath, T objectToWrite, bool append = false) where T : new();

    Task<T> ReadFromJsonFile<T>(string filePath) where T : new();

    /// <summary>
    /// The name is passed as a read-only in reference, so the cleaned name comes back as the return
    /// value and the argument is left as it was.
    /// </summary>
    string CleanFileName(in string fileName);

    /// <summary>
    /// One overload gives the package file as a T, the other gives its raw bytes.
    /// </summary>
    Task<T> ReadAppPackageFile<T>(string fileName);

    Task<byte[]> ReadAppPackageFile(string fileName);

    Task ShareMultipleFiles(string title, IEnumerable<string> filePaths);

    Task ShareFile(string title, string filePath);

    Task<bool> OpenFile(string title, string filePath);

    /// <summary>
    /// The FileDetail that comes back is what ReadFileData takes to load the picked file's content.
    /// </summary>
    Task<FileDetail> PickFile(string title);

    Task<byte[]> ReadFileData(FileDetail fileDetail);

    string ReadTextFile(string filePath);

    Task<bool> SaveFile(string fileName, byte[] data);

    Task<bool> WriteBytesToFile(string filePath, byte[] data);
}
