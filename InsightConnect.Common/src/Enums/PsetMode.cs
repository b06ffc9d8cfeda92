namespace InsightConnect.Common.Enums;

/// <summary>
/// External:1
/// </summary>
public enum PsetMode : byte
{
    /// <summary>
    /// A byte enum; the summary marks External as 1.
    /// </summary>
    Internal,
    External,
    Any
}
