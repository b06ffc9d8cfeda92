namespace InsightConnect.Models.PageParsers.Revolution;

/// <summary>
/// One page of a firmware transfer.
/// </summary>
public class FirmwareLoad : BaseRtsSetResponse
{
    public FirmwareLoad()
    {
        // Each page starts as a 64-byte buffer. Replacing the array with one of a different length
        // changes the size of the page.
        FirmwareData = new byte[64];
    }

    /// <summary>
    /// Gets or sets the page number associated with the firmware data.
    /// </summary>
    public ushort PageNumber { get; set; }

    /// <summary>
    /// Gets or sets the firmware data as a byte array.
    /// </summary>
    public byte[] FirmwareData { get; set; }
}
