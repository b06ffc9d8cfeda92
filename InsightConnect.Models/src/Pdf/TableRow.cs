/*
 * Describes one PDF table row: cell text as a sequence of string sequences, font size, alignment,
 * vertical padding and minimum height.
 */
using System.Collections.Generic;
using InsightConnect.Common.Enums;

namespace InsightConnect.Models.Pdf;

public class TableRow
{
    public IEnumerable<IEnumerable<string>> RowData { get; set; }

    public double FontSize { get; set; }

    public AlignmentType AlignmentType { get; set; }

    public double TopPadding { get; set; }

    public double BottomPadding { get; set; }

    public int MinimumRowHeight { get; set; }
}
