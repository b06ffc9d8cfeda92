namespace InsightConnect.Models.PageParsers.QX;

/// <summary>
/// Header data for a flash image.
/// </summary>
public class FlashImage : QXBasePage
{
    /// <summary>
    /// Gets or sets the identifier for the flash image.
    /// </summary>
    public uint ImageId { get; set; }

    /// <summary>
    /// The firmware version as raw bytes, not as a Version object.
    /// </summary>
    public byte[] FirmwareVersion { get; set; }

    /// <summary>
    /// Gets or sets the size of the flash image, in bytes.
    /// </summary>
    public ushort ImageSize { get; set; }

    /// <summary>
    /// Gets or sets the checksum value used to verify the integrity of the firmware.
    /// </summary>
    public ushort FirmwareChecksum { get; set; }
}
