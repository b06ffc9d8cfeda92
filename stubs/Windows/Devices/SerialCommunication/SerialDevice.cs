// Stand-in for Windows.Devices.SerialCommunication.SerialDevice (WinRT): gives the port path of a listed device.
namespace Windows.Devices.SerialCommunication;

public sealed class SerialDevice : IDisposable
{
    public string PortName { get; private init; } = string.Empty;

    public static string GetDeviceSelector() => "serial";

    /// <summary>
    /// Null for an id that is not the attached tool, as for a device that has gone.
    /// </summary>
    public static Task<SerialDevice?> FromIdAsync(string deviceId) =>
        Task.FromResult(deviceId == ToolPortSetting.DeviceId ? new SerialDevice { PortName = ToolPortSetting.PortPath! } : null);

    public void Dispose()
    {
    }
}
