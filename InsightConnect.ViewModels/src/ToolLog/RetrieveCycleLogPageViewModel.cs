/*
 * Lets the user choose which end-of-run columns to keep and a file name and type, then reads every
 * stored cycle record from the connected tool and writes them as a table. The constructor builds
 * the column switches from the family's cell configs and wires each switch to a count that enables
 * the save command. SaveAsync validates the name, and SaveCycleLogToFile then picks the QX or RTS
 * cell configs and reader. GetLogLocations orders the record locations, and ReadCycleLogs fetches
 * them one at a time while updating the loader text. The file creator then turns the selected
 * columns and rows into CSV or PDF bytes.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Logger;
using InsightConnect.Common.Observable;
using InsightConnect.DataServices.Converters;
using InsightConnect.DataServices.Parsers.QX;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.DataServices.Validators;
using InsightConnect.Interfaces;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Files;
using InsightConnect.Models.Interfaces;
using InsightConnect.Models.Pdf;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Models.UiModels;
using InsightConnect.ViewModels.Helpers;

namespace InsightConnect.ViewModels.ToolLog;

/// <summary>
/// Reads the cycle log (up to ToolConstants.ToolMaxCycleLogs end-of-run records) from a QX or RTS
/// tool and saves the chosen columns as a CSV or PDF file in the tool log folder. A PDF is built
/// in English, as the tool log's is.
/// </summary>
public partial class RetrieveCycleLogPageViewModel : BasePageViewModel, ILoader
{
    /// <summary>
    /// ToolFamily decides the QX or RTS path. The cached tool information, status and flash memory
    /// feed the columns, the reads and the file header.
    /// </summary>
    private readonly IAppToolState _appToolState;
    private readonly IFileService _fileService;
    private readonly IFileCreatorService _fileCreatorService;
    /// <summary>
    /// Supplies each family's column definitions: id, title, width and the selector that pulls a
    /// value from a record.
    /// </summary>
    private readonly CycleLogHelper _cycleLogHelper;

    /// <summary>
    /// Starts with a default derived from the tool state. On save it is checked for being filled in
    /// and for not matching an existing tool log file.
    /// </summary>
    [ObservableProperty] private ValidatableObject<string> _fileName;
    [ObservableProperty] private ObservableRangeCollection<TitleId> _fileTypes;
    [ObservableProperty] private TitleId _selectedFileType;
    [ObservableProperty] private ObservableRangeCollection<TitleValueSwitch> _eorParameters;
    /// <summary>
    /// Number of switched-on columns. Changing it re-evaluates SaveCommand, which needs at least
    /// one column.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(SaveCommand))] private int _selectedEorParametersCount;
    /// <summary>
    /// Shown by the loader (this view model is passed as the ILoader), so the progress text can
    /// change during the read.
    /// </summary>
    [ObservableProperty] private string _loaderTitle;

    public RetrieveCycleLogPageViewModel(INavigationService navigationService, ICommunicator communicator, IAlertService alertService,
        IAppLogger appLogger, ILocalizationService localizationService, IAppToolState appToolState, IFileService fileService,
        IFileCreatorService fileCreatorService)
        : base(navigationService, communicator, alertService, appLogger, localizationService)
    {
        _appToolState = appToolState;
        _fileService = fileService;
        _fileCreatorService = fileCreatorService;
        _cycleLogHelper = new CycleLogHelper(LocalizationService);

        Title = LocalizationService.GetValue(LocalizationKeys.RetrieveCycleLogPage_Title);
        FileName = new ValidatableObject<string> { Value = ViewModelHelper.GetDefaultToolFileName(in _appToolState) };
        FileName.Validations.AddRange(new List<IValidationRule<string>>
        {
            new RequiredValidator
            {
                ErrorMessage = string.Format(LocalizationService.GetValue(LocalizationKeys.Error_Common_Required), LocalizationService.GetValue(LocalizationKeys.Common_File_Name))
            },
            new DuplicateValidator<string>
            {
                ItemsList = _fileService.GetFileNames(FileConstants.ToolLogFolder),
                ErrorMessage = LocalizationService.GetValue(LocalizationKeys.Error_Common_Filename_Exist)
            }
        });

        FileTypes = [
            new TitleId { Id = (int)FileType.Csv, Title = LocalizationService.GetValue(LocalizationKeys.Common_FileType_Csv) },
            new TitleId { Id = (int)FileType.Pdf, Title = LocalizationService.GetValue(LocalizationKeys.Common_FileType_Pdf) }
        ];
        // CSV is preselected.
        SelectedFileType = FileTypes[0];

        // Every column starts selected; a column switched off is left out of the file.
        var columns = _appToolState.ToolFamily == ToolFamily.Revolution
            ? _cycleLogHelper.GetRtsCellConfigs(_appToolState.ToolInformation?.SerialNumber).Select(c => (c.Id, c.Title))
            : _cycleLogHelper.GetQXCellConfigs(_appToolState.CurrentStatus?.IsEtsCapable ?? false).Select(c => (c.Id, c.Title));
        EorParameters = new ObservableRangeCollection<TitleValueSwitch>(columns.Select(c => new TitleValueSwitch { Id = c.Id, Title = c.Title, SwitchValue = true }));
        foreach (var parameter in EorParameters)
            parameter.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(TitleValueSwitch.SwitchValue)) UpdateSelectedCount(); };
        UpdateSelectedCount();
    }

    [RelayCommand]
    private void EorParameterToggled(bool isToggled) => UpdateSelectedCount();

    [RelayCommand(CanExecute = nameof(CanSave))]
    private async Task SaveAsync()
    {
        AppLogger.InformationLog("Save button clicked");

        FileName.IsValid = FileName.Validate();
        if (!FileName.IsValid)
            return;

        // The name is cleaned after validation, and the file is written under the cleaned value.
        FileName.Value = _fileService.CleanFileName(FileName.Value);
        var fileType = (FileType)SelectedFileType.Id;
        bool isSuccess;
        // There is no catch here: a thrown exception leaves the method once finally has dismissed
        // the loader, and no toast is shown.
        try
        {
            LoaderTitle = LocalizationService.GetValue(LocalizationKeys.Common_Loader_Retrieving);
            await AlertService.StartLoader(this).ConfigureAwait(false);
            isSuccess = await SaveCycleLogToFile(fileType).ConfigureAwait(false);
        }
        finally
        {
            await AlertService.DismissLoader().ConfigureAwait(false);
        }

        var message = LocalizationService.GetValue(isSuccess ? LocalizationKeys.RetrieveCycleLogPage_Save_Success : LocalizationKeys.Common_SaveToolData_Failed);
        AppLogger.InformationLog($"Retrieve cycle log toast message : {message}");
        await AlertService.DisplayToast(message).ConfigureAwait(false);

        // The cycle log page reloads its file list when CanRefresh comes back with it.
        if (isSuccess)
            await NavigationService.GoBackAsync(new Dictionary<string, object> { { ParameterKeys.CanRefresh, true } }).ConfigureAwait(false);
    }

    private bool CanSave() => SelectedEorParametersCount > 0;

    private void UpdateSelectedCount() => SelectedEorParametersCount = EorParameters.Count(p => p.SwitchValue);

    private Task<bool> SaveCycleLogToFile(FileType fileType)
    {
        // A PDF is built in English, as the tool log's is.
        var languageCode = fileType == FileType.Pdf ? "en" : null;
        return _appToolState.ToolFamily == ToolFamily.Revolution
            ? SaveCycleLogToFile(fileType, _cycleLogHelper.GetRtsCellConfigs(_appToolState.ToolInformation?.SerialNumber, languageCode), GetRtsCycleLogs)
            : SaveCycleLogToFile(fileType, _cycleLogHelper.GetQXCellConfigs(_appToolState.CurrentStatus?.IsEtsCapable ?? false, languageCode), GetQxCycleLogs);
    }

    /// <summary>
    /// Columns keep the order of cellConfigs, filtered to the switched-on ids. Each log becomes one
    /// row with one value per kept column, so rows line up with the headers. Nothing is written if
    /// reading or building the file fails.
    /// </summary>
    private async Task<bool> SaveCycleLogToFile<T>(FileType fileType, List<CellConfig<T>> cellConfigs, Func<Task<List<T>?>> getCycleLogs)
    {
        var selectedIds = EorParameters.Where(p => p.SwitchValue).Select(p => p.Id).ToHashSet();
        var configs = cellConfigs.Where(c => selectedIds.Contains(c.Id)).ToList();
        var logs = await getCycleLogs().ConfigureAwait(false);
        if (logs is null)
            return false;

        // The culture follows languageCode, so a PDF's title and header labels are in English like
        // its column titles, while a CSV uses the app's current culture.
        var culture = fileType == FileType.Pdf ? new CultureInfo("en") : LocalizationService.CurrentCulture;
        var fileData = await _fileCreatorService.CreateToolLogFile(fileType,
            configs.Select(c => new TableColumn { Title = c.Title, ColumnWidth = c.CellWidth }),
            logs.Select(log => configs.Select(c => c.ValueSelector(log)).ToList()).ToList(),
            LocalizationService.GetValueByCulture(LocalizationKeys.CycleLogPage_Title, culture), GetToolInfos(culture)).ConfigureAwait(false);
        if (fileData is null)
            return false;

        // CSV output gets the cycle log extension; the file name is the cleaned FileName plus that
        // extension.
        var extension = fileType == FileType.Pdf ? FileConstants.PdfFileExtension : FileConstants.CycleLogFileExtension;
        return await _fileService.WriteBytesToFile(_fileService.GetFilePath(FileConstants.ToolLogFolder, FileName.Value + extension), fileData).ConfigureAwait(false);
    }

    /// <summary>
    /// The QX log pages follow the cycle log start page; the reference is the one-based number of
    /// the last record written. Null when a read fails.
    /// </summary>
    private async Task<List<Eor>?> GetQxCycleLogs()
    {
        // The status is read fresh because its reference and rollover flag change as the tool
        // runs; flash memory comes from the cached state.
        var currentStatus = await this.GetCurrentStatus(_appToolState, AppLogger).ConfigureAwait(false);
        var flashMemory = _appToolState.FlashMemory;
        if (currentStatus is null || flashMemory is null)
            return null;

        var parser = new EorParser(true);
        // Location 1 maps to CycleLogStartPage itself; for example, start page 200 and location 3
        // read page 202.
        return await ReadCycleLogs(GetLogLocations((int)currentStatus.CycleLogReference, currentStatus.CycleLogRolloverFlag == 1),
            location => SetToolMessage(parser, new Eor { PageId = (ushort)(flashMemory.CycleLogStartPage + location - 1) })).ConfigureAwait(false);
    }

    /// <summary>
    /// RTS records are read by their one-based location. Null when a read fails.
    /// </summary>
    private async Task<List<RtsEor>?> GetRtsCycleLogs()
    {
        // As on the QX path, the dynamic info holding the reference and rollover flag is read
        // before the records.
        var toolDynamicInfo = await ViewModelHelper.GetToolDynamicInfo(this, _appToolState, AppLogger).ConfigureAwait(false);
        if (toolDynamicInfo is null)
            return null;

        var parser = new RtsEorParser();
        // Example for GetLogLocations with a maximum of 10 records and reference 3: after a
        // rollover the locations are 4 through 10, then 1 through 3. Without a rollover they are 1
        // through 3, and reference 0 gives none.
        return await ReadCycleLogs(GetLogLocations(toolDynamicInfo.CycleLogReference, toolDynamicInfo.CycleLogRolloverFlag == 1),
            location => SetToolMessage(parser, new RtsEor { CycleLocationNumber = (ushort)location })).ConfigureAwait(false);
    }

    /// <summary>
    /// Reads one location at a time and stops at the first null, returning null so a partial log is
    /// never saved. An empty location list gives an empty list, not null.
    /// </summary>
    private async Task<List<T>?> ReadCycleLogs<T>(List<int> locations, Func<int, Task<T?>> readCycleLog)
    {
        var logs = new List<T>();
        foreach (var location in locations)
        {
            var log = await readCycleLog(location).ConfigureAwait(false);
            if (log is null)
                return null;
            logs.Add(log);
            // The progress text comes from the records read so far against the total, for example
            // 3 of 12.
            LoaderTitle = StringConverter.GetTitleWithPercentage(LocalizationService.GetValue(LocalizationKeys.Common_Loader_Retrieving), logs.Count, locations.Count);
        }
        return logs;
    }

    /// <summary>
    /// Oldest first: after a rollover the log wraps, so it starts just past the last record.
    /// </summary>
    private static List<int> GetLogLocations(int reference, bool isRolledOver) => (isRolledOver
        ? Enumerable.Range(reference + 1, ToolConstants.ToolMaxCycleLogs - reference).Concat(Enumerable.Range(1, reference))
        : Enumerable.Range(1, reference)).ToList();

    /// <summary>
    /// Header rows for the file. The serial and model numbers come from the family's cached info
    /// and are null when it is not loaded. The creation time is local, formatted invariantly as
    /// two-digit day, month and year with a 12-hour clock and AM/PM.
    /// </summary>
    private IEnumerable<TitleValue> GetToolInfos(CultureInfo culture) =>
    [
        new TitleValue { Title = LocalizationService.GetValueByCulture(LocalizationKeys.ToolInfoPage_Serial_Number, culture),
            Value = _appToolState.ToolFamily == ToolFamily.Revolution ? _appToolState.ToolInformation?.SerialNumber : _appToolState.FactoryA?.ToolSerialNumber },
        new TitleValue { Title = LocalizationService.GetValueByCulture(LocalizationKeys.ToolInfoPage_Model_Number, culture),
            Value = _appToolState.ToolFamily == ToolFamily.Revolution ? _appToolState.ToolInformation?.ModelNumber : _appToolState.FactoryA?.ModelNumber },
        new TitleValue { Title = LocalizationService.GetValueByCulture(LocalizationKeys.ToolLogPage_DateAndTime, culture),
            Value = DateTime.Now.ToString("dd/MM/yy hh:mm:ss tt", CultureInfo.InvariantCulture) }
    ];

}
