using System.Reflection;
using InsightConnect.Common.Enums;
using InsightConnect.Interfaces.Parsers;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Interfaces.ToolPage;
using InsightConnect.Models.PageParsers.Revolution;

namespace InsightConnect.DataServices.Parsers.Revolution;

/// <summary>
/// An RTS or Clutch message on <see cref="RtsFrameCodec"/>. A get sends <paramref name="getId"/> with the
/// selector of the page (nothing without a page) and parses the reply to <typeparamref name="TResult"/>.
/// A set sends <paramref name="setId"/> with the whole model and parses the reply to a
/// <see cref="BaseRtsSetResponse"/>. A message without a set id is read-only: its set packet is the reply
/// the tool sends for the model, which is how backups store it.
/// </summary>
public abstract class BaseRtsParser<TResult>(MessageId getId, MessageId? setId = null) : IToolMessageParser<TResult>
    where TResult : BaseRtsMessage, new()
{
    private static int _requestCount;

    /// <summary>
    /// The selector a get request carries for <paramref name="page"/>.
    /// </summary>
    protected virtual byte[] GetSelector(TResult page) => [];

    /// <summary>
    /// Whether <paramref name="property"/> is sent for the message <paramref name="model"/>.
    /// </summary>
    protected virtual bool IsField(PropertyInfo property, IToolPage model) => true;

    public virtual byte[] GetMessagePacket(IToolPage page, bool isSetPack = true)
    {
        if (isSetPack && page is not null)
            return RtsFrameCodec.Build(setId is { } id ? (byte)id : GetAckId((byte)getId), RtsFrameCodec.Write(page, p => IsField(p, page)));

        return RtsFrameCodec.Build((byte)getId, page is TResult request ? GetSelector(request) : []);
    }

    /// <summary>
    /// Unique per call, as <see cref="Base.QxBaseParser{TResult}.GetMessageIdentifier"/> is: a request equal to the one
    /// before is sent again instead of getting the earlier reply.
    /// </summary>
    public virtual object GetMessageIdentifier(IToolPage page, bool isSetPack) =>
        $"{GetType().Name} {Convert.ToHexString(GetMessagePacket(page, isSetPack))} #{Interlocked.Increment(ref _requestCount)}";

    public bool IsValidResponse(byte[] response, bool isSetPack, IToolPage page, out string errorMessage, ILocalizationService localizationService)
    {
        var errorKey = RtsFrameCodec.GetErrorKey(response, GetAckId(GetMessagePacket(page, isSetPack)[3]));
        errorMessage = errorKey is null ? string.Empty : localizationService.GetValue(errorKey);
        return errorKey is null;
    }

    public virtual object Parse(byte[] response, bool isSetPack)
    {
        if (isSetPack && setId is not null)
            return RtsFrameCodec.ReadStatus(new BaseRtsSetResponse(), response);

        var result = new TResult();
        return RtsFrameCodec.Read(result, response, p => IsField(p, result));
    }

    /// <summary>
    /// A reply carries its request id with the high bit set (<see cref="MessageAckId"/>).
    /// </summary>
    private static byte GetAckId(byte requestId) => (byte)(requestId | 0x80);
}
