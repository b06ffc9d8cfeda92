/*
 * Byte message codes, mixing decimal and hex literals, so compare entries by value.
 * SpecificCommand 0x87 is 135, the same number as MessageAckId.AccessorySubCommand, and
 * CycleResult 146 is CycleResultAck 18 plus 0x80.
 */
namespace InsightConnect.Common.Enums;

/// <summary>
/// Represents message IDs used in communication protocols.
/// </summary>
public enum MessageId : byte
{
    GetPage = 0x85,
    SetPage = 0x86,
    SpecificCommand = 0x87,
    SetDateTime = 0x91,
    GetExtendedPage = 0x8C,
    SetExtendedPage = 0x8B,

    QxCycleResultAck = 8,
    McCommand = 2,

    FirmwareAction = 3,
    FirmwareLoad = 4,

    CycleResult = 146,
    CycleResultAck = 18,

    ToolInfo = 32,
    ToolDynamicInfo = 33,


    HeartBeat = 36,

    SetPset = 37,
    GetPset = 38,

    SetToolSettings = 40,
    GetToolSettings = 41,

    GetCycleLog = 43,

    SetPmAlarm = 49,
    GetPmAlarm = 50,

    SetWifi = 51,
    GetWifi = 52,

    CertificateAction = 55,
    CertificateLoad = 56,

    SetToolInfo = 42,
    GetToolLog = 48,
}
