using InsightConnect.Common.Enums;
using InsightConnect.Common.Enums.ClutchTool;
using InsightConnect.Models.PageParsers.Revolution;

namespace InsightConnect.Models.PageParsers.ClutchTool;

/// <summary>
/// Tightening program settings for a clutch tool.
/// </summary>
public class ClutchPset : BaseRtsMessage
{
    /// <summary>
    /// Gets or sets the pset number for the tool.
    /// </summary>
    public byte PsetNumber { get; set; }

    /// <summary>
    /// Gets or sets the shut down type.
    /// <para/>
    /// 0 = None <para/>
    /// 1 = Shut down at a particular torque <para/>
    /// 2 = Shut down at a particular angle <para/>
    /// 3 = Shut off at a particular time <para/>
    /// 4 = Shutdown at a particular fastening time (Shutdown time varies based on fastener depth).
    /// </summary>
    public ShiftDownType ShiftDownType { get; set; }

    /// <summary>
    /// Gets or sets the numeric value used to shift down to next configuration.
    /// </summary>
    public uint ShiftDownValue { get; set; }

    /// <summary>
    /// Gets or sets the motor speed in revolutions per minute (rpm).
    /// </summary>
    public ushort RundownSpeed { get; set; }

    /// <summary>
    /// Gets or sets the tightening speed parameter for the device or process.
    /// </summary>
    public ushort TighteningSpeed { get; set; }

    /// <summary>
    /// Restart delays for pass and fail cycles. Each is applied only when its matching Is flag is
    /// set.
    /// </summary>
    public ushort RestartDelayPassCycle { get; set; }

    public ushort RestartDelayFailCycle { get; set; }

    /// <summary>
    /// Gets or sets the bitfield indicating which optional features are enabled for the operation.
    /// </summary>
    public ushort FeatureFlags { get; set; }

    /// <summary>
    /// Gets or sets the direction of rundown operation.
    /// </summary>
    public Direction RundownDirection { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether reverse operation is disabled.
    /// </summary>
    public bool ReverseDisabled { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether soft start is enabled.
    /// </summary>
    public bool SoftStart { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether restart delay is enabled for pass cycle.
    /// </summary>
    public bool IsRestartDelayPassCycle { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether restart delay is enabled for fail cycle.
    /// </summary>
    public bool IsRestartDelayFailCycle { get; set; }

    /// <summary>
    /// Creates a new <see cref="ClutchPset"/> instance that is a deep copy of the current object.
    /// </summary>
    /// <returns>A new <see cref="ClutchPset"/> object with the same values as the current instance. The copy is independent;
    /// modifying the returned object does not affect the original.</returns>
    public ClutchPset DeepCopy() => (ClutchPset)MemberwiseClone();
}
