using System.Collections.ObjectModel;

namespace InsightConnect.Models.PageParsers.QX;

/// <summary>
/// Represents the configuration and state settings for a wireless radio module, including identifiers, power, and
/// pairing information.
/// </summary>
/// <remarks>This class encapsulates all relevant parameters required to manage the operation, status, and
/// identification of a wireless radio module. All properties are mutable except for the response data, which is
/// read-only. Use the DeepCopy method to create an independent clone of the current instance. This is useful when
/// copying configuration or state to avoid unintended modifications to the original object.</remarks>
public class RadioSetting(ReadOnlyCollection<byte> response) : QXBasePage
{
    public RadioSetting() : this(ReadOnlyCollection<byte>.Empty) { }

    /// <summary>
    /// The raw bytes of the radio page.
    /// </summary>
    public ReadOnlyCollection<byte> Response { get; private set; } = response;

    /// <summary>
    /// Gets or sets the MAC address used for wireless communication.
    /// </summary>
    public byte[] MacAddress { get; set; }

    /// <summary>
    /// Gets or sets the PAN identifier.
    /// </summary>
    public ushort PanId { get; set; }

    /// <summary>
    /// Gets or sets the radio frequency channel to be used for communication.
    /// </summary>
    public byte RfChannel { get; set; }

    /// <summary>
    /// Gets or sets the transmission power level for the radio module.
    /// Range: 0x00–0x05 (0–5 dBm).
    /// </summary>
    public byte TxPower { get; set; }

    /// <summary>
    /// Gets or sets the MAC address of the paired tool.
    /// </summary>
    public byte[] RemoteMacAddress { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether wireless communication is enabled.
    /// </summary>
    public bool IsWirelessEnable { get; set; }

    /// <summary>
    /// Gets or sets the signal strength of the wireless connection.
    /// </summary>
    public byte WirelessSignalStrength { get; set; }

    /// <summary>
    /// Gets or sets the packet identifier used to uniquely identify this packet id.
    /// </summary>
    public bool PacketId { get; set; }

    /// <summary>
    /// The radio version as raw bytes.
    /// </summary>
    public byte[] RadioVersion { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the tools are paired.
    /// </summary>
    public bool IsPaired { get; set; }

    /// <summary>
    /// Gets or sets the total number of packets sent.
    /// </summary>
    public uint TxPacketCount { get; set; }

    /// <summary>
    /// Gets or sets the number of packets received during the last communication session.
    /// </summary>
    public uint RxPacketCount { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this is a Wi-Fi module.
    /// </summary>
    public byte IsWirelessInit { get; set; }

    /// <summary>
    /// Gets or sets the current wireless state.
    /// </summary>
    public bool WirelessState { get; set; }

    /// <summary>
    /// MacAddress, RemoteMacAddress and RadioVersion are copied as well, so changing a byte in the
    /// copy leaves the original as it is.
    /// </summary>
    public RadioSetting DeepCopy()
    {
        var copy = (RadioSetting)MemberwiseClone();
        (copy.MacAddress, copy.RemoteMacAddress, copy.RadioVersion) = (MacAddress?.ToArray(), RemoteMacAddress?.ToArray(), RadioVersion?.ToArray());
        return copy;
    }
}
