using System;
using System.Collections.Generic;
using InsightConnect.Common.Enums;

namespace InsightConnect.Models.PageParsers.QX;

/// <summary>
/// Represents the result of a tightening operation, including cycle information, torque and angle metrics, status flags,
/// and fault details.
/// </summary>
/// <remarks>An instance of this class encapsulates all relevant data from a single tightening event, such as
/// cycle counts, torque and angle readings, configuration identifiers, timestamps, and any detected faults. Use the values provided to analyze
/// tightening performance, identify out-of-range conditions, or log operational data for quality control.</remarks>
public class Eor : QXBasePage
{
    /// <summary>
    /// Gets or sets the location of the tool.
    /// </summary>
    public uint ToolLocation { get; set; }

    /// <summary>
    /// Gets or sets the lifetime number of tightening cycles completed.
    /// </summary>
    public uint LifetimeCycleCount { get; set; }

    /// <summary>
    /// Gets or sets the number of tightening cycles completed.
    /// </summary>
    public uint CycleCount { get; set; }

    /// <summary>
    /// The raw cycle status byte. IsPassCycle is a separate property.
    /// </summary>
    public byte CycleStatus { get; set; }

    /// <summary>
    /// Gets or sets the number of gangs.
    /// </summary>
    public byte GangCount { get; set; }

    /// <summary>
    /// Gets or sets the total number of gangs.
    /// </summary>
    public byte TotalGang { get; set; }

    /// <summary>
    /// The raw unit code. The torque values below are stored as they come, without conversion.
    /// </summary>
    public byte TorqueDisplayUnit { get; set; }

    /// <summary>
    /// Gets or sets the type of joint.
    /// </summary>
    public byte JointType { get; set; }

    /// <summary>
    /// Gets or sets the configuration identifier.
    /// </summary>
    public byte PsetId { get; set; }

    /// <summary>
    /// Gets or sets the identifier for the step.
    /// </summary>
    public byte StepId { get; set; }

    /// <summary>
    /// Gets or sets a value indicating the tool Status.
    /// </summary>
    public uint MotorStatus { get; set; }

    /// <summary>
    /// Torque values are floats and angle values are ints.
    /// </summary>
    public float FinalTorque { get; set; }

    public int FinalAngle { get; set; }

    public float MotorCurrent { get; set; }

    public float Target { get; set; }

    public float TorqueHighLimit { get; set; }

    public float TorqueLowLimit { get; set; }

    public int AngleHighLimit { get; set; }

    public int AngleLowLimit { get; set; }

    /// <summary>
    /// Gets or sets the mode used for tightening.
    /// </summary>
    public byte TighteningMode { get; set; }

    /// <summary>
    /// The time of the tightening.
    /// </summary>
    public DateTime DateTime { get; set; }

    /// <summary>
    /// The raw TOHO status byte.
    /// </summary>
    public byte TohoStatus { get; set; }

    /// <summary>
    /// Gets or sets the strategy used for tightening operations.
    /// </summary>
    public Strategy Strategy { get; set; }

    /// <summary>
    /// Gets or sets the mode used for the Elastic Tightening System (ETS) operation.
    /// </summary>
    public ETSMode ETSMode { get; set; }

    /// <summary>
    /// Gets or sets the list of motor-specific fault codes.
    /// </summary>
    public IList<MotorFaultCode> FaultCodes { get; set; }

    /// <summary>
    /// The pass result, kept separately from CycleStatus.
    /// </summary>
    public bool IsPassCycle { get; set; }
}
