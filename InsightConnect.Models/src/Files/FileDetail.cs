using System;

namespace InsightConnect.Models.Files;

/// <summary>
/// Represents detailed information about a file, including its name, creation date, size, and path.
/// </summary>
public class FileDetail
{
    /// <summary>
    /// Gets or sets the name of the file.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the creation date and time of the file.
    /// </summary>
    public DateTime CreatedDateTime { get; set; }

    /// <summary>
    /// Gets or sets the creation date and time of the file for display purposes.
    /// </summary>
    public string DisplayCreatedDateTime { get; set; }

    /// <summary>
    /// Gets or sets the size of the file in bytes.
    /// </summary>
    public long SizeInBytes { get; set; }

    /// <summary>
    /// Gets or sets the size of the file in a human-readable format for display purposes.
    /// </summary>
    public string DisplayFileSize { get; set; }

    /// <summary>
    /// Gets or sets the full path to the file.
    /// </summary>
    public string FilePath { get; set; }
}
