namespace InsightConnect.Common.Enums;

/// <summary>
/// Represents the factory default assignment for the tool family according to table 5 in Firmware Interface Manual.
/// Tool family values are not wifi-specific and do not match the ToolType enum
/// </summary>
public enum ToolFamily : int
{
    /// <summary>
    /// Unknown is 255, so default(ToolFamily) is QX (0).
    /// </summary>
    Unknown = 255,
    /// <summary>
    /// These values do not line up with ToolType.
    /// </summary>
    QX = 0,
    Revolution = 1,
    ClutchTool = 2,
    Accessory = 3
}
