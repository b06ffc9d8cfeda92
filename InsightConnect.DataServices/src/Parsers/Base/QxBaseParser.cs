using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Interfaces.Parsers;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Interfaces.ToolPage;

namespace InsightConnect.DataServices.Parsers.Base;

/// <summary>
/// The one place that builds and checks a QX (and Accessory) frame. Every frame, both ways, is
/// <c>Location (uint) · message id (1 byte) · body · Crc (1 byte)</c>, integers little-endian:
/// <list type="bullet">
/// <item>page get: body PageId (ushort); reply <see cref="MessageAckId.GetPageAck"/>, body PageId · 64 data bytes.</item>
/// <item>page set: body PageId · 64 data bytes (a raw file chunk may be longer); reply <see cref="MessageAckId.SetPageAck"/>, body PageId.
/// The extended ids work the same way on their own page numbering.</item>
/// <item>specific command: body Command · Data (ushort); accessory sub-command: Command · SubCommand · Data. The reply echoes the body.</item>
/// <item>date and time: body the 8 bytes of <see cref="ConverterExtension.GetBytes{T}"/>; the reply echoes it.</item>
/// <item>end of result pushed by the tool: id 4, body 64 data bytes; its ack: <see cref="MessageId.QxCycleResultAck"/>, empty body.</item>
/// </list>
/// Page data thus starts at <see cref="ToolConstants.ResponseParseStartIndex"/> (at <see cref="ToolConstants.EorResponseParseStartIndex"/>
/// in a pushed result). The ack id is the <see cref="MessageAckId"/> of the request id. Crc is the sum of every byte before it,
/// cut to 8 bits. A request carries the page's Location; a reply carries the tool's.
/// </summary>
public abstract class QxBaseParser<TResult> : IToolMessageParser<TResult>
{
    /// <summary>
    /// Location and message id.
    /// </summary>
    protected const int HeaderSize = 5;

    private static int _requestCount;

    #region Frame

    public static byte GetChecksum(byte[] frame, int length)
    {
        byte sum = 0;
        for (var i = 0; i < length; i++)
            sum += frame[i];
        return sum;
    }

    public static byte[] BuildFrame(uint location, byte messageId, byte[] body)
    {
        var frame = new byte[HeaderSize + body.Length + 1];
        frame.SetValueToResponse(location, (0, 4), 0);
        frame[4] = messageId;
        body.CopyTo(frame, HeaderSize);
        frame[^1] = GetChecksum(frame, frame.Length - 1);
        return frame;
    }

    #endregion Frame

    #region IToolMessageParser

    public byte[] GetMessagePacket(IToolPage page, bool isSetPack = true)
    {
        var location = page switch { IQXPage p => p.Location, IQXCommandPage c => c.Location, _ => 0u };
        return BuildFrame(location, (byte)GetRequestId(isSetPack), GetRequestBody(page, isSetPack));
    }

    /// <summary>
    /// Unique per call: retries of one request share it, so a reply that comes late is still taken, while a later
    /// request, even for the same page, is sent again instead of getting an earlier reply.
    /// </summary>
    public object GetMessageIdentifier(IToolPage page, bool isSetPack)
    {
        var target = page switch { IQXPage p => p.PageId, IQXCommandPage c => c.Command, _ => 0 };
        return $"{GetType().Name} {GetRequestId(isSetPack)} {target} #{Interlocked.Increment(ref _requestCount)}";
    }

    public bool IsValidResponse(byte[] response, bool isSetPack, IToolPage page, out string errorMessage, ILocalizationService localizationService)
    {
        var key = response is null ? LocalizationKeys.Error_Response_NoResponse
            : response.Length < HeaderSize + GetResponseBodySize(isSetPack) + 1 ? LocalizationKeys.Error_Response_Invalid
            : response[^1] != GetChecksum(response, response.Length - 1) ? LocalizationKeys.Error_Response_Checksum_Failed
            : response[4] != (byte)GetAckId(GetRequestId(isSetPack)) ? LocalizationKeys.Error_Response_Unrecognized
            : !IsExpectedReply(response, page) ? LocalizationKeys.Error_Response_Invalid
            : null;
        errorMessage = key is null ? string.Empty : localizationService.GetValue(key);
        return key is null;
    }

    public abstract object Parse(byte[] response, bool isSetPack);

    #endregion IToolMessageParser

    #region Protected Methods

    protected abstract MessageId GetRequestId(bool isSetPack);

    protected abstract byte[] GetRequestBody(IToolPage page, bool isSetPack);

    /// <summary>
    /// The smallest body a valid reply has.
    /// </summary>
    protected abstract int GetResponseBodySize(bool isSetPack);

    protected virtual MessageAckId GetAckId(MessageId requestId) => requestId switch
    {
        MessageId.GetPage => MessageAckId.GetPageAck,
        MessageId.SetPage => MessageAckId.SetPageAck,
        MessageId.GetExtendedPage => MessageAckId.GetExtendedPageAck,
        MessageId.SetExtendedPage => MessageAckId.SetExtendedPageAck,
        MessageId.SetDateTime => MessageAckId.SetDateTimeAck,
        _ => MessageAckId.SpecificCommandAck
    };

    /// <summary>
    /// Checks that the reply answers this request (its page, say) once its frame is known to be sound.
    /// </summary>
    protected virtual bool IsExpectedReply(byte[] response, IToolPage page) => true;

    /// <summary>
    /// Copies the frame header (Location, message id, Crc) into <paramref name="page"/>.
    /// </summary>
    protected static T ReadHeader<T>(T page, byte[] response) where T : IToolPage
    {
        var location = response.GetValueFromResponse<uint>((0, 4), 0);
        if (page is IQXPage qxPage) qxPage.Location = location;
        if (page is IQXCommandPage commandPage) commandPage.Location = location;
        page.MessageId = response[4];
        page.Crc = response[^1];
        return page;
    }

    #endregion Protected Methods
}
