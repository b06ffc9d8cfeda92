namespace InsightConnect.Views;

/// <summary>
/// The QX tool's motor status after a cycle (Eor.MotorStatus). Only these two values mean a healthy
/// motor; any other value is a fault status.
/// </summary>
public enum MotorStatus : uint
{
    Ok = 0,
    CalibrationOk = 1
}
