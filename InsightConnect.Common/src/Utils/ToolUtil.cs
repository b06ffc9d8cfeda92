/*
 * Derives tool facts from identifiers. The tool type comes from the major number of a display
 * firmware version, and the pistol, tubenut, Wi-Fi and basic-mode checks use type codes, model
 * text and Pset ids. It also gives the highest Pset a tool allows and a default file name built
 * from model, serial and local time.
 */
using System;
using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;

namespace InsightConnect.Common.Utils;

public static class ToolUtil
{
    /// <summary>
    /// Major 2-4 is Legacy, 100-119 QX_1_1, 120-129 Tower, 130-139 Limitless, only 140 is
    /// BladeRunner, and 200-219 is QX_MTC; anything else, such as 5 or 141, is Unknown.
    /// </summary>
    public static ToolType GetToolType(Version displayVersion)
    {
        return displayVersion.Major switch
        {
            >= 2 and <= 4 => ToolType.Legacy,
            >= 100 and <= 119 => ToolType.QX_1_1,
            >= 120 and <= 129 => ToolType.Tower,
            >= 130 and <= 139 => ToolType.Limitless,
            140 => ToolType.BladeRunner,
            >= 200 and <= 219 => ToolType.QX_MTC,
            _ => ToolType.Unknown
        };
    }

    public static bool IsTubenutTool(ushort toolType)
    {
        return toolType is 6 or 26;
    }

    public static bool IsPistolTool(ushort toolType)
    {
        return toolType is 4 or 24;
    }

    public static bool IsWifiTool(string modelNumber)
    {
        if (string.IsNullOrEmpty(modelNumber))
            return false;

        // Checks the third character, so a non-empty model number needs at least three characters
        // or Substring throws.
        return modelNumber.Substring(2, 1) == "W";
    }

    public static bool IsBasicMode(int psetId)
    {
        return psetId is ToolConstants.BasicTorquePsetId or ToolConstants.BasicAnglePsetId;
    }

    public static bool IsPrevailingTorque(byte tighteningMode, byte numberOfTighteningSteps)
    {
        return tighteningMode == 2 && numberOfTighteningSteps == 3;
    }

    public static int GetMaxPset(string modelNumber, ToolType toolType, bool isTubenutTool)
    {
        if (string.IsNullOrEmpty(modelNumber))
            return 0;
        
        // An empty model number has already given 0; Legacy with N as third character allows one
        // Pset, and Tower, Limitless and BladeRunner allow 34 unless they are tubenut tools.
        return toolType switch
        {
            ToolType.Legacy => modelNumber.Substring(2, 1) == "N" ? 1 : RangeConstants.LegacyPsetMaxValue,
            ToolType.QX_1_1 => RangeConstants.PsetMaxValue,
            ToolType.QX_MTC => RangeConstants.PsetMaxValue,
            ToolType.Tower or ToolType.Limitless or ToolType.BladeRunner => isTubenutTool ? RangeConstants.PsetMaxValue : 34,
            _ => 0,
        };
    }

    public static int GetMaxPset(ToolFamily toolFamily)
    {
        return toolFamily switch
        {
            ToolFamily.Revolution => RangeConstants.RtsPsetMaxValue,
            _ => 0
        };
    }

    public static string GetDefaultToolFileName(in string modelNumber, in string serialNumber)
    {
        var fileName = string.Empty;

        // Returns an empty string when either input is missing or too short, rather than building
        // a partial name.
        if (modelNumber is null || serialNumber is null || modelNumber.Length < 3 || serialNumber.Length < 5)
        {
            return fileName;
        }

        var modelPart = modelNumber.Substring(0, 3);
        var serialPart = serialNumber.Substring(0, 5);
        // Local time as month, day, two-digit year and 24-hour hours, minutes and seconds, so two
        // calls for the same tool within one second give the same name.
        var dateTimePart = DateTime.Now.ToString("MMddyyHHmmss");

        // E.g. model ABCDEF and serial 1234567 give ABC-12345- followed by twelve digits; no
        // extension is added.
        fileName = $"{modelPart}-{serialPart}-{dateTimePart}";

        return fileName;
    }

    public static bool IsOldQxTool(ToolType toolType)
    {
        // Relies on the numeric order of ToolType members: every value from Legacy to Tower
        // inclusive counts.
        return toolType is >= ToolType.Legacy and <= ToolType.Tower;
    }
}
