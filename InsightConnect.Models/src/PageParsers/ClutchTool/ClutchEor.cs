using System;
using InsightConnect.Common.Enums;
using InsightConnect.Models.PageParsers.Revolution;

namespace InsightConnect.Models.PageParsers.ClutchTool;

/// <summary>
/// End-of-run result from a clutch tool.
/// </summary>
public class ClutchEor : BaseRtsMessage
{
    /// <summary>
    /// Gets or sets the tightening result identifier.
    /// <para/>
    /// | Bit  | Meaning                        |
    ///| ---- | ------------------------------ |
    ///| 0x01 | False start/timeout occurrence |
    ///| 0x02 | Shut down by front panel button |
    ///| 0x04 | Shut down by message |
    ///| 0x08 | Skip cycle |
    ///| 0x10 | Low battery |
    ///| 0x20 | Low temperature |
    ///| 0x40 | High temperature |
    ///| 0x80 | Cross thread error |
    ///| 0x100| Torque is below low limit |
    ///| 0x200| Torque is above high limit |
    ///| 0x400| Angle is below low limit |
    ///| 0x800| Angle is above high limit |
    ///| 0x1000| Snug is below low limit |
    ///| 0x2000| Snug is above high limit |
    ///| 0x4000| Peak is below low limit |
    ///| 0x8000| Peak is above high limit |
    /// </summary>
    public ushort Result { get; set; }

    /// <summary>
    /// The lifetime cycle count of the tool.
    /// </summary>
    public uint ToolLifeCycle { get; set; }

    public ushort CycleLocationNumber { get; set; }

    public byte PsetNumber { get; set; }

    /// <summary>
    /// The time of the cycle.
    /// </summary>
    public DateTime DateTime { get; set; }

    /// <summary>
    /// The pass result, kept separately from the Result bits.
    /// </summary>
    public bool IsPassCycle { get; set; }
}
