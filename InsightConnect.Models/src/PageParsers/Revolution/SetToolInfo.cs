using InsightConnect.Common.Enums;

namespace InsightConnect.Models.PageParsers.Revolution;

/// <summary>
/// A request that sets one tool information field, given as a string.
/// </summary>
public class SetToolInfo : BaseRtsMessage
{
    /// <summary>
    /// Gets or sets the type of parameter to set or retrieve in the tool configuration.
    /// </summary>
    public ToolInfoParameter InfoParameter { get; set; }

    /// <summary>
    /// Gets or sets the data value to be stored in or associated with the Tool.
    /// </summary>
    public string Data { get; set; }
}
