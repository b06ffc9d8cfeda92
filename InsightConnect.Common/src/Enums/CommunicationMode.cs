/*
 * Connection modes numbered 0 to 4, with None as the default value.
 */
namespace InsightConnect.Common.Enums;

public enum CommunicationMode
{
    None,
    BLE,
    USB,
    Wifi,
    BootLoader
}
