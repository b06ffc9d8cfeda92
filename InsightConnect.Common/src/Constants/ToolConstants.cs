/*
 * Gathers fixed values for talking to and describing tools. These cover page numbers and page size
 * for tool memory, bytes and offsets used when handling replies, and Pset and step ids. They also
 * hold tool label strings, virtual-tool ids, limits and step intervals for settings, accessory
 * model prefixes and display units.
 */
namespace InsightConnect.Common.Constants;

public static class ToolConstants
{
    public const int Page_0 = 0x00;
    /// <summary>
    /// 0x0a is decimal 10.
    /// </summary>
    public const int Page_10 = 0x0a;
    public const int WifiPage_1 = 620;
    public const int WifiPage_2 = 621;
    public const int WifiPage_3 = 622;
    public const int WifiPage_4 = 623;
    public const int EthernetPage = 624;
    public const int FlashWifiCertificateStartPage = 17208;
    /// <summary>
    /// Equals ushort.MaxValue, the highest value a ushort page number can hold.
    /// </summary>
    public const ushort QXPageUnknown = 65535;
    /// <summary>
    /// 64 bytes per page.
    /// </summary>
    public const byte PageDataSize = 0x40;

    public const int CertificateImageId = 0x35323306;

    public const byte RTS_StartByte = 0xAA;
    public const byte RTS_EndByte = 0x55;
    public const int ResponseParseStartIndex = 7;
    public const int EorResponseParseStartIndex = 5;

    public const string AngleUnit = "°";
    public const string RtsTorqueLevelUnit = "T";
    public const string RtsFlushLevelUnit = "L";
    /// <summary>
    /// ToolUtil.IsBasicMode treats exactly these two Pset ids as basic mode.
    /// </summary>
    public const int BasicTorquePsetId = 33;
    public const int BasicAnglePsetId = 34;

    public const int ReverseStepId = 9;
    public const int ToolMaxCycleLogs = 1200;
    public const int EorEarlyTriggerRelease = 0x00_04_00_00;
    /// <summary>
    /// The exact text matters, including spaces and the colon; each WithOnePset label is its base
    /// label with that suffix, except QCX 1:1, which has no space before the suffix.
    /// </summary>
    public const string LegacyWithOnePset = "LegacyWithOnePset";
    public const string Legacy = "Legacy";
    public const string QCX1_1_WithOnePset = "QCX 1:1WithOnePset";
    public const string QCX1_1 = "QCX 1:1";
    public const string QX_MTC = "QCX MTC";
    public const string Tower = "Tower";

    /// <summary>
    /// Values repeat across these groups, e.g. Virtual_20vAngleId and Virtual_StandardSystem are
    /// both 1, so a bare number does not tell which group it comes from.
    /// </summary>
    public const int Virtual_20vPistolId = 4;
    public const int Virtual_20vAngleId = 1;
    public const int Virtual_40vAngleId = 21;
    public const int Virtual_StandardSystem = 1;
    public const int Virtual_EtsSystem = 2;

    public const byte TraceTimeMaxValue = 10;

    public const float DefaultCurrentPlausibilityValue = 20.0f;

    public const decimal ClutchRestartDelayMaxValue = 10m;

    public const int ClutchSpeedInterval = 10;
    /// <summary>
    /// Used in place of ClutchSpeedInterval for the 45 Nm variant: a step of 5 instead of 10.
    /// </summary>
    public const int ClutchSpeedInterval_45Nm = 5;
    public const int ClutchShiftDownAngleInterval = 20;

    /// <summary>
    /// Both values end with a hyphen, leaving the rest of a model name to follow.
    /// </summary>
    public const string StackLightModelName = "QC-STKL-";
    public const string SocketTrayModelName = "QC-SELECTOR-";

    public const string FrequencyInGigaUnit = "GHz";
    public const string SignalStrengthUnit = "dBm";
}
