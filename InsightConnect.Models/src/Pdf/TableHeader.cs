/*
 * Describes how a PDF table's heading row is drawn: background colour string, boldness, font size,
 * alignment, padding, minimum row height, the column list, and whether it repeats on every page.
 */
using System.Collections.Generic;
using InsightConnect.Common.Enums;

namespace InsightConnect.Models.Pdf
{
    public class TableHeader
    {
        public string BackgroundColor { get; set; }
        public bool IsBold { get; set; }

        public bool DrawHeaderToEachPage { get; set; }

        public double FontSize { get; set; }

        public IEnumerable<TableColumn> TableColumns { get; set; }

        public AlignmentType AlignmentType { get; set; }

        public double LeftPadding { get; set; }
        public double RightPadding { get; set; }

        public int MinimumRowHeight { get; set; }
    }
}
