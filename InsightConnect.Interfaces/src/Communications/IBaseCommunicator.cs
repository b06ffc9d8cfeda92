using InsightConnect.Common.Enums;
using InsightConnect.Models.Communications;
using InsightConnect.Models.Responses;

namespace InsightConnect.Interfaces.Communications;

/// <summary>
/// One transport (USB, BLE or Wi-Fi) to a tool.
/// </summary>
public interface IBaseCommunicator
{
    CommunicationMode CommunicationMode { get; }

    bool IsCurrentStateEnabled { get; }

    event EventHandler<byte[]>? DataReceived;

    event EventHandler? DeviceDisconnected;

    /// <summary>
    /// On success the response carries the family of the connected tool.
    /// </summary>
    Task<Response<ToolFamily>> Connect(IRDevice device);

    Task<bool> Disconnect();

    Task<IList<IRDevice>> GetDevices();

    bool UnPairDevice(IRDevice iRDevice);

    Task<bool> SendDataAsync(byte[] data);
}
