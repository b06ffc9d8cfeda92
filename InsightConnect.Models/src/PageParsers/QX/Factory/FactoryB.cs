using System.Collections.ObjectModel;

namespace InsightConnect.Models.PageParsers.QX.Factory;

/// <summary>
/// Factory data page B.
/// </summary>
public class FactoryB(ReadOnlyCollection<byte> response) : QXBasePage
{
    public FactoryB() : this(ReadOnlyCollection<byte>.Empty) { }

    /// <summary>
    /// The raw bytes of factory page B.
    /// </summary>
    public ReadOnlyCollection<byte> Response { get; } = response;

    /// <summary>
    /// Gets or sets the number of poles in the motor rotor.
    /// </summary>
    public byte NumberofPoles { get; set; }
}
