/*
 * Assembles a PDF with MigraDocCore and renders it with PdfSharpCore. The constructor sets the
 * font resolver and image backend and lays out the section from the PageDocument. It also records
 * the width between the side margins, which the footer tab stop and the table column scaling both
 * use. Images are read from app package files through IFileService. Table text is pre-wrapped by
 * measuring it with an XGraphics context. GetPdfFileBytes renders whatever has been added by then.
 */
using InsightConnect.Common.Enums;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Pdf;
using InsightConnect.Models.UiModels;
using MigraDocCore.DocumentObjectModel;
using ImageSource = MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes.ImageSource;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using PdfSharpCore.Drawing;
using PdfSharpCore.Fonts;
using PdfSharpCore.Utils;
using SixLabors.ImageSharp.PixelFormats;
using TableColumn = InsightConnect.Models.Pdf.TableColumn;
using VerticalAlignment = MigraDocCore.DocumentObjectModel.Tables.VerticalAlignment;

namespace InsightConnect.FileCreators;

/// <summary>
/// Builds one A4 MigraDoc document in the section added by the constructor; every Add method
/// appends to that last section, so call order is page order.
/// </summary>
public class PdfFileCreator
{
    /// <summary>
    /// The same family name goes to the Normal style and to the XFonts used for measuring, so wrap
    /// widths are measured in the font the text is drawn in.
    /// </summary>
    private const string _fontName = "segoe wp";
    private readonly IFileService _fileService;
    private readonly Document _document;
    private readonly double _availablePageWidth;

    public PdfFileCreator(PageDocument pageDocument, IFileService fileService)
    {
        _fileService = fileService;

        // The font resolver is set process-wide, so every PDF rendered afterwards uses it, not
        // only this document. It is set once: PdfSharpCore refuses another resolver after the first was used.
        if (GlobalFontSettings.FontResolver is not SegoeWpFontResolver)
            GlobalFontSettings.FontResolver = new SegoeWpFontResolver();
        // The ImageSharp backend is installed only when no image backend is set yet; it decodes
        // the bytes passed from GetImageSource.
        ImageSource.ImageSourceImpl ??= new ImageSharpImageSource<Rgba32>();

        _document = new Document();

        var pageSection = _document.AddSection();
        SetupPageLayout(pageDocument, ref pageSection);
        // Must follow SetupPageLayout, because the width depends on the orientation set there.
        _availablePageWidth = GetAvailablePageWidth(pageDocument, pageSection);

        SetupPageStyle(pageDocument);
    }

    public async Task AddPageHeader(PageDocument pageDocument)
    {
        if (pageDocument.HeaderImage is null)
            return;

        var pageSection = _document.LastSection;
        var headerFooter = pageSection.Headers.Primary;
        // Header geometry scales with the top margin. A 60 pt margin gives a 20 pt header distance
        // and an image 24 pt high and 120 pt wide.
        pageSection.PageSetup.HeaderDistance = Unit.FromPoint(pageDocument.TopMargin / 3);

        var paragraph = headerFooter.AddParagraph();
        // The header image is attached only after its file is read, so callers must await this
        // call.
        var imageSource = await GetImageSource(pageDocument.HeaderImage).ConfigureAwait(false);
        var image = paragraph.AddImage(imageSource);
        image.Height = Unit.FromPoint(pageDocument.TopMargin * 0.4);
        image.Width = Unit.FromPoint(pageDocument.TopMargin * 2);
    }

    public void AddPageFooter(PageDocument pageDocument)
    {
        var pageSection = _document.LastSection;
        var headerFooter = pageSection.Footers.Primary;
        // The footer sits at 15% of the bottom margin from the page edge.
        pageSection.PageSetup.FooterDistance = Unit.FromPoint(pageDocument.BottomMargin * 0.15);

        var paragraph = headerFooter.AddParagraph();
        // The leading tab moves the page text to the right-aligned stop set below, so text such as
        // "3/10" ends at the right margin.
        paragraph.AddTab();
        paragraph.AddPageField();
        // Clearing first leaves this stop as the only one the tab can reach.
        paragraph.Format.TabStops.Clear();
        paragraph.Format.TabStops.AddTabStop(Unit.FromPoint(_availablePageWidth), TabAlignment.Right);
        paragraph.AddText("/");
        paragraph.AddNumPagesField();
    }

