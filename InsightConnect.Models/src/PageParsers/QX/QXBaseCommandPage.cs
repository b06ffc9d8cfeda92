using InsightConnect.Models.Interfaces.ToolPage;

namespace InsightConnect.Models.PageParsers.QX;

/// <summary>
/// Base class for QX command pages. It holds one command byte and a 16-bit data word.
/// </summary>
public class QXBaseCommandPage : IQXCommandPage
{
    /// <summary>
    /// Gets or sets the location of the tool.
    /// </summary>
    public uint Location { get; set; }

    /// <summary>
    /// Gets or sets the command associated with the QX page.
    /// </summary>
    public byte Command { get; set; }

    /// <summary>
    /// Gets or sets the data.
    /// </summary>
    public ushort Data { get; set; }

    /// <summary>
    /// Gets or sets the serial number that uniquely identifies the message.
    /// </summary>
    public byte MessageId { get; set; }

    /// <summary>
    /// Gets or sets the CRC value used for data integrity verification.
    /// </summary>
    public byte Crc { get; set; }
}
