using InsightConnect.Common.Enums;

namespace InsightConnect.Models.PageParsers.Revolution;

/// <summary>
/// Sends a command to the MC with one 32-bit argument.
/// </summary>
public class McCommand : BaseRtsSetResponse
{
    /// <summary>
    /// Gets or sets the specific command to be executed.
    /// </summary>
    public SpecificCommand Command { get; set; }

    /// <summary>
    /// Gets or sets the data associated with the MC command.
    /// </summary>
    public uint Data { get; set; }
}