    public void AddTable(TableHeader tableHeader, TableRow tableRow)
    {
        // A zero-size measuring context is enough for MeasureString; every wrap call in this table
        // shares it.
        var graphicsForMeasureString = XGraphics.CreateMeasureContext(new XSize(0, 0), XGraphicsUnit.Point, XPageDirection.Downwards);
        var pageSection = _document.LastSection;
        var table = pageSection.AddTable();

        table.Rows.Alignment = RowAlignment.Left;
        table.Rows.LeftIndent = Unit.Zero;

        table.Borders.Visible = true;
        table.Borders.Width = Unit.FromPoint(0.1);
        table.Borders.Color = ParseColor("#707070");

        var tableColumns = tableHeader.TableColumns;
        // Header column widths act as relative weights that are scaled to fill the available
        // width. Weights 1, 1 and 2 on a 500 pt width become 125, 125 and 250 pt.
        var totalColumnsWidth = tableColumns.Sum(t => t.ColumnWidth);
        var columnWidthAdjustedRatio = _availablePageWidth / totalColumnsWidth;
        var columnWidths = tableColumns.Select(t => t.ColumnWidth * columnWidthAdjustedRatio).ToList();
        // Text is wrapped against the column width minus the border and both paddings. With 2 pt
        // paddings, 125 − (0.1 + 2 + 2) leaves 120.9 pt.
        var columnWidthWithPadding = columnWidths
           .Select(c => c - (table.Borders.Width.Point + tableHeader.LeftPadding + tableHeader.RightPadding)).ToList();
        var numberOfColumns = columnWidths.Count;

        for (var i = 0; i < numberOfColumns; i++)
        {
            var width = columnWidths[i];
            // A scaled width of exactly zero is replaced by 20 pt.
            var column = table.AddColumn(Unit.FromPoint(width == 0 ? 20 : width));
            column.LeftPadding = Unit.FromPoint(tableHeader.LeftPadding);
            column.RightPadding = Unit.FromPoint(tableHeader.RightPadding);
        }

        // This font mirrors the Header style's size and weight so that header titles are measured
        // as they will be drawn.
        var headerFont = new XFont(_fontName, tableHeader.FontSize, tableHeader.IsBold ? XFontStyle.Bold : XFontStyle.Regular);
        // The built-in Header style is shared by the whole document and changed in place, so the
        // last table added sets the header font for every table.
        var headerStyle = _document.Styles["Header"];
        if (headerStyle is not null)
        {
            headerStyle.Font.Size = Unit.FromPoint(tableHeader.FontSize);
            headerStyle.Font.Bold = tableHeader.IsBold;
        }

        var headerRow = table.AddRow();
        // When DrawHeaderToEachPage is true, the header row repeats at the top of each page the
        // table spans.
        headerRow.HeadingFormat = tableHeader.DrawHeaderToEachPage;
        headerRow.VerticalAlignment = VerticalAlignment.Center;
        headerRow.Format.Alignment = GetParagraphAlignment(tableHeader.AlignmentType);
        headerRow.Style = "Header";
        headerRow.Shading.Color = tableHeader.BackgroundColor is not null
            ? ParseColor(tableHeader.BackgroundColor)
            : MigraDocCore.DocumentObjectModel.Colors.Transparent;
        // The header row takes its top and bottom padding from tableRow, not from tableHeader.
        headerRow.TopPadding = Unit.FromPoint(tableRow.TopPadding);
        headerRow.BottomPadding = Unit.FromPoint(tableRow.BottomPadding);
        // With HeightRule AtLeast the height is only a minimum, and wrapped text can make the row
        // taller.
        headerRow.Height = Unit.FromPoint(tableHeader.MinimumRowHeight);
        headerRow.HeightRule = RowHeightRule.AtLeast;

        // Titles match columns by position, and each title is pre-wrapped to its column's text
        // width.
        for (var i = 0; i < numberOfColumns; i++)
            headerRow[i].AddParagraph(
                GetWrappedString(
                    tableColumns.ElementAt(i).Title,
                    graphicsForMeasureString,
                    headerFont,
                    columnWidthWithPadding[i]));

        // This box covers only the rows present so far, here the header row. The call after the
        // data rows boxes the whole table.
        table.SetEdge(0, 0, table.Columns.Count, table.Rows.Count, Edge.Box, BorderStyle.Single, Unit.FromPoint(0.2), ParseColor("#000000"));

        // Data
        var rowFont = new XFont(_fontName, tableRow.FontSize, XFontStyle.Regular);
        // Adding a style raises the count, so the next table or paragraph gets a different suffix.
        var dataRowStyleName = $"DataRowStyle{_document.Styles.Count}";
        // Each call adds a style under its own name, so every table keeps its own row settings.
        var dataRowStyle = _document.Styles.AddStyle(dataRowStyleName, "Normal");
        dataRowStyle.Font.Size = Unit.FromPoint(tableRow.FontSize);
        dataRowStyle.ParagraphFormat.Alignment = GetParagraphAlignment(tableRow.AlignmentType);

        // Each RowData item is read by column index with ElementAt, so it must hold at least as
        // many values as there are header columns.
        foreach (var rowItem in tableRow.RowData)
        {
            var row = table.AddRow();
            row.Style = dataRowStyleName;
            row.VerticalAlignment = VerticalAlignment.Center;
            row.TopPadding = Unit.FromPoint(tableRow.TopPadding);
            row.BottomPadding = Unit.FromPoint(tableRow.BottomPadding);
            row.Height = Unit.FromPoint(tableRow.MinimumRowHeight);
            row.HeightRule = RowHeightRule.AtLeast;

            for (var i = 0; i < numberOfColumns; i++)
                row[i].AddParagraph(
                    GetWrappedString(
                        rowItem.ElementAt(i),
                        graphicsForMeasureString,
                        rowFont,
                        columnWidthWithPadding[i]));
        }

        table.SetEdge(0, 0, table.Columns.Count, table.Rows.Count, Edge.Box, BorderStyle.Single, Unit.FromPoint(0.2), ParseColor("#000000"));
    }

