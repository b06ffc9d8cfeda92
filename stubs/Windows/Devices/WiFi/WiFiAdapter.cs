// Stand-in for Windows.Devices.WiFi (WinRT): one adapter whose scan reads the networks around from a setting file.
using System.Text.Json;
using System.Text.Json.Serialization;
using Windows.Networking.Connectivity;

namespace Windows.Devices.WiFi;

public enum WiFiAccessStatus
{
    Unspecified,
    Allowed
}

/// <summary>
/// Radio kind of a network; 0 stands for a kind not named here.
/// </summary>
public enum WiFiPhyKind
{
    HT = 1,
    Vht,
    HE
}

/// <summary>
/// The machine has a Wi-Fi adapter when INSIGHT_WIFI_NETWORKS names a setting file: a JSON array of networks
/// written with the property names of <see cref="WiFiAvailableNetwork"/>, enums by name, e.g.
/// [{"Ssid":"Line 1","Bssid":"00:11:22:33:44:55","NetworkRssiInDecibelMilliwatts":-48,
///   "SecuritySettings":{"NetworkAuthenticationType":"RsnaPsk"},"PhyKind":"HE","ChannelCenterFrequencyInKilohertz":5180000}].
/// </summary>
public class WiFiAdapter
{
    private static readonly JsonSerializerOptions _jsonOptions = new() { Converters = { new JsonStringEnumConverter() } };

    private static string? SettingFile => Environment.GetEnvironmentVariable("INSIGHT_WIFI_NETWORKS");

    public WiFiNetworkReport NetworkReport { get; private set; } = new();

    public static Task<WiFiAccessStatus> RequestAccessAsync() => Task.FromResult(WiFiAccessStatus.Allowed);

    public static Task<IReadOnlyList<WiFiAdapter>> FindAllAdaptersAsync()
    {
        IReadOnlyList<WiFiAdapter> adapters = string.IsNullOrEmpty(SettingFile) ? [] : [new WiFiAdapter()];
        return Task.FromResult(adapters);
    }

    /// <summary>
    /// Reads the setting file again, so a changed file shows on the next scan; a missing file finds nothing.
    /// </summary>
    public async Task ScanAsync()
    {
        var networks = File.Exists(SettingFile)
            ? JsonSerializer.Deserialize<List<WiFiAvailableNetwork>>(await File.ReadAllTextAsync(SettingFile), _jsonOptions)
            : null;
        NetworkReport = new WiFiNetworkReport { AvailableNetworks = networks ?? [] };
    }
}

public class WiFiNetworkReport
{
    public IReadOnlyList<WiFiAvailableNetwork> AvailableNetworks { get; init; } = [];
}

public class WiFiAvailableNetwork
{
    public string Ssid { get; init; } = string.Empty;
    public string Bssid { get; init; } = string.Empty;
    public double NetworkRssiInDecibelMilliwatts { get; init; }
    public NetworkSecuritySettings SecuritySettings { get; init; } = new();
    public WiFiPhyKind PhyKind { get; init; }
    public int ChannelCenterFrequencyInKilohertz { get; init; }
}
