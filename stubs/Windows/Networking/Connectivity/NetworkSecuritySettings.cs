// Stand-in for Windows.Networking.Connectivity (WinRT): the security of a network a Wi-Fi scan reports.
namespace Windows.Networking.Connectivity;

public enum NetworkAuthenticationType
{
    Open80211 = 1,
    SharedKey80211,
    Wpa,
    WpaPsk,
    Rsna,
    RsnaPsk,
    Wpa3Enterprise192Bits,
    Wpa3Sae
}

public class NetworkSecuritySettings
{
    public NetworkAuthenticationType NetworkAuthenticationType { get; init; }
}
