/*
 * Roaming choices Off 0, Normal 1 and Fast 2; Off is the default.
 */
namespace InsightConnect.Common.Enums.Wifi;

public enum RoamingMode
{
    Off,
    Normal,
    Fast
}
