using InsightConnect.Common.Enums;
using InsightConnect.Models.PageParsers.Revolution;
using System;

namespace InsightConnect.Models.PageParsers.ClutchTool;

/// <summary>
/// Fixed identity and limits of a clutch tool.
/// </summary>
public class ClutchToolInformation : BaseRtsMessage
{
    /// <summary>
    /// Gets or sets the model number of the tool.
    /// </summary>
    public string ModelNumber { get; set; }

    /// <summary>
    /// Gets or sets the serial number of the tool.
    /// </summary>
    public string SerialNumber { get; set; }

    /// <summary>
    /// Gets or sets the type of tool Clutch family.
    /// </summary>
    public ToolFamily ToolFamily { get; set; }

    /// <summary>
    /// Gets or sets the identifier that indicates the specific tool models included in the family.
    /// </summary>
    public ushort ToolModels { get; set; }

    /// <summary>
    /// Gets or sets the hardware version of the tool.
    /// </summary>
    public Version HardwareVersion { get; set; }

    /// <summary>
    /// Gets or sets the minimum speed supported by the tool, measured in revolutions per minute (RPM).
    /// </summary>
    public ushort ToolMinSpeed { get; set; }

    /// <summary>
    /// Gets or sets the maximum rotational speed supported by the tool, in revolutions per minute (RPM).
    /// </summary>
    public ushort ToolMaxSpeed { get; set; }

    /// <summary>
    /// Gets or sets the maximum torque that the tool can achieve during operation in Nm.
    /// </summary>
    public float ToolMaxTorque { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the tool is programmable.
    /// </summary>
    public bool IsProgrammableTool { get; set; }
}
