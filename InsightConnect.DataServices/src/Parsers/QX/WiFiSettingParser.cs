using System.Reflection;
using InsightConnect.Common.Constants;
using InsightConnect.DataServices.Parsers.Base;
using InsightConnect.Models.PageParsers.Wifi;

namespace InsightConnect.DataServices.Parsers.QX;

/// <summary>
/// One Wi-Fi page (620 to 623). Layout version 1 has two pages, version 2 four; each page holds only its own fields.
/// </summary>
public class WiFiSettingParser(int parseVersion, int page) : QxPageParser<WiFiSetting>
{
    private static readonly string[] NetworkFields =
    [
        nameof(WiFiSetting.SecurityType), nameof(WiFiSetting.DhcpMode), nameof(WiFiSetting.DeviceIp), nameof(WiFiSetting.GatewayIp),
        nameof(WiFiSetting.NetmaskIp), nameof(WiFiSetting.ServerPort), nameof(WiFiSetting.ServerIp), nameof(WiFiSetting.BandType),
        nameof(WiFiSetting.EapMode), nameof(WiFiSetting.ServerType), nameof(WiFiSetting.TcpFlag)
    ];

    /// <summary>
    /// The fields of each page; a width of 0 is the width of the field's type.
    /// </summary>
    private static readonly Dictionary<(int Version, int Page), Dictionary<string, int>> Layouts = new()
    {
        [(1, ToolConstants.WifiPage_1)] = Layout(NetworkFields, (nameof(WiFiSetting.Ssid), 20), (nameof(WiFiSetting.WifiPassword), 20)),
        [(1, ToolConstants.WifiPage_2)] = Layout([nameof(WiFiSetting.ToolPort)],
            (nameof(WiFiSetting.UserIdentity), 30), (nameof(WiFiSetting.UserKey), 18), (nameof(WiFiSetting.MacAddress), 6)),
        [(2, ToolConstants.WifiPage_1)] = Layout([.. NetworkFields, nameof(WiFiSetting.DirectPairing), nameof(WiFiSetting.RoamingMode),
            nameof(WiFiSetting.RssiThreshold)], (nameof(WiFiSetting.Ssid), 32)),
        [(2, ToolConstants.WifiPage_2)] = Layout([nameof(WiFiSetting.ToolPort), nameof(WiFiSetting.Region)],
            (nameof(WiFiSetting.UserIdentity), 30), (nameof(WiFiSetting.MacAddress), 6), (nameof(WiFiSetting.ToolProtocolLicenses), 2)),
        [(2, ToolConstants.WifiPage_3)] = Layout([], (nameof(WiFiSetting.WifiPassword), 64)),
        [(2, ToolConstants.WifiPage_4)] = Layout([], (nameof(WiFiSetting.UserKey), 32), (nameof(WiFiSetting.Channels), 32)),
    };

    /// <summary>
    /// The Wi-Fi page layout version for the tool's Wi-Fi module version: 2 (four pages) from major version 2, else 1.
    /// </summary>
    public static int KnowWifiParseVersion(Version wifiVersion) => wifiVersion?.Major >= 2 ? 2 : 1;

    protected override int GetWidth(PropertyInfo property) =>
        Layouts.TryGetValue((parseVersion, page), out var layout) && layout.TryGetValue(property.Name, out var width)
            ? width == 0 ? base.GetWidth(property) : width
            : 0;

    private static Dictionary<string, int> Layout(string[] typedFields, params (string Name, int Width)[] sizedFields) =>
        sizedFields.Concat(typedFields.Select(name => (name, 0))).ToDictionary(f => f.Item1, f => f.Item2);
}
