using InsightConnect.Common.Enums;
using InsightConnect.Models.Pdf;
using InsightConnect.Models.UiModels;

namespace InsightConnect.Interfaces.Services;

public interface IFileCreatorService
{
    /// <summary>
    /// Builds the tool log as a CSV or PDF file; null when it cannot be created.
    /// </summary>
    Task<byte[]?> CreateToolLogFile(FileType fileType, IEnumerable<TableColumn> header, IEnumerable<IEnumerable<string>> rows, string title, IEnumerable<TitleValue> toolInfos);
}
