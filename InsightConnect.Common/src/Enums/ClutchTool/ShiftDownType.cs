/*
 * Shift-down is measured either by Angle (0, the default) or by Time (1).
 */
namespace InsightConnect.Common.Enums.ClutchTool;

public enum ShiftDownType
{
    Angle,
    Time
}
