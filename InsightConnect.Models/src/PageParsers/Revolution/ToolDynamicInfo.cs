using System;

namespace InsightConnect.Models.PageParsers.Revolution;

/// <summary>
/// Live state of an RTS tool, read at run time.
/// </summary>
public class ToolDynamicInfo : BaseRtsMessage
{
    /// <summary>
    /// Gets or sets the firmware version of the tool.
    /// </summary>
    public Version FirmwareVersion { get; set; }

    /// <summary>
    /// Gets or sets the total number of lifetime tool cycle count.
    /// </summary>
    public uint LifeTimeCycleCount { get; set; }

    /// <summary>
    /// Gets or sets the tool cycle count.
    /// </summary>
    public uint CycleCount { get; set; }

    /// <summary>
    /// Get or sets the active Pset number.
    /// </summary>
    public byte ActivePset { get; set; }

    /// <summary>
    /// Gets or sets the Tool off line Eor.
    /// </summary>
    public ushort ToolOfflineEor { get; set; }

    /// <summary>
    /// Gets or sets the Tool current faults.
    /// </summary>
    public ushort ToolCurrentFaults { get; set; }

    /// <summary>
    /// Gets or sets the Tool status.
    /// </summary>
    public ushort ToolStatus { get; set; }

    /// <summary>
    /// Gets or sets the Tool location.
    /// </summary>
    public ushort ToolLocation { get; set; }

    /// <summary>
    /// JobId, BcIndex and IoInterlock are raw values as reported by the tool.
    /// </summary>
    public ushort JobId { get; set; }

    public byte BcIndex { get; set; }

    public byte IoInterlock { get; set; }

    public ushort CycleLogReference { get; set; }

    /// <summary>
    /// Together with CycleLogReference, this flag shows whether the cycle log has wrapped around.
    /// </summary>
    public byte CycleLogRolloverFlag { get; set; }

    /// <summary>
    /// True when the tool direction is reverse.
    /// </summary>
    public bool ToolDirectionIsReverse { get; set; }

    public bool IsToolPaired { get; set; }
}
