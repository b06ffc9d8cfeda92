/*
 * Wraps local file storage and the platform pick, share, open and save dialogs behind
 * IFileService. Paths are built under the app data directory, and the constructor makes sure three
 * working folders exist there before any other call. The JSON helpers pair System.Text.Json with
 * stream readers and writers. The listing methods turn a folder's files into FileDetail records
 * sorted newest first. Every call that shows platform UI goes through the injected main-thread
 * service, and many of the I/O methods catch exceptions and report failure as false, null or
 * default.
 */
using CommunityToolkit.Maui.Storage;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Files;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using System.Text.Json;

namespace InsightConnect.Services;

internal class FileService : IFileService
{
    private readonly IMainThreadService _mainThreadService;

    /// <summary>
    /// Creates Configuration, Backup and ToolLog under the app data directory when the service is
    /// constructed, so paths built with GetFilePath for those folders already have a parent.
    /// CreateDirectory leaves existing folders untouched and returns the folder path either way.
    /// </summary>
    public FileService(IMainThreadService mainThreadService)
    {
        _mainThreadService = mainThreadService;
        CreateDirectory("Configuration");
        CreateDirectory("Backup");
        CreateDirectory("ToolLog");
    }

    public string AppDataDirectory => FileSystem.AppDataDirectory;

    public string CacheDirectory => FileSystem.CacheDirectory;

    public string GetFilePath(string folderName, string fileName)
        => Path.Combine(AppDataDirectory, folderName, fileName);

    /// <summary>
    /// Lists only the top level of filePath/folderName and returns full paths. Directory.GetFiles
    /// throws if that folder does not exist, and nothing here catches it.
    /// </summary>
    public IEnumerable<string> GetFiles(string filePath, string folderName)
        => Directory.GetFiles(Path.Combine(filePath, folderName));

    /// <summary>
    /// Names come from the app data folder. By default the extension is stripped, so report.json is
    /// returned as report; withFileExtension keeps report.json.
    /// </summary>
    public IEnumerable<string> GetFileNames(string folderName, bool withFileExtension = false)
    {
        var files = GetFiles(AppDataDirectory, folderName);

        if (!withFileExtension)
        {
            return files.Select(f => Path.GetFileNameWithoutExtension(f));
        }

        return files.Select(f => Path.GetFileName(f));
    }

    public IEnumerable<FileDetail> GetFileDetails(string folderName)
        => GetDetailFiles(AppDataDirectory, folderName);

    public IEnumerable<FileDetail> GetFileDetails(string folderName, string filePath)
        => GetDetailFiles(filePath, folderName);

    public string CreateDirectory(string folderName)
    {
        var folderPath = Path.Combine(AppDataDirectory, folderName);
        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }

