using System.Collections.ObjectModel;
using InsightConnect.Models.PageParsers.Wifi;

namespace InsightConnect.Models.PageParsers.Revolution;

/// <summary>
/// One page of Wi-Fi settings for an RTS tool.
/// </summary>
public class RtsWifi : BaseRtsMessage
{
    public RtsWifi()
    {
        // Starts with an empty response so that WiFiSetting is never null.
        WiFiSetting = new WiFiSetting(ReadOnlyCollection<byte>.Empty);
    }

    /// <summary>
    /// Gets or sets the page number associated with the Wi-Fi configuration.
    /// </summary>
    public byte PageNumber { get; set; }

    /// <summary>
    /// Gets or sets the Wi-Fi configuration and credentials used for network connectivity.
    /// </summary>
    public WiFiSetting WiFiSetting { get; set; }

    /// <summary>
    /// The copy shares the same WiFiSetting instance. To edit the settings on their own, call
    /// WiFiSetting.DeepCopy as well.
    /// </summary>
    public RtsWifi DeepCopy() => (RtsWifi)MemberwiseClone();
}
