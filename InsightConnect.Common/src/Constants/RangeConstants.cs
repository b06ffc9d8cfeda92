namespace InsightConnect.Common.Constants;

/// <summary>
/// Inclusive bounds for input fields; the mixed int, float, double, byte and ushort types follow
/// the fields that consume them.
/// </summary>
public static class RangeConstants
{
    // It represents Batch Counter min value (e.g., 0) in Common setting and Advanced setting of Tool setting.
    public const int BatchCountMinValue = 0;

    // It represents Batch Counter max value (e.g., 99) in Common setting and Advanced setting of Tool setting.
    public const int BatchCountMaxValue = 99;

    // It represents Batch Delay(Cycle Delay) min value (e.g., 0) in Common setting of Tool setting.
    public const int CycleDelayMinValue = 0;

    // It represents Batch Delay(Cycle Delay) max value (e.g., 10) in Common setting of Tool setting.
    public const int CycleDelayMaxValue = 10;

    // It represents PSET range min value (e.g., 1)
    public const int PsetMinValue = 1;

    // It represents PSET range max value (e.g., 32) for Transducerized Tool.
    public const int PsetMaxValue = 32;

    // It represents PSET range max value (e.g., 8) for other tool.
    public const int LegacyPsetMaxValue = 8;

    // It represents PSET range max value (e.g., 8) for Rts Torque.
    public const int RtsPsetMaxValue = 8;

    // It represents Reverse/Forward Speed(RPM) min value (e.g., 10) in Reverse/Forward setting of Tool setup.
    public const int ReverseForwardSpeedMinValue = 10;

    // It represents Reverse/Forward Speed(RPM) max value (e.g., 30) in Reverse/Forward setting of Tool setup.
    public const int ReverseForwardSpeedMaxValue = 30;

    // It represents Free Speed(RPM) min value (e.g., 10) in General setting of Tool setup.
    public const int FreeSpeedMinValue = 10;

    // It represents Free Speed(RPM) max value (e.g., 110) in General setting of Tool setup.
    public const int FreeSpeedMaxValue = 110;

    // It represents Angle(Low, Goal) min value (e.g., 0) in Advanced Settings Page of Tool setting.
    public const int AngleLowMinValue = 0;

    // It represents Angle(High) min value (e.g., 1) in Advanced Settings Page of Tool setting.
    public const int AngleHighMinValue = 1;

    // It represents Angle(Low, Goal, High, Max Angle) max value (e.g., 32000)
    public const int AngleMaxValue = 32000;

    // It represents Angle Limit (Max) max value (e.g., 35,200) (i.e., 32,000 * 1.1)
    public const int AngleMax_120_Percent = 35200;

    // It represents Torque(High) min value (e.g., 0.01) in Advanced Settings Page of Tool setting.
    public const float TorqueHighMinValue = 0.01f;

    // It represents Torque(Low) min value (e.g., 0)) in Advanced Settings Page of Tool setting.
    public const float TorqueLowMinValue = 0f;

    // It represents Torque(Threshold) min value (e.g., 0)) in Advanced Settings Page of Tool setting.
    public const float ThresholdMinValue = 0f;

    // It represents Dynamic Torque Acceleration min value (e.g., 5) in Advanced Settings Page of Tool setting.
    public const int AccelerationMinValue = 5;

    // It represents Dynamic Torque Acceleration max value (e.g., 100) in Advanced Settings Page of Tool setting.
    public const int AccelerationMaxValue = 100;

    // It represents Step Timeout + 1 min value (e.g., 1) in Advanced Settings Page of Tool setting.
    public const int TimeoutMinValue = 1;

    // It represents Step Timeout + 1 max value (e.g., (Actual Max Value(64) + 1)= 65) in Advanced Settings Page of Tool setting.
    public const int TimeoutMaxValue = 65;

    /// <summary>
    /// ShiftDownSpeed bounds are ushort, so 10 to 100 fits without a cast.
    /// </summary>
    public const ushort ShiftDownSpeedMinValue = 10;

    /// <summary>
    /// The maximum of 100 is well below the ushort limit of 65535.
    /// </summary>
    public const ushort ShiftDownSpeedMaxValue = 100;

    // It represents Tool Location Range (min value, i.e., 0.0) in Utilities Page
    public const double ToolLocationMinValue = 0.0;

    // It represents Tool Location Range (max value, i.e., 9999.0) in Utilities Page
    public const double ToolLocationMaxValue = 9999.0;

