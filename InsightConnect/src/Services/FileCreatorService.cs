using InsightConnect.Common.Enums;
using InsightConnect.Common.Logger;
using InsightConnect.FileCreators;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Pdf;
using InsightConnect.Models.UiModels;

namespace InsightConnect.Services;

/// <summary>
/// Builds the exported tool log: a CSV of the rows under the column titles, or an A4 PDF with the
/// logo header, page numbers, the title, the tool details and the table.
/// </summary>
internal class FileCreatorService : IFileCreatorService
{
    private const string _headerImage = "ir_logo.png";
    private readonly IFileService _fileService;
    private readonly IAppServices _appServices;

    public FileCreatorService(IFileService fileService, IAppServices appServices)
    {
        _fileService = fileService;
        _appServices = appServices;
    }

    /// <summary>
    /// Returns null when the file cannot be built; the reason goes to the app log.
    /// </summary>
    public async Task<byte[]?> CreateToolLogFile(FileType fileType, IEnumerable<TableColumn> header,
        IEnumerable<IEnumerable<string>> rows, string title, IEnumerable<TitleValue> toolInfos)
    {
        try
        {
            if (fileType == FileType.Csv)
            {
                return new CsvFileCreator().GetCsvFileBytes(header.Select(h => h.Title), rows);
            }

            var pageDocument = new PageDocument
            {
                IsPortrait = true,
                TopMargin = 90,
                BottomMargin = 60,
                LeftMargin = 40,
                RightMargin = 40,
                HeaderImage = _headerImage
            };
            var pdfFileCreator = new PdfFileCreator(pageDocument, _fileService);
            try
            {
                await pdfFileCreator.AddPageHeader(pageDocument).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // The logo is a packaged asset; without it the report is made with no header image.
                AppLogger.Current.WarningLog($"Tool log PDF header image not added : {ex.Message}");
            }

            pdfFileCreator.AddPageFooter(pageDocument);
            pdfFileCreator.AddParagraph(title, fontSize: 14, isBold: true, spaceAfter: 10);
            pdfFileCreator.AddTitleValueStrings(toolInfos, fontSize: 9, inBetweenSpace: 6, spaceAfter: 15);
            pdfFileCreator.AddTable(
                new TableHeader
                {
                    TableColumns = header,
                    BackgroundColor = "#D9D9D9",
                    IsBold = true,
                    DrawHeaderToEachPage = true,
                    FontSize = 9,
                    AlignmentType = AlignmentType.Left,
                    LeftPadding = 2,
                    RightPadding = 2,
                    MinimumRowHeight = 18
                },
                new TableRow
                {
                    RowData = rows,
                    FontSize = 8,
                    AlignmentType = AlignmentType.Left,
                    TopPadding = 2,
                    BottomPadding = 2,
                    MinimumRowHeight = 14
                });

            return pdfFileCreator.GetPdfFileBytes($"INSIGHT Connect {_appServices.GetDisplayAppVersion()}");
        }
        catch (Exception ex)
        {
            AppLogger.Current.ErrorLog($"Tool log {fileType} file not created : {ex}");
            return null;
        }
    }
}
