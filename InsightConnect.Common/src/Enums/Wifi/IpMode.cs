/*
 * Byte-backed addressing choice, where Static is 0 and Dynamic is 1.
 */
namespace InsightConnect.Common.Enums.Wifi;

public enum IpMode : byte
{
    Static,
    Dynamic
}
