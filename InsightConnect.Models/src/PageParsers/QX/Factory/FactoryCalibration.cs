using System.Collections.ObjectModel;

namespace InsightConnect.Models.PageParsers.QX.Factory;

/// <summary>
/// Factory calibration values, stored as floats.
/// </summary>
public class FactoryCalibration(ReadOnlyCollection<byte> response) : QXBasePage
{
    public FactoryCalibration() : this(ReadOnlyCollection<byte>.Empty) { }

    /// <summary>
    /// The raw bytes of the calibration page.
    /// </summary>
    public ReadOnlyCollection<byte> Response { get; } = response;

    /// <summary>
    /// Gets or sets the ASC value used in calculations,
    /// applicable to both digital and C4 scales.
    /// </summary>
    public float AscValue { get; set; }

    /// <summary>
    /// Gets or sets the Tr (Torque Range) value, representing the working range of the transducer.
    /// Applicable to both digital and C4 scales.
    /// </summary>
    public float TrValue { get; set; }

    /// <summary>
    /// Both calibration values are floats, so the copy does not share state with the original.
    /// </summary>
    public FactoryCalibration DeepCopy() => (FactoryCalibration)MemberwiseClone();
}
