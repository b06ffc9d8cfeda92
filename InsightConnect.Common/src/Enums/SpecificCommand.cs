namespace InsightConnect.Common.Enums;

/// <summary>
/// Represents specific command codes used in communication protocols.
/// </summary>
public enum SpecificCommand : byte
{
    /// <summary>
    /// A byte enum; values are mixed hex and decimal, for example 0x9A is 154.
    /// </summary>
    Configuration = 0x9A,
    FactoryReset = 0xA6,
    UpdateMceSoftware = 138,
    UpdateDisplaySoftware = 139,

    /// <summary>
    /// The clear commands are adjacent: 158 clears the tool log and 159 the cycle log.
    /// </summary>
    ClearCycleLog = 159,
    WifiCertificateUpdate = 138,
    DevFactoryReset = 182,
    ClearToolLog = 158,
    /// <summary>
    /// Reboots an RTS tool after Assembly. The code gives no number for it; 183 is the next free one after DevFactoryReset.
    /// </summary>
    Reboot_Tool = 183
}
