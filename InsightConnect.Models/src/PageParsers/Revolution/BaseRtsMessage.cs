/*
 * Framing shared by the RTS message types that derive from it: start and end bytes, length,
 * version, message and packet IDs, and CRC.
 */
using InsightConnect.Models.Interfaces.ToolPage;

namespace InsightConnect.Models.PageParsers.Revolution;

public class BaseRtsMessage : IRtsPage
{
    public byte StartByte { get; set; }

    public byte MessageLength { get; set; }

    public byte MessageVersion { get; set; }

    public byte MessageId { get; set; }

    public byte PacketId { get; set; }

    public byte Crc { get; set; }

    public byte EndByte { get; set; }
}
