/*
 * Byte codes of acknowledgements from the tool. Each one whose name matches a MessageId entry
 * differs from it only in bit 0x80; for example, SetPset 37 + 0x80 gives SetPsetAck 165. All
 * values here are unique.
 */
namespace InsightConnect.Common.Enums;

/// <summary>
/// Message Acknowledgement IDs used in communication with the tool.
/// </summary>
public enum MessageAckId : byte
{
    /// <summary>
    /// This is MessageId.GetPage (0x85) with bit 0x80 cleared, giving 5. The page, date-time and
    /// specific-command acks follow the same rule.
    /// </summary>
    GetPageAck = 5,
    SetPageAck = 6,
    SpecificCommandAck = 7,
    SetDateTimeAck = 0x11,
    GetExtendedPageAck = 12,
    SetExtendedPageAck = 11,

    AccessorySubCommand = 0x87,

    FirmwareActionAck = 0x83,
    CertificateActionAck = 183,

    FirmwareLoadAck = 0x84,
    CertificateLoadAck = 184,

    HeartBeatAck = 0xA4,
    McCommandAck = 130,

    SetPmAlarmAck = 177,
    GetPmAlarmAck = 178,

    GetCycleLogAck = 171,

    SetPsetAck = 165,
    GetPsetAck = 166,

    GetToolLogAck = 176,

    SetToolSettingsAck = 168,
    GetToolSettingsAck = 169,

    SetWifiAck = 179,
    GetWifiAck = 180,

    SetToolInfoAck = 0xAA,

    ToolDynamicInfoAck = 0xA1,
    ToolInfoAck = 0xA0
}