    /// <summary>
    /// The defaults give an empty, regular 5 pt paragraph with no spacing or indents.
    /// </summary>
    public void AddParagraph(string text = "", double fontSize = 5, bool isBold = false, int spaceBefore = 0, int spaceAfter = 0, int leftIndent = 0, int rightIndent = 0)
    {
        var paraStyleName = $"ParagraphStyle{_document.Styles.Count}";
        // Each call adds a style under its own name, so every paragraph keeps its own font size
        // and weight.
        var paraStyle = _document.Styles.AddStyle(paraStyleName, "Normal");
        paraStyle.Font.Size = Unit.FromPoint(fontSize);
        paraStyle.Font.Bold = isBold;

        var paragraph = _document.LastSection.AddParagraph(text);
        paragraph.Style = paraStyleName;

        paragraph.Format.SpaceBefore = Unit.FromPoint(spaceBefore);
        paragraph.Format.SpaceAfter = Unit.FromPoint(spaceAfter);
        paragraph.Format.LeftIndent = Unit.FromPoint(leftIndent);
        paragraph.Format.RightIndent = Unit.FromPoint(rightIndent);
    }

    public async Task AddImage(string fileName, int height, int width, int fromLeft, int fromTop)
    {
        // The image is added only after its file is read, so callers must await this before adding
        // the next element, or page order changes.
        var imageSource = await GetImageSource(fileName).ConfigureAwait(false);

        var image = _document.LastSection.AddImage(imageSource);
        image.Height = Unit.FromPoint(height);
        image.Width = Unit.FromPoint(width);
        image.Left = Unit.FromPoint(fromLeft);
        image.Top = Unit.FromPoint(fromTop);
    }

    public void AddPageBreak() => _document.LastSection.AddPageBreak();

    /// <summary>
    /// The line is the top border of an empty paragraph, so its length follows the indents, and its
    /// thickness and colour are those of the border.
    /// </summary>
    public void AddHorizontalLine(double width, string color, double spaceBefore = 0, double spaceAfter = 0, double rightIndent = 0, double leftIndent = 0)
    {
        var section = _document.LastSection;
        var paragraph = section.AddParagraph();
        paragraph.Format.Borders.Top.Width = Unit.FromPoint(width);
        paragraph.Format.Borders.Top.Color = ParseColor(color);
        paragraph.Format.SpaceBefore = Unit.FromPoint(spaceBefore);
        paragraph.Format.SpaceAfter = Unit.FromPoint(spaceAfter);
        paragraph.Format.RightIndent = Unit.FromPoint(rightIndent);
        paragraph.Format.LeftIndent = Unit.FromPoint(leftIndent);
    }

