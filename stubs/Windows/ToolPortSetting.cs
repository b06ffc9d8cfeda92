// Stand-in for the Windows device registry as UsbService sees it: the one attached tool is the simulated tool.
namespace Windows;

/// <summary>
/// Reads which tool is attached: INSIGHT_TOOL_PORT names the serial port path (the simulated tool's pty link),
/// INSIGHT_TOOL_FAMILY its family (qx, rts, clutch or accessory). The family gives the USB vendor and product
/// ID of that family's serial adapter.
/// </summary>
internal static class ToolPortSetting
{
    private static readonly Dictionary<string, string> _adapterIds = new(StringComparer.OrdinalIgnoreCase)
    {
        ["qx"] = "VID_1B7B&PID_0012",
        ["rts"] = "VID_1B7B&PID_0022",
        ["clutch"] = "VID_067B&PID_23A3",
        ["accessory"] = "VID_0525&PID_A4A7",
    };

    public static string? PortPath => Environment.GetEnvironmentVariable("INSIGHT_TOOL_PORT");

    public static string? Family => Environment.GetEnvironmentVariable("INSIGHT_TOOL_FAMILY");

    /// <summary>
    /// The device id of the attached tool, shaped as Windows shows a USB serial device
    /// (USB\VID_xxxx&amp;PID_yyyy\instance, the instance being the port path); null when no tool is set or its
    /// port does not exist (unplugged).
    /// </summary>
    public static string? DeviceId =>
        PortPath is { Length: > 0 } port && File.Exists(port) && Family is { } family && _adapterIds.TryGetValue(family, out var vidPid)
            ? $@"USB\{vidPid}\{port}"
            : null;
}
