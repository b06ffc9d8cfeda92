/*
 * Sends the local clock in a SetDateTime frame and keeps only the header of the tool's echoed
 * reply.
 */
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.DataServices.Parsers.Base;
using InsightConnect.Models.Interfaces.ToolPage;
using InsightConnect.Models.PageParsers.QX;

namespace InsightConnect.DataServices.Parsers.QX;

/// <summary>
/// Sets the tool clock to the local time; needs no page.
/// </summary>
public class DateTimeParser : QxBaseParser<QXBasePage>
{
    public override object Parse(byte[] response, bool isSetPack) => ReadHeader(new QXBasePage(), response);

    protected override MessageId GetRequestId(bool isSetPack) => MessageId.SetDateTime;

    /// <summary>
    /// The page argument is ignored, and the time is read when the packet is built.
    /// </summary>
    protected override byte[] GetRequestBody(IToolPage page, bool isSetPack) => DateTime.Now.GetBytes();

    /// <summary>
    /// The reply echoes the 8 date bytes, so a valid frame is at least 5 + 8 + 1 = 14 bytes.
    /// </summary>
    protected override int GetResponseBodySize(bool isSetPack) => 8;
}
