using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Models.Interfaces.ToolPage;
using InsightConnect.Models.PageParsers.Revolution;

namespace InsightConnect.DataServices.Parsers.Revolution;

/// <summary>
/// An RTS cycle result, pushed by the tool (<see cref="MessageId.CycleResult"/>) or read from the cycle log
/// by its location. Both parse to <see cref="RtsEor"/>; the set packet is the acknowledgement of a pushed
/// result, <see cref="MessageId.CycleResultAck"/> with its cycle location.
/// </summary>
public class RtsEorParser() : BaseRtsParser<RtsEor>(MessageId.GetCycleLog)
{
    protected override byte[] GetSelector(RtsEor page) => page.CycleLocationNumber.GetBytes();

    public override byte[] GetMessagePacket(IToolPage page, bool isSetPack = true) =>
        isSetPack ? RtsFrameCodec.Build((byte)MessageId.CycleResultAck, GetSelector((RtsEor)page)) : base.GetMessagePacket(page, false);
}
