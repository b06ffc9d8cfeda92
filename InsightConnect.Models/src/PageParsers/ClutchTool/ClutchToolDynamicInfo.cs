using System;
using InsightConnect.Models.PageParsers.Revolution;

namespace InsightConnect.Models.PageParsers.ClutchTool;

/// <summary>
/// Live state of a clutch tool.
/// </summary>
public class ClutchToolDynamicInfo : BaseRtsMessage
{
    /// <summary>
    /// Gets or sets the firmware version of the Clutch tool.
    /// </summary>
    public Version FirmwareVersion { get; set; }

    /// <summary>
    /// Gets or sets the total number of lifetime tool cycle count.
    /// </summary>
    public uint LifeTimeCycleCount { get; set; }

    /// <summary>
    /// Gets or sets the tool cycle count.
    /// </summary>
    public byte CycleCount { get; set; }
}
