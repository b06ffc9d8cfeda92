namespace InsightConnect.Models.PageParsers.QX;

/// <summary>
/// A raw block of file data for a QX page.
/// </summary>
public class QXFileLoad : QXBasePage
{
    /// <summary>
    /// Gets or sets the byte data.
    /// </summary>
    public byte[] Data { get; set; }
}
