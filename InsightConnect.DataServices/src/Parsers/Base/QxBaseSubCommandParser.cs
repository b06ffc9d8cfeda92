using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Models.Interfaces.ToolPage;
using InsightConnect.Models.PageParsers.QX;

namespace InsightConnect.DataServices.Parsers.Base;

/// <summary>
/// An accessory sub-command: a specific command with a sub-command byte. The accessory answers with the request id
/// itself and the value read in Data.
/// </summary>
public class QxBaseSubCommandParser : QxBaseParser<QXBaseSubCommandPage>
{
    public override object Parse(byte[] response, bool isSetPack)
    {
        var page = ReadHeader(new QXBaseSubCommandPage(), response);
        page.Command = response[HeaderSize];
        page.SubCommand = response[HeaderSize + 1];
        page.Data = response.GetValueFromResponse<ushort>((HeaderSize + 2, 2), 0);
        return page;
    }

    protected override MessageId GetRequestId(bool isSetPack) => MessageId.SpecificCommand;

    protected override MessageAckId GetAckId(MessageId requestId) => MessageAckId.AccessorySubCommand;

    protected override byte[] GetRequestBody(IToolPage page, bool isSetPack)
    {
        var command = (QXBaseSubCommandPage)page;
        return [command.Command, command.SubCommand, .. command.Data.GetBytes()];
    }

    protected override int GetResponseBodySize(bool isSetPack) => 4;
}
