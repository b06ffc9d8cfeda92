/*
 * Holds tool fault log entries read from a QX page.
 */
namespace InsightConnect.Models.PageParsers.QX;

public class QxToolLog : QXBasePage
{
    /// <summary>
    /// Four slots, each null until assigned.
    /// </summary>
    public ToolLog[] ToolLogs { get; set; } = new ToolLog[4];
}
