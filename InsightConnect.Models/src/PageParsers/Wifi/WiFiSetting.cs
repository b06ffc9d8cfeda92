using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using InsightConnect.Common.Enums.Wifi;
using InsightConnect.Models.PageParsers.QX;

namespace InsightConnect.Models.PageParsers.Wifi;

/// <summary>
/// Represents the Wi-Fi configuration settings for the wand tool, including network credentials, IP addressing, security, and regional parameters.
/// </summary>
/// <remarks>Use this class to configure and persist Wi-Fi connectivity options for the wand tool. Properties
/// support both DHCP and static IP addressing, as well as various security modes and server types. The class is
/// suitable for both basic and advanced configuration scenarios, including regional and direct pairing options.</remarks>
public class WiFiSetting(ReadOnlyCollection<byte> response) : QXBasePage
{
    /// <summary>
    /// This holds the raw page bytes the settings were built from. Only this class can set it.
    /// </summary>
    public ReadOnlyCollection<byte> Response { get; private set; } = response;

    /// <summary>
    /// Gets or sets the SSID (Service Set Identifier) of the wireless network.
    /// </summary>
    public string Ssid { get; set; }

    /// <summary>
    /// Gets or sets the type of security protocol used for Wi-Fi connection.
    /// </summary>
    public SecurityType SecurityType { get; set; }

    /// <summary>
    /// Gets or sets the password for accessing the Wi-Fi network.
    /// </summary>
    public string WifiPassword { get; set; }

    /// <summary>
    /// Gets or sets the Dynamic Host Configuration Protocol (DHCP) mode for network configuration.
    /// </summary>
    public IpMode DhcpMode { get; set; }

    /// <summary>
    /// Gets or sets the IP address assigned to the device.
    /// </summary>
    public IPAddress DeviceIp { get; set; }

    /// <summary>
    /// Gets or sets the IP address of the network gateway.
    /// </summary>
    public IPAddress GatewayIp { get; set; }

    /// <summary>
    /// Gets or sets the network mask (netmask) used to determine the subnet for the device's IP address.
    /// </summary>
    public IPAddress NetmaskIp { get; set; }

    /// <summary>
    /// Gets or sets the port number used by the server for network communication.
    /// </summary>
    public ushort ServerPort { get; set; }

    /// <summary>
    /// Gets or sets the IP address of the server.
    /// </summary>
    public IPAddress ServerIp { get; set; }

    /// <summary>
    /// Gets or sets the type of band for network configurations.
    /// </summary>
    public BandType BandType { get; set; }

    /// <summary>
    /// Gets or sets the EAP mode May Level 1 or Level 2 authentication.
    /// </summary>
    public EapMode EapMode { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the server is a server or client.
    /// <see cref="ServerType.Server"/> or <see cref="ServerType.Client"/>.
    /// </summary>
    public ServerType ServerType { get; set; }

    /// <summary>
    /// Gets or sets the TCP flag indicating whether the tool operates in server or client mode over TCP.
    /// </summary>
    public ToolAs TcpFlag { get; set; }

    /// <summary>
    /// Gets or sets the TCP port number configured for tool.
    /// </summary>
    public ushort ToolPort { get; set; }

    /// <summary>
    /// Gets or sets the user's identity information.
    /// </summary>
    public string UserIdentity { get; set; }

    /// <summary>
    /// Gets or sets the user key used for authentication or identification purposes.
    /// </summary>
    public string UserKey { get; set; }

    /// <summary>
    /// Gets or sets the MAC address of Wifi module.
    /// </summary>
    public byte[] MacAddress { get; set; }

    /// <summary>
    /// Gets or sets the regional configuration for the Wi-Fi module.
    /// </summary>
    public WifiRegion Region { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether pairing should occur automatically without user intervention.
    /// </summary>
    public bool DirectPairing { get; set; }

    /// <summary>
    /// Gets or sets the operational channel for the Wi-Fi module.
    /// </summary>
    public long Channel { get; set; }

    /// <summary>
    /// Gets or sets the list of channels based on the model and Region.
    /// </summary>
    public List<int> Channels { get; set; } = new List<int>();

    /// <summary>
    /// Gets or sets the method by which the tool selects or scans for a new access point (AP) during roaming.
    /// </summary>
    public RoamingMode RoamingMode { get; set; }

    /// <summary>
    /// Gets or sets RSSI threshold in dBm for AP roaming.
    /// </summary>
    public byte RssiThreshold { get; set; }

    /// <summary>
    /// Gets or sets the list of protocol licenses supported by the tool.
    /// </summary>
    public List<ToolProtocolLicense> ToolProtocolLicenses { get; set; } = new List<ToolProtocolLicense>();

    /// <summary>
    /// MemberwiseClone copies each field one level deep. The Channels and ToolProtocolLicenses
    /// lists, the MacAddress array and the IPAddress instances are shared with the original, so
    /// changing an item in them changes both objects. Assigning a new value to a property changes
    /// only the copy.
    /// </summary>
    public WiFiSetting DeepCopy() => (WiFiSetting)MemberwiseClone();
}
