/*
 * Plain settings for laying out a PDF page: font size defaulting to 8, four margins, orientation
 * and a header image string.
 */
namespace InsightConnect.Models.Pdf
{
    public class PageDocument
    {
        public double FontSize { get; set; } = 8;

        public float LeftMargin { get; set; }

        public float RightMargin { get; set; }

        public float TopMargin { get; set; }

        public float BottomMargin { get; set; }

        public bool IsPortrait { get; set; }

        public string HeaderImage { get; set; }
    }
}
