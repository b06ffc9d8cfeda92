/*
 * Byte-backed security types numbered 0 to 7; the WPA3 entries follow WEP at 6 and 7.
 */
namespace InsightConnect.Common.Enums.Wifi;

public enum SecurityType : byte
{
    Open,
    WPA_PSK,
    WPA2_PSK,
    WPA_EAP,
    WPA2_EAP,
    WEP,
    WPA3_PSK,
    WPA3_EAP
}
