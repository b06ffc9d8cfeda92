// Stand-in for Windows.Devices.Enumeration.DeviceInformation (WinRT): lists the simulated tool's serial port.
namespace Windows.Devices.Enumeration;

public class DeviceInformation
{
    public string Id { get; private init; } = string.Empty;

    /// <summary>
    /// Every selector asks for serial devices here; the list holds the attached tool, if any.
    /// </summary>
    public static Task<IReadOnlyList<DeviceInformation>> FindAllAsync(string selector)
    {
        IReadOnlyList<DeviceInformation> devices = ToolPortSetting.DeviceId is { } id ? [new DeviceInformation { Id = id }] : [];
        return Task.FromResult(devices);
    }
}