    // It represents the Headlight Timeout Range (min value, i.e., 0) in General Setup Page
    public const double HeadlightTimeoutMinValue = 0.0;

    // It represents the Headlight Timeout Range (max value, i.e., 999) in General Setup Page
    public const double HeadlightTimeoutMaxValue = 999.0;

    // It represents the Sleep Timeout Range (min value, i.e., 5) in General Setup Page
    public const double SleepTimeoutMinValue = 5.0;

    // It represents the Sleep Timeout Range (max value, i.e., 9999) in General Setup Page
    public const double SleepTimeoutMaxValue = 9999.0;

    // It represents the EOR Buffer Count Range (min value, i.e., 1) in Interface Setup Page
    public const double EorBufferCountMinValue = 1.0;

    // It represents the EOR Buffer Count Range (max value, i.e., 65535) in Interface Setup Page
    public const double EorBufferCountMaxValue = 65535.0;

    // It represents the PAN ID Range (min value, i.e., 0) in Wifi Setup Page
    public const double PanIdMinValue = 0.0;

    // It represents the PAN ID Range (max value, i.e., 65534) in Wifi Setup Page
    public const double PanIdMaxValue = 65534.0;

    // It represents the RF Channel Range (min value, i.e., 11) in Wifi Setup Page
    public const double RfChannelMinValue = 11.0;

    // It represents the Port(Source) Range (min value, i.e., 0) in Wifi Setup Page
    public const double PortMinValue = 0.0;

    // It represents the Port(Destination) Range (max value, i.e., 65535) in Wifi Setup Page
    public const double PortMaxValue = 65535.0;

    // It represents the Headlight Timeout Range (min value, i.e., 1) in Rts General Setup Page
    public const double RtsHeadlightTimeoutMinValue = 1.0;

    // It represents the Headlight Timeout Range (max value, i.e., 15) in Rts General Setup Page
    public const double RtsHeadlightTimeoutMaxValue = 15.0;

    // It represents the PM Cycle Range min value (i.e., 100)
    public const double PmAlarmCycleMinValue = 100.0;

    // It represents the PM Cycle Range max value (i.e., 1000,000)
    public const double PmAlarmCycleMaxValue = 1000000.0;

    // It represents the PM Days Range min value (i.e., 1)
    public const double PmAlarmDaysMinValue = 1.0;

    // It represents the PM Days Range max value (i.e., 365)
    public const double PmAlarmDaysMaxValue = 365.0;

    /// <summary>
    /// The Rts torque level is a byte, and 1 to 40 is a small level index.
    /// </summary>
    public const byte RtsTorqueLevelMinValue = 1;

    /// <summary>
    /// Forty levels, so level 40 is the top setting.
    /// </summary>
    public const byte RtsTorqueLevelMaxValue = 40;

    // It represents the Tool Torque EOR(Trace Threshold) Range min value (i.e., 0)
    public const int TraceThresholdMinValue = 0;

    // It represents the Rssi Threshold min value (i.e., 55)
    public const byte RssiThresholdMinValue = 55;

    // It represents the Rssi Threshold max value (i.e., 85)
    public const byte RssiThresholdMaxValue = 85;

    // It represents the Current Plausibility (Heavy Load Slip.%) min value (i.e., 0)
    public const int CurrentPlausibilityMinValue = 0;

    // It represents the Current Plausibility (Heavy Load Slip.%) max value (i.e., 100)
    public const int CurrentPlausibilityMaxValue = 100;

    // It represents the Delay step's min value (i.e., 100)
    public const int DelayStepMinValue = 100;

    // It represents the Delay step's max value (i.e., 30000)
    public const int DelayStepMaxValue = 30000;

    /// <summary>
    /// The Angle range of 0 to 18000 applies when ShiftDownType is Angle.
    /// </summary>
    public const double ClutchShiftDownAngleMinValue = 0;
    /// <summary>
    /// The angle range and the time range are checked against different units, so they must not be
    /// swapped.
    /// </summary>
    public const double ClutchShiftDownAngleMaxValue = 18000;
    /// <summary>
    /// The Time range applies when ShiftDownType is Time.
    /// </summary>
    public const double ClutchShiftDownTimeMinValue = 0;
    /// <summary>
    /// A double, so fractional seconds such as 1.5 are allowed within 0 to 3.
    /// </summary>
    public const double ClutchShiftDownTimeMaxValue = 3;
}
