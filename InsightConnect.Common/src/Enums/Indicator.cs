namespace InsightConnect.Common.Enums;

/// <summary>
/// Indicator Level: 3(High)
/// </summary>
public enum Indicator
{
    /// <summary>
    /// Off is 0; the summary marks High as 3.
    /// </summary>
    Off,
    Low,
    Medium,
    High
}
