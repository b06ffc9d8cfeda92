using InsightConnect.Common.Enums;
using InsightConnect.Interfaces.Parsers;
using InsightConnect.Models.Communications;
using InsightConnect.Models.Interfaces.ToolPage;
using InsightConnect.Models.Responses;

namespace InsightConnect.Interfaces.Communications;

/// <summary>
/// The connection to the tool over the chosen communication mode, and request/reply exchange with it.
/// </summary>
public interface ICommunicator
{
    bool IsToolConnected { get; }

    ToolFamily ToolFamily { get; }

    CommunicationMode CommunicationType { get; }

    bool IsCurrentStateEnabled { get; }

    event EventHandler<byte[]>? ToolResponseReceived;

    event EventHandler<byte[]>? EorReceived;

    event EventHandler<bool>? ToolStateChanged;

    void Initialise(CommunicationMode mode);

    /// <summary>
    /// A USB tool is found by its port, so no device is passed.
    /// </summary>
    Task<Response> ConnectAsync(IRDevice? device = null);

    Task<bool> DisconnectAsync();

    Task<IList<IRDevice>> GetDevices();

    bool UnPairDevice(IRDevice iRDevice);

    /// <summary>
    /// Returns null when the tool does not answer within the retries.
    /// </summary>
    Task<byte[]> SendDataAsync(byte[] data, object taskState, int timeOutMs = 1000, int retryCount = 3, bool canLogPacket = true);

    Task<Response<TOut>> SetToolMessage<TOut>(IToolMessageParser parser, IToolPage page, bool isSetPack, int timeOutMs = 1000, int retryCount = 3, bool canLogPacket = true);

    IList<CommunicationMode> SupportedCommunicationModes();
}
