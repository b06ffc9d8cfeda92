namespace InsightConnect.Common.Enums;

/// <summary>
/// Trace Type: 3(Torque-Current-Angle)
/// </summary>
public enum TraceType
{
    /// <summary>
    /// Torque_Current_Angle is 3, as the summary notes.
    /// </summary>
    Torque_Time,
    Torque_Angle,
    Current_Time,
    Torque_Current_Angle
}
