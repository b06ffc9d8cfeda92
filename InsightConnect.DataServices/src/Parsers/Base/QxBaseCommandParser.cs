/*
 * Sends a specific command with its 16-bit argument through the base frame builder, and reads the
 * tool's echo of both back into a QXBaseCommandPage. The base class checks the frame before Parse
 * runs.
 */
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Models.Interfaces.ToolPage;
using InsightConnect.Models.PageParsers.QX;

namespace InsightConnect.DataServices.Parsers.Base;

/// <summary>
/// A specific command with its 16-bit argument; the tool echoes both in its ack.
/// </summary>
public class QxBaseCommandParser : QxBaseParser<QXBaseCommandPage>
{
    public override object Parse(byte[] response, bool isSetPack)
    {
        var page = ReadHeader(new QXBaseCommandPage(), response);
        page.Command = response[HeaderSize];
        // Data is the two bytes after the command byte, bytes 6 and 7 of the frame.
        page.Data = response.GetValueFromResponse<ushort>((HeaderSize + 1, 2), 0);
        return page;
    }

    /// <summary>
    /// The base GetAckId maps this id to SpecificCommandAck.
    /// </summary>
    protected override MessageId GetRequestId(bool isSetPack) => MessageId.SpecificCommand;

    protected override byte[] GetRequestBody(IToolPage page, bool isSetPack)
    {
        var command = (QXBaseCommandPage)page;
        return [command.Command, .. command.Data.GetBytes()];
    }

    /// <summary>
    /// One command byte plus two data bytes, so a valid reply is at least 5 + 3 + 1 = 9 bytes.
    /// </summary>
    protected override int GetResponseBodySize(bool isSetPack) => 3;
}
