namespace InsightConnect.Common.Enums;

/// <summary>
/// ETS Mode: 1(Ergonomic)
/// </summary>
public enum ETSMode : byte
{
    /// <summary>
    /// A byte enum; the summary marks Ergonomic as 1.
    /// </summary>
    Direct,
    Ergonomic,
    Performance,
    Productivity,
}
