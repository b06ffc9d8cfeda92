using InsightConnect.Models.Interfaces.ToolPage;

namespace InsightConnect.Models.PageParsers.QX;

/// <summary>
/// Base class for every QX page.
/// </summary>
public class QXBasePage : IQXPage
{
    /// <summary>
    /// Gets or sets the location of the tool.
    /// </summary>
    public uint Location { get; set; }

    /// <summary>
    /// serial number that uniquely identifies the message.
    /// </summary>
    public byte MessageId { get; set; }

    /// <summary>
    /// Gets or sets the CRC value used for data integrity verification.
    /// </summary>
    public byte Crc { get; set; }

    /// <summary>
    /// Gets or sets a value indicating the QX PageID.
    /// </summary>
    public ushort PageId { get; set; } = 0xFFFF;
}
