/*
 * File kinds numbered 0 to 3; FirmwareUpdate_Tower is the default value.
 */
namespace InsightConnect.Common.Enums;

public enum QxLoadFileType
{
    FirmwareUpdate_Tower,
    FirmwareUpdate_Wifi6,
    OpenProtocolLicense,
    QxWifiCertificate
}
