/*
 * Byte-backed EAP methods: TLS 0, PEAP 1, TTLS 2; TLS is the default.
 */
namespace InsightConnect.Common.Enums.Wifi;

public enum EapMode : byte
{
    TLS,
    PEAP,
    TTLS
}
