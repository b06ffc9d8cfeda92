using System.Collections.ObjectModel;
using InsightConnect.Common.Enums;

namespace InsightConnect.Models.PageParsers.QX.Pset;

/// <summary>
/// Represents the common settings for a tightening tool.
/// </summary>
/// <remarks>The CommonSetting class encapsulates global configuration options such as torque display units,
/// tightening modes, gang and step counts, and cycle control parameters. </remarks>
public class CommonSetting(ReadOnlyCollection<byte> response) : QXBasePage
{
    public CommonSetting() : this(ReadOnlyCollection<byte>.Empty) { }

    /// <summary>
    /// The raw bytes of the common settings page. It is read-only and can only be set in the
    /// constructor.
    /// </summary>
    public ReadOnlyCollection<byte> Response { get; } = response;

    /// <summary>
    /// Gets or sets the configuration identifier used for pset.
    /// </summary>
    public byte ConfigurationId { get; set; }

    /// <summary>
    /// Gets or sets the torque display unit.
    /// </summary>
    public byte TorqueDisplayUnit { get; set; }

    /// <summary>
    /// Gets or sets the total number of tightening psets in the tightening and factory variants.
    /// </summary>
    public byte NumberOfTighteningSteps { get; set; }

    /// <summary>
    /// The currently selected step.
    /// </summary>
    public byte CurrentStep { get; set; }

    /// <summary>
    /// Gets or sets the count of gangs included in this configuration.
    /// </summary>
    public byte TotalGang { get; set; }

    /// <summary>
    /// Gets or sets the number of gangs per batch, used to specify how tooling or resources are
    /// grouped or allocated for batch operations.
    /// </summary>
    public byte GangCount { get; set; }

    /// <summary>
    /// Gets or sets the identifier for the next Pset.
    /// </summary>
    public byte NextConfiguration { get; set; }

    /// <summary>
    /// Gets or sets the  default setting for the configuration that will be used.
    /// </summary>
    public byte TighteningMode { get; set; }

    /// <summary>
    /// Gets or sets a value that determines whether the CP option is enabled.
    /// </summary>
    public bool IsCPEnabled { get; set; }

    /// <summary>
    /// CPEnabled holds the raw byte. IsCPEnabled is a separate bool, and nothing here keeps the two
    /// in step.
    /// </summary>
    public byte CPEnabled { get; set; }

    /// <summary>
    /// The CP limits are floats.
    /// </summary>
    public float CPLowLimit { get; set; }

    public float CPHighLimit { get; set; }

    /// <summary>
    /// The delay between cycles.
    /// </summary>
    public uint CycleDelay { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the assembly process has been successfully completed.
    /// </summary>
    public bool IsAssemblyComplete { get; set; }

    /// <summary>
    /// Gets or sets the identifier used to reset the configuration.
    /// </summary>
    public byte ResetConfigId { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether interlock is required before tightening.
    /// </summary>
    public byte IoInterlock { get; set; }

    /// <summary>
    /// Gets or sets the motor speed in revolutions per minute (rpm) used in reverse for Tubenut V2 tool.
    /// </summary>
    public uint TubenutReverseSpeed { get; set; }

    /// <summary>
    /// Gets or sets the torque threshold, in newton-meters (Nm), used to determine when tubenut V2 tightening should stop.
    /// </summary>
    public float TubenutTorqueThreshold { get; set; }

    /// <summary>
    /// Gets or sets the ETS mode.
    /// </summary>
    public ETSMode ETSMode { get; set; }

    /// <summary>
    /// CurveTransferSettings holds raw bits. IsCurveTransferEnabled is a separate flag.
    /// </summary>
    public uint CurveTransferSettings { get; set; }

    /// <summary>
    /// IsAssyComplete is separate from IsAssemblyComplete above, and the class does not link the
    /// two.
    /// </summary>
    public bool IsAssyComplete { get; set; }

    public byte ProgrammedSteps { get; set; }

    /// <summary>
    /// The fastening time and free-run angle limits are each a ushort, from 0 to 65535.
    /// </summary>
    public ushort FasteningTimeHighLimit { get; set; }

    public ushort FasteningTimeLowLimit { get; set; }

    public ushort FreerunAngleHighLimit { get; set; }

    public ushort FreerunAngleLowLimit { get; set; }

    /// <summary>
    /// The TR scalar value.
    /// </summary>
    public float TRScalar { get; set; }

    public bool HasGangCountError { get; set; }

    public bool IsReverseEnabled { get; set; }

    public bool IsTraceEnabled { get; set; }

    public bool IsCurveTransferEnabled { get; set; }

    /// <summary>
    /// TraceTime, TracePoints, TraceType and TraceThreshold set up curve tracing.
    /// </summary>
    public byte TraceTime { get; set; }

    public ushort TracePoints { get; set; }

    public TraceType TraceType { get; set; }

    public bool IsCurveSettingsForAllCycle { get; set; }

    public float TraceThreshold { get; set; }

    /// <summary>
    /// Creates a new <see cref="CommonSetting"/> instance that is a deep copy of the current object.
    /// </summary>
    /// <returns>A new <see cref="CommonSetting"/> object with the same values as the current instance. The copy is independent;
    /// modifying the returned object does not affect the original.</returns>
    public CommonSetting DeepCopy() => (CommonSetting)MemberwiseClone();
}
