namespace InsightConnect.Common.Enums;

/// <summary>
/// Tare Compensation: 0(Off)
/// </summary>
public enum TareCompensation
{
    // Tare Compensation is currently disabled.
    Off,

    // Tare will use the average value to determine compensation.
    Average,

    // Tare will use the peak value to determine compensation.
    Peak
}
