using InsightConnect.Common.Enums;

namespace InsightConnect.Models.PageParsers.Revolution;

/// <summary>
/// Tightening program settings for an RTS tool.
/// </summary>
public class RtsPset : BaseRtsMessage
{
    /// <summary>
    /// Gets or sets the pset number for the tool.
    /// </summary>
    public byte PsetNumber { get; set; }

    /// <summary>
    /// Torque level  identifier.
    /// </summary>
    public byte TorqueLevel { get; set; }

    /// <summary>
    /// Gets or sets the required flush level for the weigh operation.
    /// </summary>
    public byte FlushLevel { get; set; }

    /// <summary>
    /// Gets or sets the total count of batches that planned for this operation.
    /// </summary>
    public byte BatchCount { get; set; }

    /// <summary>
    /// Gets or sets a value to snug delay time.
    /// </summary>
    public ushort SnugDetectDelayTime { get; set; }

    /// <summary>
    /// Gets or sets the duration, in milliseconds, during which rehit protection is active.
    /// </summary>
    public ushort RehitProtectionTime { get; set; }

    /// <summary>
    /// Represents a bit field of feature status flags.
    /// </summary>
    public ushort FeatureFlags { get; set; }

    /// <summary>
    /// Gets or sets a reference to the configuration that is next to be processed or applied.
    /// </summary>
    public byte NextConfiguration { get; set; }

    /// <summary>
    /// Gets or sets the Tightening Direction.
    /// </summary>
    public Direction TighteningDirection { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether reverse operation is disabled.
    /// </summary>
    public bool ReverseDisabled { get; set; }

    /// <summary>
    /// Gets or sets a value showing,whether the tool operates at a single speed setting.
    /// </summary>
    public bool OneSpeed { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether soft start is enabled.
    /// </summary>
    public bool SoftStart { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether snug detection delay has been satisfied
    /// before beginning measuring torque and angle value at the snug point.
    /// </summary>
    public bool SnugDetectionDelay { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether cross-thread prevention is enabled.
    /// </summary>
    public bool CrossThreadPrevention { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether rehit prevention control is enabled.
    /// </summary>
    public bool RehitPrevention { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether rehit detection decay is enabled.
    /// If the tool is stopped for less than RehitProtectionTime and restarted tool shut down.
    /// </summary>
    public bool RehitDetection { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether power mode is enabled. If enabled, tool will operate at full power and not adjust in any way.
    /// </summary>
    public bool PowerMode { get; set; }

    /// <summary>
    /// Gets or sets a value indicating the pset will decrement the batch count.
    /// </summary>
    public bool IsBatchDecrement { get; set; }

    /// <summary>
    /// Every property here is a value type, so the MemberwiseClone copy does not share state with
    /// the original.
    /// </summary>
    public RtsPset DeepCopy() => (RtsPset)MemberwiseClone();
}
