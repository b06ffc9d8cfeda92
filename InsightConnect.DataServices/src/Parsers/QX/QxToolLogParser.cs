using InsightConnect.DataServices.Parsers.Base;
using InsightConnect.Models.PageParsers;
using InsightConnect.Models.PageParsers.QX;

namespace InsightConnect.DataServices.Parsers.QX;

/// <summary>
/// One fault log page: its tool log entries one after another, each laid out like a page model.
/// </summary>
public class QxToolLogParser : QxPageParser<QxToolLog>
{
    private int EntrySize => GetFields(typeof(ToolLog)).Sum(f => f.Width);

    protected override void ReadData(QxToolLog page, byte[] response, int startIndex)
    {
        for (var i = 0; i < page.ToolLogs.Length; i++)
            ReadFields(page.ToolLogs[i] = new ToolLog(), response, startIndex + i * EntrySize, typeof(ToolLog));
    }

    protected override void WriteData(QxToolLog page, byte[] data, int startIndex)
    {
        for (var i = 0; i < page.ToolLogs.Length; i++)
            WriteFields(page.ToolLogs[i] ?? new ToolLog(), data, startIndex + i * EntrySize, typeof(ToolLog));
    }
}
