using InsightConnect.Common.Enums;
using InsightConnect.Models.Responses;

namespace InsightConnect.Interfaces.Communications;

/// <summary>
/// The serial port of a tool attached over USB.
/// </summary>
public interface IUsbService
{
    event EventHandler<byte[]> DataReceived;

    event EventHandler DeviceDisconnected;

    Task<Response<ToolFamily>> Connect();

    bool Disconnect();

    bool SendData(byte[] data);
}