    /// <summary>
    /// All pairs go into one paragraph as "Title : Value" with bold titles. Each pair, the last one
    /// included, is followed by inBetweenSpace spaces.
    /// </summary>
    public void AddTitleValueStrings(IEnumerable<TitleValue> titleValues, double fontSize, int inBetweenSpace, string fontColor = "#000000", int spaceBefore = 0, int spaceAfter = 0, int leftIndent = 0, int rightIndent = 0)
    {
        var section = _document.LastSection;
        var paragraph = section.AddParagraph();
        paragraph.Format.Font.Size = Unit.FromPoint(fontSize);
        paragraph.Format.Font.Color = ParseColor(fontColor);
        paragraph.Format.SpaceBefore = Unit.FromPoint(spaceBefore);
        paragraph.Format.SpaceAfter = Unit.FromPoint(spaceAfter);
        paragraph.Format.RightIndent = Unit.FromPoint(rightIndent);
        paragraph.Format.LeftIndent = Unit.FromPoint(leftIndent);

        foreach (var tv in titleValues)
        {
            paragraph.AddFormattedText($"{tv.Title} : ", TextFormat.Bold);
            paragraph.AddFormattedText(tv.Value, TextFormat.NotBold);
            paragraph.AddSpace(inBetweenSpace);
        }
    }

    public byte[] GetPdfFileBytes(string pdfMetaData)
    {
        // Each call renders everything added so far. Elements added afterwards appear only in a
        // later call.
        var pdfRenderer = new PdfDocumentRenderer();
        pdfRenderer.Document = _document;
        pdfRenderer.RenderDocument();

        // The PDF document exists once rendered. The Creator metadata field carries the caller's
        // text, while Author is always fixed.
        pdfRenderer.PdfDocument.Info.Author = "INSIGHT Connect";
        pdfRenderer.PdfDocument.Info.Creator = pdfMetaData;

        using var memoryStream = new MemoryStream();
        // Passing false keeps the stream open so that ToArray can read it; the using statement
        // disposes of it afterwards.
        pdfRenderer.Save(memoryStream, false);
        return memoryStream.ToArray();
    }

    private void SetupPageLayout(PageDocument pageDocument, ref Section pageSection)
    {
        pageSection.PageSetup.PageFormat = PageFormat.A4;
        pageSection.PageSetup.Orientation = pageDocument.IsPortrait ? Orientation.Portrait : Orientation.Landscape;
        pageSection.PageSetup.TopMargin = Unit.FromPoint(pageDocument.TopMargin);
        pageSection.PageSetup.BottomMargin = Unit.FromPoint(pageDocument.BottomMargin);
        pageSection.PageSetup.LeftMargin = Unit.FromPoint(pageDocument.LeftMargin);
        pageSection.PageSetup.RightMargin = Unit.FromPoint(pageDocument.RightMargin);
    }

    /// <summary>
    /// The page size comes from the document's default page setup, not the section's. Landscape
    /// uses its height as the width. A 595 pt page with 40 pt margins on each side leaves 515 pt.
    /// </summary>
    private double GetAvailablePageWidth(PageDocument pageDocument, Section pageSection)
    {
        var availablePageWidth = pageSection.PageSetup.Orientation is Orientation.Portrait
            ? _document.DefaultPageSetup.PageWidth.Point
            : _document.DefaultPageSetup.PageHeight.Point;

        return availablePageWidth - (pageDocument.LeftMargin + pageDocument.RightMargin);
    }

    /// <summary>
    /// Every style added by AddParagraph and AddTable is based on Normal, so this font name and
    /// base size reach them unless they override it.
    /// </summary>
    private void SetupPageStyle(PageDocument pageDocument)
    {
        var paraStyle = _document.Styles["Normal"];
        if (paraStyle is not null)
        {
            paraStyle.Font.Name = _fontName;
            paraStyle.Font.Size = Unit.FromPoint(pageDocument.FontSize);
        }
    }