        return folderPath;
    }

    public bool IsFileExists(string folderName, string fileName)
        => IsFileExists(GetFilePath(folderName, fileName));

    public bool IsFileExists(string filePath)
        => File.Exists(filePath);

    /// <summary>
    /// Returns true only when a file was found and deleted. A missing file or any exception from
    /// the delete gives false.
    /// </summary>
    public bool DeleteFile(string filePath)
    {
        try
        {
            if (IsFileExists(filePath))
            {
                File.Delete(filePath);
                return true;
            }

            return false;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Serializes the whole object to one JSON string before opening the file. With append set, the
    /// JSON goes after the existing contents instead of replacing them. Any failure, such as a
    /// missing directory, yields false.
    /// </summary>
    public async Task<bool> WriteToJsonFile<T>(string filePath, T objectToWrite, bool append = false)
        where T : new()
    {
        try
        {
            var contentsToWriteToFile = JsonSerializer.Serialize(objectToWrite);
            using var writer = new StreamWriter(filePath, append);
            await writer.WriteAsync(contentsToWriteToFile);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Any read or parse failure returns default, which is null for reference types despite the
    /// new() constraint. JSON text of null also deserializes to null.
    /// </summary>
    public async Task<T> ReadFromJsonFile<T>(string filePath) where T : new()
    {
        try
        {
            string contentsToReadFromFile;
            using (var reader = new StreamReader(filePath))
            {
                contentsToReadFromFile = await reader.ReadToEndAsync();
            }

            return JsonSerializer.Deserialize<T>(contentsToReadFromFile);
        }
        catch (Exception)
        {
            return default;
        }
    }

    /// <summary>
    /// Removes each character the platform rejects in file names, with one Replace per invalid
    /// character. On Windows, a:b?.txt becomes ab.txt.
    /// </summary>
    public string CleanFileName(in string fileName)
        => Path.GetInvalidFileNameChars().Aggregate(fileName,
            (current, c) => current.Replace(c.ToString(), string.Empty));

    /// <summary>
    /// Unlike the other readers, this one does not catch exceptions, so a missing package file or
    /// invalid JSON reaches the caller.
    /// </summary>
    public async Task<T> ReadAppPackageFile<T>(string fileName)
    {
        using var fileStream = await FileSystem.Current.OpenAppPackageFileAsync(fileName);

        using var reader = new StreamReader(fileStream);
        var text = await reader.ReadToEndAsync();
        return JsonSerializer.Deserialize<T>(text);
    }

    public async Task<byte[]> ReadAppPackageFile(string fileName)
    {
        using var stream = await FileSystem.Current.OpenAppPackageFileAsync(fileName);
        using var memoryStream = new MemoryStream();
        await stream.CopyToAsync(memoryStream);

        return memoryStream.ToArray();
    }

    /// <summary>
    /// The ShareFile list is built on the calling thread. Only the share request itself runs on the
    /// main thread.
    /// </summary>
    public async Task ShareMultipleFiles(string title, IEnumerable<string> filePaths)
    {
        var files = new List<ShareFile>();
        foreach (var filePath in filePaths)
        {
            files.Add(new ShareFile(filePath));
        }

        await _mainThreadService.InvokeOnMainThreadAsync(() =>
        {
            Share.Default.RequestAsync(new ShareMultipleFilesRequest
            {
                Title = title,
                Files = files,
                PresentationSourceBounds = GetPresentationSourceBounds()
            });
        });
    }

    public async Task ShareFile(string title, string filePath)
    {
        await _mainThreadService.InvokeOnMainThreadAsync(() =>
        {
            Share.Default.RequestAsync(new ShareFileRequest()
            {
                Title = title,
                File = new ShareFile(filePath),
                PresentationSourceBounds = GetPresentationSourceBounds()
            });
        });
    }

    public Task<bool> OpenFile(string title, string filePath)
        => _mainThreadService.InvokeOnMainThreadAsync(() => Launcher.OpenAsync(new OpenFileRequest
        {
            Title = title,
            File = new ReadOnlyFile(filePath),
            PresentationSourceBounds = GetPresentationSourceBounds()
        }));

    /// <summary>
    /// Returns null both when the picker yields no result and when picking throws. The FileDetail
    /// carries only the name and full path, leaving size and dates unset.
    /// </summary>
    public async Task<FileDetail> PickFile(string title)
    {
        try
        {
            var options = new PickOptions { PickerTitle = title };
            var fileResult = await _mainThreadService.InvokeOnMainThreadAsync(() =>
                FilePicker.Default.PickAsync(options));

            if (fileResult == null)
                return null;

            return new FileDetail
            {
                Name = fileResult.FileName,
                FilePath = fileResult.FullPath
            };
        }        
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Reads the entire file into memory. A missing file, a null fileDetail or any I/O error gives
    /// null.
    /// </summary>
    public async Task<byte[]> ReadFileData(FileDetail fileDetail)
    {
        try
        {
            return await File.ReadAllBytesAsync(fileDetail.FilePath);
        }
        catch (Exception)
        {
            return null;
        }
    }

    public string ReadTextFile(string filePath)
    {
        try
        {
            return File.ReadAllText(filePath);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Wraps the bytes in a MemoryStream for the toolkit's FileSaver, which lets the user choose
    /// where to save. The stream is disposed only when the method ends, after the awaited save.
    /// </summary>
    public async Task<bool> SaveFile(string fileName, byte[] data)
    {
        try
        {
            using var stream = new MemoryStream(data);
            var result = await _mainThreadService.InvokeOnMainThreadAsync(() =>
                FileSaver.Default.SaveAsync(fileName, stream));

            return result.IsSuccessful;
        }        
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// FileMode.Create makes a new file or truncates an existing one, so old contents are replaced,
    /// not appended.
    /// </summary>
    public async Task<bool> WriteBytesToFile(string filePath, byte[] data)
    {
        try
        {
            using var file = new FileStream(filePath, FileMode.Create, FileAccess.Write);
            await file.WriteAsync(data);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Chooses the unit from the base-1024 logarithm. For example, 1536 bytes gives a log of about
    /// 1.06, which floors to 1, so 1536 / 1024 = 1.5 is shown as 1.5 KB.
    /// </summary>
    private string GetDisplayFileSize(long bytes)
    {
        // Zero is handled first because the logarithm of 0 is negative infinity and would not give
        // a usable index.
        if (bytes == 0)
            return "0 B";
        string[] suffix = { "B", "KB", "MB", "GB", "TB", "PB", "EB" }; // Maximum bytes value is 8 EB
        bytes = Math.Abs(bytes);
        int place = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
        double num = Math.Round(bytes / Math.Pow(1024, place), 1);
        return (Math.Sign(bytes) * num) + " " + suffix[place];
    }

    /// <summary>
    /// iOS tablets get a fixed non-zero source rectangle for the share and open dialogs; every
    /// other platform and idiom uses Rect.Zero.
    /// </summary>
    private Rect GetPresentationSourceBounds()
        => DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Idiom == DeviceIdiom.Tablet
            ? new Rect(0, 700, 0, 100)
            : Rect.Zero;

    /// <summary>
    /// Builds one FileDetail per file from FileInfo, filling both raw and display fields, then
    /// orders the list by creation time, newest first.
    /// </summary>
    private IEnumerable<FileDetail> GetDetailFiles(string filePath, string folderName)
    {
        var fileDetails = new List<FileDetail>();
        var files = GetFiles(filePath, folderName);
        foreach (var file in files)
        {
            var fileInfo = new FileInfo(file);
            fileDetails.Add(new()
            {
                Name = fileInfo.Name,
                CreatedDateTime = fileInfo.CreationTime,
                SizeInBytes = fileInfo.Length,
                DisplayFileSize = GetDisplayFileSize(fileInfo.Length),
                DisplayCreatedDateTime = fileInfo.CreationTime.ToString("g"), // General Date and Short Time
                FilePath = file
            });
        }

        return fileDetails.OrderByDescending(f => f.CreatedDateTime);
    }
}
