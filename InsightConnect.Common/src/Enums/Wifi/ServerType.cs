namespace InsightConnect.Common.Enums.Wifi;

public enum ServerType
{
    // Qcx Controller.
    Qcx_Controller,

    // VPG Plus Controller (VPG).
    VpgPlus,

    // PowerFocus Controller (PFOP)
    OpenProtocol
}