    private async Task<ImageSource.IImageSource> GetImageSource(string fileName)
    {
        var imageBytes = await _fileService.ReadAppPackageFile(fileName).ConfigureAwait(false);
        // The bytes are read once; FromBinary gets a function that returns the captured array, and
        // the file name serves as the image's name.
        return ImageSource.FromBinary(fileName, () => imageBytes!);
    }

    /// <summary>
    /// MigraDocCore parses only colour names and 0x values, so "#RRGGBB" is read here as an opaque
    /// colour.
    /// </summary>
    private static MigraDocCore.DocumentObjectModel.Color ParseColor(string color)
        => color.StartsWith('#')
            ? new MigraDocCore.DocumentObjectModel.Color(0xFF000000 | Convert.ToUInt32(color[1..], 16))
            : MigraDocCore.DocumentObjectModel.Color.Parse(color);

    /// <summary>
    /// Packs space-separated words greedily into lines no wider than maxWidth and joins the lines
    /// with single spaces. MigraDoc can then break at those spaces, and a word too wide for a line
    /// of its own is cut into pieces. With room for 5 characters, "ABCDEFGH" becomes "ABCDE FGH".
    /// Repeated spaces produce empty words, which are skipped, so empty text gives an empty string.
    /// </summary>
    private string GetWrappedString(string text, XGraphics xGraphics, XFont xFont, double maxWidth)
    {
        var words = text.Split(' ');
        var processedWords = new List<string>();
        var currentLine = string.Empty;

        foreach (var originalWord in words)
        {
            var remainingPart = originalWord;
            while (remainingPart.Length > 0)
            {
                var testLine = string.IsNullOrEmpty(currentLine) ? remainingPart : $"{currentLine} {remainingPart}";
                if (GetStringWidth(testLine, xGraphics, xFont) <= maxWidth)
                {
                    currentLine = testLine;
                    remainingPart = string.Empty;
                    continue;
                }

                // A word that doesn't fit after earlier text closes the current line; the loop
                // then retries the word on an empty line.
                if (!string.IsNullOrEmpty(currentLine))
                {
                    processedWords.Add(currentLine);
                    currentLine = string.Empty;
                    continue;
                }

                // Only a word too wide on its own gets here, and testLine then equals
                // remainingPart.
                var (fittingPart, leftover) = SplitLongWord(testLine, xGraphics, xFont, maxWidth);
                processedWords.Add(fittingPart);
                remainingPart = leftover;
            }
        }

        // The last open line is still pending after the loop.
        if (!string.IsNullOrEmpty(currentLine))
            processedWords.Add(currentLine);

        return string.Join(' ', processedWords);
    }

    /// <summary>
    /// Binary search for the longest prefix that fits. low is the longest length known to fit, high
    /// the longest that might. Rounding mid up makes each step move one bound, so the loop ends.
    /// </summary>
    private (string, string) SplitLongWord(string word, XGraphics xGraphics, XFont xFont, double maxWidth)
    {
        var low = 0;
        var high = word.Length;
        while (low < high)
        {
            var mid = (low + high + 1) / 2;
            var substring = word.Substring(0, mid);
            if (GetStringWidth(substring, xGraphics, xFont) <= maxWidth)
                low = mid;
            else
                high = mid - 1;
        }

        // If not even one character fits, one is taken anyway, so the caller's loop still shortens
        // the word and ends.
        var splitLength = low > 0 ? low : 1;
        var fittingPart = word.Substring(0, splitLength);
        var leftover = word.Substring(splitLength);

        return (fittingPart, leftover);
    }

    private double GetStringWidth(string word, XGraphics xGraphics, XFont xFont) =>
        xGraphics.MeasureString(word, xFont).Width;

    /// <summary>
    /// Any AlignmentType value not listed here throws.
    /// </summary>
    private ParagraphAlignment GetParagraphAlignment(AlignmentType alignmentType)
        => alignmentType switch
        {
            AlignmentType.Left => ParagraphAlignment.Left,
            AlignmentType.Right => ParagraphAlignment.Right,
            AlignmentType.Center => ParagraphAlignment.Center,
            AlignmentType.Justify => ParagraphAlignment.Justify,
            _ => throw new NotImplementedException()
        };
}
