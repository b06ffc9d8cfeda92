/*
 * Turns Wi-Fi generation numbers into localized labels and channel frequencies into band values,
 * using switch expressions with a fallback for unmatched input.
 */
using InsightConnect.Interfaces.Services;

namespace InsightConnect.Communications.Helper;

internal static class WifiHelper
{
    public static string GetWifiStandard(int value, ILocalizationService localizationService)
    {
        return value switch
        {
            4 => $"{localizationService.GetValue("Common_WiFi")} 4",
            5 => $"{localizationService.GetValue("Common_WiFi")} 5",
            6 => $"{localizationService.GetValue("Common_WiFi")} 6",
            _ => localizationService.GetValue("Common_Unkown"),
        };
    }

    /// <summary>
    /// Bounds are inclusive, so 5180 MHz gives 5f, while a value in a gap such as 2500 or 5900
    /// gives 0.
    /// </summary>
    public static float GetNetworkBand(int frequencyInMegaHz)
    {
        return frequencyInMegaHz switch
        {
            >= 2401 and <= 2495 => 2.4f,
            >= 5150 and <= 5895 => 5f,
            >= 5925 and <= 7125 => 6f,
            _ => 0
        };
    }
}
