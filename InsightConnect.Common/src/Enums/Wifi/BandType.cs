/*
 * Byte-backed band choices: Two_Four_Ghz 0, Five_Ghz 1, Dual 2.
 */
namespace InsightConnect.Common.Enums.Wifi;

public enum BandType : byte
{
    Two_Four_Ghz,
    Five_Ghz,
    Dual
}
