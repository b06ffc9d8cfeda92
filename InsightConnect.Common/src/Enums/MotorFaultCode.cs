namespace InsightConnect.Common.Enums;

/// <summary>
/// Represents the motor fault codes indicating specific issues with the motor or tool.
/// </summary>
public enum MotorFaultCode : byte
{
    /// <summary>
    /// Unknown is 255, not 0, so default(MotorFaultCode) is NoFault.
    /// </summary>
    Unknown = 255,
    NoFault = 0,
    Battery = 1,
    InvalidHallState = 2,
    I2T = 3,
    MotorStall = 4,
    OverCurrent = 5,
    OverTemperature = 6,
    CurrentOffsetFault = 7,
    ShuntCal = 8,
    TorqueOffsetFault = 9,
    TransducerFault = 10,
    StepTimeOut = 11,
    ConfigurationTimeout = 12,
    OverTorque = 13,
    OverAngle = 14,
    /// <summary>
    /// The numbering is not contiguous, so cast only known bytes and fall back to Unknown.
    /// </summary>
    UnderTorque = 16,
    UnderAngle = 17,
    EarlyTriggerRelease = 19,
    Watchdog = 20,
    MissedRunSteps = 25,
    Core = 26,
    ShortInput = 27,
    DirSet = 28,
    McuHot = 29,
    MosHot = 30,
    Adok = 31,
    UnderVoltage = 32,
    OverDischarge = 33,
    RehitDetection = 34,
}
