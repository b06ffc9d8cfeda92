using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.Models.Interfaces.ToolPage;
using InsightConnect.Models.PageParsers.ClutchTool;

namespace InsightConnect.DataServices.Parsers.ClutchTool;

/// <summary>
/// A clutch cycle result, pushed by the tool (<see cref="MessageId.CycleResult"/>) or read from the cycle
/// log; a get without a page reads the last result. Both parse to <see cref="ClutchEor"/>; the set packet is
/// the acknowledgement of a pushed result, <see cref="MessageId.CycleResultAck"/> with its cycle location.
/// </summary>
public class ClutchEorParser() : BaseRtsParser<ClutchEor>(MessageId.GetCycleLog)
{
    protected override byte[] GetSelector(ClutchEor page) => page.CycleLocationNumber.GetBytes();

    public override byte[] GetMessagePacket(IToolPage page, bool isSetPack = true) =>
        isSetPack ? RtsFrameCodec.Build((byte)MessageId.CycleResultAck, GetSelector((ClutchEor)page)) : base.GetMessagePacket(page, false);
}
