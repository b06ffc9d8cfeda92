using System.Reflection;
using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;
using InsightConnect.DataServices.Parsers.Base;
using InsightConnect.Models.Interfaces.ToolPage;
using InsightConnect.Models.PageParsers.QX;

namespace InsightConnect.DataServices.Parsers.QX;

/// <summary>
/// A cycle result. With <paramref name="isLogPage"/> it is a cycle-log page, read and written like any page; without,
/// it is the result the tool pushes (data from <see cref="ToolConstants.EorResponseParseStartIndex"/>), and its set
/// packet is the ack. The tool location is the frame's Location, and the page holds one fault code (0xFF for none).
/// </summary>
public class EorParser(bool isLogPage) : QxPageParser<Eor>
{
    private bool IsAck(bool isSetPack) => isSetPack && !isLogPage;

    public override object Parse(byte[] response, bool isSetPack)
    {
        if (IsAck(isSetPack))
            return ReadHeader(new QXBasePage(), response);

        var eor = (Eor)base.Parse(response, isSetPack);
        eor.ToolLocation = eor.Location;
        // Codes the app does not know read as Unknown.
        eor.FaultCodes = eor.FaultCodes?.Select(c => Enum.IsDefined(c) ? c : MotorFaultCode.Unknown).ToList() ?? [];
        return eor;
    }

    protected override int DataStartIndex => isLogPage ? ToolConstants.ResponseParseStartIndex : ToolConstants.EorResponseParseStartIndex;

    protected override MessageId GetRequestId(bool isSetPack) => IsAck(isSetPack) ? MessageId.QxCycleResultAck : base.GetRequestId(isSetPack);

    protected override byte[] GetRequestBody(IToolPage page, bool isSetPack) => IsAck(isSetPack) ? [] : base.GetRequestBody(page, isSetPack);

    protected override int GetResponseBodySize(bool isSetPack) => IsAck(isSetPack) ? 0 : base.GetResponseBodySize(isSetPack);

    protected override int GetWidth(PropertyInfo property) => property.Name switch
    {
        nameof(Eor.ToolLocation) => 0,
        nameof(Eor.FaultCodes) => 1,
        _ => base.GetWidth(property)
    };
}
