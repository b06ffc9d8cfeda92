namespace InsightConnect.Common.Enums;

/// <summary>
/// Represents the type of tool connected to the app and provides additional functionality for each tool type. (QX-1.1, Limitless, QX-MTC, BladeRunner, Tower)
/// </summary>
public enum ToolType
{
    /// <summary>
    /// Unknown is 0, so an undetected tool reads as Unknown by default.
    /// </summary>
    Unknown,
    /// <summary>
    /// The order sets the values, so inserting a member shifts every later one.
    /// </summary>
    Legacy,
    QX_1_1,
    QX_MTC,
    Tower,
    Limitless,
    BladeRunner,
    QX_WIFI6,
    RemoteController,
    ControllerQG6,
    Iproandplus,
    Sync,
}
