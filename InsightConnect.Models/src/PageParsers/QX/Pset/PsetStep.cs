using System.Collections.ObjectModel;
using InsightConnect.Common.Enums;

namespace InsightConnect.Models.PageParsers.QX.Pset;

/// <summary>
/// Represents a single step in a tightening sequence, encapsulating all parameters required to execute or monitor the
/// step.
/// </summary>
/// <remarks>Use this class to configure and inspect the properties of an individual tightening step, including
/// speed, torque, angle limits, strategy, direction, and audible alerts. This class is typically used in
/// applications that automate or monitor tightening processes, such as assembly or quality control systems where precise
/// control over each stage is required.</remarks>
public class PsetStep(ReadOnlyCollection<byte> response) : QXBasePage
{
    public PsetStep() : this(ReadOnlyCollection<byte>.Empty) { }

    /// <summary>
    /// The raw bytes of the step page.
    /// </summary>
    public ReadOnlyCollection<byte> Response { get; } = response;

    /// <summary>
    /// Gets or sets the unique identifier for the step.
    /// </summary>
    public byte StepId { get; set; }

    /// <summary>
    /// Raw control bits for the step.
    /// </summary>
    public ushort ControlFlags { get; set; }

    /// <summary>
    /// Gets or sets the strategy used for tightening operations.
    /// </summary>
    public Strategy Strategy { get; set; }

    /// <summary>
    /// The timeout for the step.
    /// </summary>
    public ushort StepTimeOut { get; set; }

    /// <summary>
    /// Gets or sets the threshold value used for evaluating process conditions or alarms.
    /// </summary>
    public float Threshold { get; set; }

    /// <summary>
    /// The point at which shift down happens, read according to ShiftDownType.
    /// </summary>
    public float ShiftDownPoint { get; set; }

    /// <summary>
    /// Gets or sets the type of shift down applied.
    /// <para/>
    /// 0x00: No Shift down enabled. <para/>
    /// 0x01: Shift down based on Torque. <para/>
    /// 0x02: Shift down based on angle. <para/>
    /// </summary>
    public byte ShiftDownType { get; set; }

    /// <summary>
    /// Target and the torque limits are floats. The angle limits are ints.
    /// </summary>
    public float Target { get; set; }

    public float TorqueHightLimit { get; set; }

    public float TorqueLowLimit { get; set; }

    public int AngleHighLimit { get; set; }

    public int AngleLowLimit { get; set; }

    /// <summary>
    /// MotorSpeed, ShiftDownSpeed and FreeSpeed are each a ushort.
    /// </summary>
    public ushort MotorSpeed { get; set; }

    public ushort ShiftDownSpeed { get; set; }

    public ushort FreeSpeed { get; set; }

    public float Acceleration { get; set; }

    /// <summary>
    /// The audible alert for this step.
    /// </summary>
    public AudibleAlert AudibleAlert { get; set; }

    /// <summary>
    /// Gets or sets the direction of rotation or movement for the tool.
    /// </summary>
    public Direction Direction { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether batch decrementation is enabled for the current operation.
    /// </summary>
    public bool IsBatchDecrementEnabled { get; set; }

    /// <summary>
    /// The tare compensation setting.
    /// </summary>
    public TareCompensation TareCompensation { get; set; }

    /// <summary>
    /// Creates a new PsetStep instance that is a deep copy of the current instance.
    /// </summary>
    /// <returns>A new PsetStep object containing copies of all property values from the current instance. The copy is independent
    /// of the original; modifying one does not affect the other.</returns>
    public PsetStep DeepCopy() => (PsetStep)MemberwiseClone();
}
