/*
 * Scans for nearby Wi-Fi networks through the Windows WiFiAdapter API and turns each distinct
 * network into a WifiDevice. One shared instance is created lazily. GetDevices asks for access and
 * scans the first adapter. It keeps the strongest entry for each SSID and authentication type
 * pair. It then maps authentication, PHY kind and frequency into localized security text, a
 * standard number and a band. A COMException thrown during this work returns whatever was
 * collected so far, which may be an empty list.
 */
using Windows.Devices.WiFi;
using Windows.Networking.Connectivity;
using InsightConnect.Communications.Helper;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Communications;
using System.Linq;
using System.Runtime.InteropServices;

namespace InsightConnect.Communications.Platforms.Windows.WiFi;

internal class WifiService : IWifiService
{
    /// <summary>
    /// Lazy with a factory and no mode argument uses thread-safe construction, so concurrent first
    /// callers all get the same WifiService.
    /// </summary>
    private static readonly Lazy<IWifiService> _lazyInstance = new(() => { return new WifiService(); });
    
    public static IWifiService Instance => _lazyInstance.Value;

    public async Task<IList<IRDevice>> GetDevices(ILocalizationService localizationService)
    {
        var results = new List<IRDevice>();
        
        try
        {
            var access = await WiFiAdapter.RequestAccessAsync();
            // Any status other than Allowed skips scanning, and the caller gets an empty list.
            if (access == WiFiAccessStatus.Allowed)
            {
                var adapters = await WiFiAdapter.FindAllAdaptersAsync();
                if (adapters.Count > 0)
                {
                    // Only the first adapter is scanned; any other adapters are ignored.
                    var adapter = adapters[0];
                    await adapter.ScanAsync();
                    
                    // Networks with an empty SSID are dropped. Sorting by RSSI before grouping
                    // makes First() the strongest entry, because GroupBy keeps source order within
                    // each group. For example, two "Home"/RsnaPsk entries at -70 and -45 dBm
                    // reduce to the -45 one.
                    var uniqueNetworks = adapter.NetworkReport.AvailableNetworks
                        .Where(network => !string.IsNullOrEmpty(network.Ssid))
                        .OrderByDescending(network => network.NetworkRssiInDecibelMilliwatts)
                        .GroupBy(network => new { network.Ssid, network.SecuritySettings.NetworkAuthenticationType })
                        .Select(n => n.First());

                    foreach (var network in uniqueNetworks)
                    {
                        // The band uses integer division from kHz to MHz, so 5180000 kHz becomes
                        // 5180.
                        results.Add(new WifiDevice
                        {
                            Name = network.Ssid,
                            MacAddress = network.Bssid,
                            SignalStrength = network.NetworkRssiInDecibelMilliwatts,
                            Security = this.GetSecurityType(network.SecuritySettings.NetworkAuthenticationType, localizationService),
                            Protocol = WifiHelper.GetWifiStandard(this.GetWifiStandardValue(network.PhyKind), localizationService),
                            NetworkBand = WifiHelper.GetNetworkBand(network.ChannelCenterFrequencyInKilohertz / 1000)
                        });
                    }
                }
            }
        }
        catch (COMException) { }

        return results;
    }
    
    /// <summary>
    /// Turns an authentication type into a localized label. Any type not listed here, such as Wpa3
    /// or Ihv, falls to the default key.
    /// </summary>
    private string GetSecurityType(NetworkAuthenticationType authenticationType, ILocalizationService localizationService)
    {
        switch (authenticationType)
        {
            case NetworkAuthenticationType.Open80211:
                return localizationService.GetValue("Common_Open");
            case NetworkAuthenticationType.SharedKey80211:
                return localizationService.GetValue("WifiSetupPage_SecurityType_Wep");
            case NetworkAuthenticationType.Wpa:
                return localizationService.GetValue("WifiSetupPage_SecurityType_Wpa_Eap");
            case NetworkAuthenticationType.WpaPsk:
                return localizationService.GetValue("WifiSetupPage_SecurityType_Wpa_Psk");
            case NetworkAuthenticationType.Rsna:
                return localizationService.GetValue("WifiSetupPage_SecurityType_Wpa2_Eap");
            case NetworkAuthenticationType.RsnaPsk:
                return localizationService.GetValue("WifiSetupPage_SecurityType_Wpa2_psk");
            case NetworkAuthenticationType.Wpa3Enterprise192Bits:
                return localizationService.GetValue("WifiSetupPage_SecurityType_Wpa3_Eap");
            case NetworkAuthenticationType.Wpa3Sae:
                return localizationService.GetValue("WifiSetupPage_SecurityType_Wpa3_Psk");
            default:
                return localizationService.GetValue("Common_Unkown");
        }
    }
    
    /// <summary>
    /// Gives the generation number that is passed to WifiHelper.GetWifiStandard. Every PHY kind
    /// other than HT, Vht and HE returns -1.
    /// </summary>
    private int GetWifiStandardValue(WiFiPhyKind phyKind)
    {
        switch (phyKind)
        {
            // https://docs.microsoft.com/en-us/uwp/api/windows.devices.wifi.wifiphykind?view=winrt-22621
            case WiFiPhyKind.HT: // 802.11n
                return 4;
            case WiFiPhyKind.Vht: // 802.11ac
                return 5;
            case WiFiPhyKind.HE: // 802.11ax
                return 6;
            default:
                return -1;
        }
    }
}
