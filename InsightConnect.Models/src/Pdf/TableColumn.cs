/*
 * Holds one PDF table column's heading text and its width.
 */
namespace InsightConnect.Models.Pdf
{
    public class TableColumn
    {
        public string Title { get; set; }

        public double ColumnWidth { get; set; }
    }
}
