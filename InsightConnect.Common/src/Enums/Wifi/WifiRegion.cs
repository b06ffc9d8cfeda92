/*
 * Regions start at 1, so Korea is 5 and zero names no region.
 */
namespace InsightConnect.Common.Enums.Wifi;

public enum WifiRegion
{
     USA = 1,
     Europe,
     Japan,
     Other,
     Korea
}
