using System.Net;
using InsightConnect.Common.Enums.Wifi;
using InsightConnect.Models.PageParsers.QX;

namespace InsightConnect.Models.PageParsers.Accessory;

/// <summary>
/// IP settings for an Ethernet accessory.
/// </summary>
public class Ethernet : QXBasePage
{
    /// <summary>
    /// Gets or sets the Dynamic Host Configuration Protocol (DHCP) mode for network configuration.
    /// <para/>
    /// <see cref="IpMode.Dhcp"/> or <see cref="IpMode.Static"/>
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
    /// The IPAddress instances are shared with the original. Assigning a new address to the copy
    /// does not change the original.
    /// </summary>
    public Ethernet DeepCopy() => (Ethernet)MemberwiseClone();
}
