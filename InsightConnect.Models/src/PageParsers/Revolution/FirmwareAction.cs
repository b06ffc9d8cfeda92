namespace InsightConnect.Models.PageParsers.Revolution;

/// <summary>
/// The request and reply for a firmware image action.
/// </summary>
public class FirmwareAction : BaseRtsSetResponse
{
    /// <summary>
    /// Specifies the type of firmware action to perform.
    /// </summary>
    public byte Action { get; set; }

    /// <summary>
    /// Gets or sets the unique identifier for the firmware image.
    /// </summary>
    public uint ImageId { get; set; }

    /// <summary>
    /// Gets or sets the length of the firmware image, in bytes.
    /// </summary>
    public ushort ImageLength { get; set; }

    /// <summary>
    /// Gets or sets the CRC value for the firmware image.
    /// </summary>
    public ushort ImageCRC { get; set; }

    /// <summary>
    /// Gets or sets the length, in bytes, of the firmware image to be uploaded.
    /// </summary>
    public ushort ImageBytesLength { get; set; }
}
