using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Interfaces.ToolPage;

namespace InsightConnect.Interfaces.Parsers;

/// <summary>
/// Builds the packet for a tool page, names the request, checks the tool's reply and parses it.
/// </summary>
public interface IToolMessageParser
{
    /// <summary>
    /// The set packet is the default, so a parsed page can be turned back into the bytes the tool sends.
    /// </summary>
    byte[] GetMessagePacket(IToolPage page, bool isSetPack = true);

    /// <summary>
    /// Task state that pairs a reply with its request.
    /// </summary>
    object GetMessageIdentifier(IToolPage page, bool isSetPack);

    /// <summary>
    /// The response is null when the tool did not answer in time.
    /// </summary>
    bool IsValidResponse(byte[] response, bool isSetPack, IToolPage page, out string errorMessage, ILocalizationService localizationService);

    object Parse(byte[] response, bool isSetPack);
}

/// <summary>
/// A parser whose get reply parses to <typeparamref name="TResult"/>, so callers can infer the result type.
/// </summary>
public interface IToolMessageParser<TResult> : IToolMessageParser
{
}
