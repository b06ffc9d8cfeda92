using InsightConnect.Common.Enums;
using InsightConnect.Models.Interfaces.ToolPage;
using InsightConnect.Models.PageParsers.Revolution;

namespace InsightConnect.DataServices.Parsers.Revolution;

/// <summary>
/// A command: <paramref name="messageId"/> always carries the whole request model, get or set, and the
/// reply's status parses to <typeparamref name="TResult"/>.
/// </summary>
public abstract class BaseRtsCommandParser<TResult>(MessageId messageId) : BaseRtsParser<TResult>(messageId, messageId)
    where TResult : BaseRtsSetResponse, new()
{
    public override byte[] GetMessagePacket(IToolPage page, bool isSetPack = true) => base.GetMessagePacket(page, true);

    public override object Parse(byte[] response, bool isSetPack) => RtsFrameCodec.ReadStatus(new TResult(), response);
}
