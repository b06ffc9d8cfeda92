namespace InsightConnect.Models.PageParsers.Revolution;

/// <summary>
/// Base class for replies to set requests. It adds a raw status code and a pass/fail flag.
/// </summary>
public class BaseRtsSetResponse : BaseRtsMessage
{
    /// <summary>
    /// Gets or sets the status code returned by the operation.
    /// </summary>
    public ushort Status { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the operation was successful.
    /// </summary>
    public bool IsSuccess { get; set; }
}
