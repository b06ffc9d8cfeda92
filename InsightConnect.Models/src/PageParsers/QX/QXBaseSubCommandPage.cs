using InsightConnect.Models.Interfaces.ToolPage;

namespace InsightConnect.Models.PageParsers.QX;

/// <summary>
/// A command page with an extra sub-command byte.
/// </summary>
public class QXBaseSubCommandPage : QXBaseCommandPage, IQXSubCommandPage
{
    /// <summary>
    /// Gets or sets the QX sub-command value.
    /// </summary>
    public byte SubCommand { get; set; }
}
