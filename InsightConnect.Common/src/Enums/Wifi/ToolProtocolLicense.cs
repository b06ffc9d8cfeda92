namespace InsightConnect.Common.Enums.Wifi;

public enum ToolProtocolLicense
{
    // ODS Protocol (OD5)
    PFOP,

    // VPG Protocol (SCL)
    VPG
}
