namespace InsightConnect.Common.Enums;

/// <summary>
/// Represents the communication type of Tool for send and receive messages.
/// </summary>
public enum ToolCommunicationType
{
    // Tool communicates to Controller via Wifi6 Communication Type.
    Wifi6 = 2,

    // Unlike BLE and USB port, Tool can't communicate with Controller via Radio port. 
    // Tool communicates to PF1 via Radio port.
    Radio = 3,

    // Tool communicates to Controller via Ethernet port.
    Ethernet = 4,

    // Tool communicates to Controller via Usb port.
    USB = 5    
}
