/*
 * Interfaces for the header fields of tool message pages. Every page carries a message id and a
 * CRC byte. QX variants add a location plus a page id or command data, and RTS pages add start,
 * length, version, packet and end bytes.
 */
namespace InsightConnect.Models.Interfaces.ToolPage
{
    public interface IToolPage
    {
        byte MessageId { get; set; }
        byte Crc { get; set; }
    }
    
    public interface IQXPage : IToolPage
    {
        uint Location { get; set; }
        ushort PageId { get; set; }
    }

    public interface IQXCommandPage : IToolPage
    {
        uint Location { get; set; }
        byte Command { get; set; }
        ushort Data { get; set; }
    }

    public interface IQXSubCommandPage : IQXCommandPage, IToolPage
    {
        byte SubCommand { get; set; }
    }

    public interface IRtsPage : IToolPage
    {
        byte StartByte { get; set; }
        byte MessageLength { get; set; }
        byte MessageVersion { get; set; }
        byte PacketId { get; set; }
        byte EndByte { get; set; }
    }
}
