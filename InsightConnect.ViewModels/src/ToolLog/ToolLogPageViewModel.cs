/*
 * Reads the connected tool's event log into a list, exports that list as a CSV or PDF file, and
 * clears the log on the tool. Navigating to the page, or refreshing it, runs InitialiseData, which
 * picks a reader by tool family. The QX reader requests pages of entries starting at the flash
 * memory's event log start page, and the Revolution reader requests numbered single entries; both
 * stop at the first invalid entry, sort newest first and map each entry to a UI row. ToolLogs is
 * the shared state, and the download and clear commands are enabled only while it holds entries.
 * Every long operation shows a loader and dismisses it in a finally block.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.Common.Observable;
using InsightConnect.DataServices.Parsers.Base;
using InsightConnect.DataServices.Parsers.QX;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.PageParsers;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.QX.Factory;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Models.Pdf;
using InsightConnect.Models.UiModels;
using InsightConnect.ViewModels.Helpers;

namespace InsightConnect.ViewModels.ToolLog;

public partial class ToolLogPageViewModel : BasePageViewModel
{
    #region Private Fields

    private readonly IAppToolState _appToolState;
    private readonly IFileService _fileService;
    private readonly IPermissionService _permissionService;
    private readonly IAppServices _appServices;
    private readonly IMainThreadService _mainThreadService;
    /// <summary>
    /// Read once at construction, so every later load, clear and export uses the family the tool
    /// had when the page was built.
    /// </summary>
    private readonly ToolFamily _toolFamily;
    /// <summary>
    /// Maps an event code, as built by GetFaultCode, to its description in the current culture; a
    /// lookup that misses shows "-".
    /// </summary>
    private readonly Dictionary<string, string> _errorCodes;
    private readonly IFileCreatorService _fileCreatorService;
    private readonly ErrorCodeHelper _errorCodeHelper;

    /// <summary>
    /// Exclusive upper bound of the Revolution loop, so log numbers 1 to 99 are requested, at most
    /// 99 entries.
    /// </summary>
    private const int _rtsToolLogPages = 100;
    /// <summary>
    /// The QX loop uses &lt;=, so 25 pages are read at offsets 0 to 24 from the start page.
    /// </summary>
    private const int _qxToolLogPages = 24;

    private const string _unknownErrorCode = "-";

    #endregion

    #region Constructor
    public ToolLogPageViewModel(
        INavigationService navigationService,
        ICommunicator communicator,
        IAlertService alertService,
        IAppLogger appLogger,
        ILocalizationService localizationService,
        IAppToolState appToolState,
        IFileService fileService,
        IPermissionService permissionService,
        IAppServices appServices,
        IFileCreatorService fileCreatorService,
        IMainThreadService mainThreadService
    )
        : base(navigationService, communicator, alertService, appLogger, localizationService)
    {
        _appToolState = appToolState;
        _fileService = fileService;
        _permissionService = permissionService;
        _appServices = appServices;
        _fileCreatorService = fileCreatorService;
        _mainThreadService = mainThreadService;
        _toolFamily = appToolState.ToolFamily;
        _errorCodeHelper = new ErrorCodeHelper(LocalizationService);
        // Codes must be unique, because a duplicate key makes ToDictionary throw and the
        // constructor fail.
        _errorCodes = _errorCodeHelper.GetErrorCodes(_toolFamily).ToDictionary(e => e.Code, e => e.Value);
        // Starts empty so the Count checks in the commands never see null before the first load.
        ToolLogs = [];
    }

    #endregion

    #region Observable Properties
    [ObservableProperty]
    private ObservableRangeCollection<ToolLogUiModel> _toolLogs;
    #endregion

    #region Relay Commands

    /// <summary>
    /// Enabled only while ToolLogs has entries, and re-evaluated only when
    /// NotifyCanExecuteChangedToCommand runs.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanExecuteDownloadAndClearToolLogButton))]
    private async Task DownloadToolLogAsync()
    {
        AppLogger.InformationLog("Download tool logs button clicked");

        // The empty check comes first, so an empty list never triggers a permission prompt.
        if (ToolLogs.Count == 0 || !await VerifyStoragePermission().ConfigureAwait(false))
        {
            return;
        }

        await OnDownloadToolLogs().ConfigureAwait(false);
    }

    [RelayCommand(CanExecute = nameof(CanExecuteDownloadAndClearToolLogButton))]
    private async Task ClearToolLogAsync()
    {
        AppLogger.InformationLog("Clear tool logs button clicked");
        if (ToolLogs.Count != 0)
        {
            await ClearToolLogs().ConfigureAwait(false);
        }
    }

    [RelayCommand]
    private async Task RefreshToolLogAsync()
    {
        AppLogger.InformationLog("Refresh tool logs button clicked");
        // Reloads from the tool and replaces the current rows; on failure the old rows stay.
        await InitialiseData().ConfigureAwait(false);
    }
    #endregion
    #region Private Methods

    private bool CanExecuteDownloadAndClearToolLogButton()
    {
        return ToolLogs.Count > 0;
    }

    private void NotifyCanExecuteChangedToCommand()
    {
        // Continuations after ConfigureAwait(false) may run off the UI thread, so the CanExecute
        // notifications are sent on the main thread.
        _mainThreadService.InvokeOnMainThread(() =>
        {
            DownloadToolLogCommand.NotifyCanExecuteChanged();
            ClearToolLogCommand.NotifyCanExecuteChanged();
        });
    }

    private async Task OnDownloadToolLogs()
    {
        // Keys are the localized labels shown in the action sheet, so the chosen string maps
        // straight back to a FileType. If two labels were equal, the initializer would throw on
        // the duplicate key.
        Dictionary<string, FileType> fileTypeMappings = new()
        {
            { LocalizationService.GetValue("Common_FileType_Csv"), FileType.Csv },
            { LocalizationService.GetValue("Common_FileType_Pdf"), FileType.Pdf }
        };

        string? fileTypeResponse = await AlertService.DisplayActionSheet(LocalizationService.GetValue("Common_FileType"),
            LocalizationService.GetValue("Common_Cancel"), [.. fileTypeMappings.Keys]).ConfigureAwait(false);

        AppLogger.InformationLog("File type selected from action sheet: " + (fileTypeResponse ?? "Not Selected"));

        // Null means the sheet was dismissed; the cancel label comes back as a plain string and
        // must be caught here before the dictionary lookup below.
        if (fileTypeResponse is null || fileTypeResponse == LocalizationService.GetValue("Common_Cancel"))
        {
            return;
        }

        await SaveLogsToFile(fileTypeMappings[fileTypeResponse]).ConfigureAwait(false);
    }

    private async Task InitialiseData()
    {
        try
        {
            AppLogger.InformationLog("Initialise data started");
            await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Title")).ConfigureAwait(false);

            // A family missing from this map leaves toolLogs null and goes down the failure path.
            Dictionary<ToolFamily, Func<Task<IEnumerable<ToolLogUiModel>?>>> operationMap = new()
            {
                { ToolFamily.QX, GetQxLogs },
                { ToolFamily.Revolution, GetRtsLogs }
            };

            IEnumerable<ToolLogUiModel>? toolLogs = null;
            if (operationMap.ContainsKey(_toolFamily))
            {
                toolLogs = await operationMap[_toolFamily].Invoke().ConfigureAwait(false);
            }

            // Null means the tool state had no flash memory, a read request failed, or the family
            // is not supported.
            if (toolLogs is null)
            {
                await OnInitialDataFetchFailed().ConfigureAwait(false);
                return;
            }
            ClearAndAddObservableRangeCollection(ToolLogs, toolLogs);
            // Called after the rows change so the download and clear buttons pick up the new
            // count.
            NotifyCanExecuteChangedToCommand();
            AppLogger.InformationLog("Initialise data completed");
        }
        finally
        {
            // Runs on early return and on exceptions too, so the loader never stays open.
            await AlertService.DismissLoader().ConfigureAwait(false);
        }
    }

    private async Task<IEnumerable<ToolLogUiModel>?> GetQxLogs()
    {
        AppLogger.InformationLog("Getting Qx tool logs started");
        bool isValidLog = false;
        int startPage = 255;
        List<InsightConnect.Models.PageParsers.ToolLog> qxToolLogs = [];
        QxToolLogParser qxToolLogParser = new();

        FlashMemory? flashMemory = _appToolState.FlashMemory;
        if (flashMemory is null)
        {
            return null;
        }
        startPage = flashMemory.EventLogStartPage;

        // Example: a start page of 10 requests pages 10 through 34, unless an invalid entry stops
        // the loop first.
        for (var i = 0; i <= _qxToolLogPages; i++)
        {
            int pageId = startPage + i;

            QxToolLog? qxToolLogResponse = await SetToolMessage(
                qxToolLogParser,
                new QxToolLog { PageId = (ushort)pageId }
            ).ConfigureAwait(false);

            // One failed page discards everything read so far and returns null.
            if (qxToolLogResponse is null)
            {
                return null;
            }

            foreach (InsightConnect.Models.PageParsers.ToolLog log in qxToolLogResponse.ToolLogs)
            {
                // isValidLog keeps its last value across pages. An empty first page leaves it
                // false and ends the read, while an empty later page keeps the previous true and
                // moves on.
                isValidLog = IsValidLog(log.DateTime, log.FaultType, log.FaultCode);

                if (!isValidLog)
                {
                    break;
                }
                qxToolLogs.Add(log);
            }

            // The inner break only leaves the page, so this second break stops requesting further
            // pages.
            if (!isValidLog)
            {
                break;
            }
        }
        AppLogger.InformationLog("Getting Qx tool logs completed");
        // Select is deferred, so the rows are built when the caller enumerates the result.
        return qxToolLogs.OrderByDescending(t => t.DateTime).Select(log => GetToolLogUiModel(log.DateTime, log.FaultType, log.FaultCode));
    }

    private async Task<IEnumerable<ToolLogUiModel>?> GetRtsLogs()
    {
        AppLogger.InformationLog("Getting Rts tool logs started");
        List<InsightConnect.Models.PageParsers.ToolLog> rtsToolLogs = [];
        RtsToolLogParser rtsToolLogParser = new();
        
        for (ushort logNumber = 1; logNumber < _rtsToolLogPages; logNumber++)
        {
            RtsToolLog? rtsToolLogResponse = await SetToolMessage(
                rtsToolLogParser,
                new RtsToolLog { LogNumber = logNumber }
            ).ConfigureAwait(false);

            if (rtsToolLogResponse is null)
            {
                return null;
            }
            
            // The first invalid entry ends the read, and later log numbers are never requested.
            if (!IsValidLog(rtsToolLogResponse.ToolLog.DateTime, rtsToolLogResponse.ToolLog.FaultType, rtsToolLogResponse.ToolLog.FaultCode))
            {
                break;
            }
            rtsToolLogs.Add(rtsToolLogResponse.ToolLog);
        }
        AppLogger.InformationLog("Getting Rts tool logs completed");
        return rtsToolLogs.OrderByDescending(t => t.DateTime).Select(log => GetToolLogUiModel(log.DateTime, log.FaultType, log.FaultCode));
    }

    /// <summary>
    /// Dates use a 12-hour clock with an AM/PM marker in the invariant culture, so the row text
    /// does not depend on the UI language.
    /// </summary>
    private ToolLogUiModel GetToolLogUiModel(DateTime dateTime, byte faultType, byte faultCode)
    {
        string eventCode = GetFaultCode(faultType, faultCode);
        return new ToolLogUiModel
        {
            EventCode = eventCode,
            DateTime = dateTime.ToString("dd/MM/yy hh:mm:ss tt", CultureInfo.InvariantCulture),
            Description = _errorCodes.TryGetValue(eventCode, out string? description) ? description : "-"
        };
    }

    private async Task<bool> VerifyStoragePermission()
    {
        // Only Android goes through the runtime storage permission check; other platforms continue
        // at once.
        if (_appServices.PlatformType != PlatformType.Android)
        {
            return true;
        }
        if (await _permissionService.CheckAndRequestStoragePermission())
        {
            return true;
        }

        // When the user accepts, the app settings are opened, but the method still returns false,
        // so the download has to be started again after permission is granted.
        if (await AlertService.DisplayAlert(LocalizationService.GetValue("Permission_Alert_Title"),
            LocalizationService.GetValue("Common_Alert_Storage_Permission"),
            LocalizationService.GetValue("Common_Alert_Settings"),
            LocalizationService.GetValue("Common_Cancel"),
            true,
            false).ConfigureAwait(false))
        {
            AppLogger.InformationLog("Opening the app settings");
            _appServices.LaunchAppSettings();
        }
        return false;
    }

    private async Task SaveLogsToFile(FileType fileType)
    {
        try
        {
            AppLogger.InformationLog("Saving tool logs to file");
            await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Export_To_File")).ConfigureAwait(false);
            bool isSuccess = false;

            string currentCulture = LocalizationService.CurrentCulture.Name;
            Func<ToolLogUiModel, string> eventMessage;
            CultureInfo? culture;
            // The culture name is compared exactly with "en". A name such as "en-GB" does not
            // match, so it takes the English-lookup branch. This branch looks the descriptions up
            // again by event code in the English set and passes a null culture to the header,
            // title and tool-info lookups.
            if (fileType == FileType.Pdf && currentCulture != "en")
            {
                Dictionary<string, string> englishErrorCodes = _errorCodeHelper.GetErrorCodes(_toolFamily, "en")
                    .ToDictionary(e => e.Code, e => e.Value);
                eventMessage = log =>
                    englishErrorCodes.TryGetValue(log.EventCode, out string? value) ? value : "-";
                culture = null;
            }
            else
            {
                eventMessage = log => log.Description;
                culture = LocalizationService.CurrentCulture;
            }

            // Each row holds date, event code and description, in the same order as the columns
            // from GetToolLogHeader.
            List<string[]> allLogs = new(ToolLogs.Count);
            foreach (ToolLogUiModel toolLog in ToolLogs)
            {
                allLogs.Add([toolLog.DateTime, toolLog.EventCode, eventMessage(toolLog)]);
            }

            byte[]? fileData = await _fileCreatorService.CreateToolLogFile(
                fileType,
                GetToolLogHeader(culture),
                allLogs,
                LocalizationService.GetValueByCulture("ToolInfoPage_Title", culture),
                GetToolInfos(culture)).ConfigureAwait(false);

            // If no file data comes back, the save is skipped and isSuccess stays false, so the
            // failure toast is shown.
            if (fileData is not null)
            {
                string fileExtension = fileType switch
                {
                    FileType.Csv => ".csv",
                    FileType.Pdf => ".pdf",
                    _ => string.Empty
                };
                // The extension is appended to the default tool file name; the empty fallback
                // above cannot be reached for the two types offered.
                string fileName = ViewModelHelper.GetDefaultToolFileName(in _appToolState) + fileExtension;
                isSuccess = await _fileService.SaveFile(fileName, fileData).ConfigureAwait(false);
            }

            string toastMessage = isSuccess
                ? LocalizationService.GetValue("ToolLogPage_Save_Success")
                : LocalizationService.GetValue("Common_SaveToolData_Failed");

            AppLogger.InformationLog("Saving tool logs to file toast message : " + toastMessage);
            await AlertService.DisplayToast(toastMessage).ConfigureAwait(false);
        }
        finally
        {
            await AlertService.DismissLoader().ConfigureAwait(false);
        }
    }

    private async Task ClearToolLogs()
    {
        // Cancelling returns before the loader starts, so nothing has to be dismissed.
        if (!await AlertService.DisplayAlert(LocalizationService.GetValue("Common_Alert_Title"),
            LocalizationService.GetValue("ToolLogPage_ClearToolLog_Confirmation"),
            LocalizationService.GetValue("Common_Yes"),
            LocalizationService.GetValue("Common_No"),
            false,
            true).ConfigureAwait(false))
        {
            AppLogger.InformationLog("Clear tool logs action cancelled");
            return;
        }

        try
        {
            AppLogger.InformationLog("Clear tool logs action confirmed");
            await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Title")).ConfigureAwait(false);
            bool isSuccess = false;
            // For QX any non-null reply counts as success, while Revolution also needs IsSuccess
            // on the reply. Any other family leaves isSuccess false and shows the failure toast.
            if (_toolFamily == ToolFamily.QX)
            {
                AppLogger.InformationLog("Clearing QX tool logs");
                QxBaseCommandParser qxBaseCommandParser = new();
                QXBaseCommandPage? qXBaseCommand = await SetToolMessage(
                    qxBaseCommandParser,
                    new QXBaseCommandPage { Command = (byte)SpecificCommand.ClearToolLog },
                    isSetPack: true).ConfigureAwait(false);

                isSuccess = qXBaseCommand is not null;
            }
            else if (_toolFamily == ToolFamily.Revolution)
            {
                AppLogger.InformationLog("Clearing Rts tool logs");
                McCommandParser revolutionMcCommandParser = new(ToolFamily.Revolution);
                McCommand? rtsMcCommand = await SetToolMessage(
                    revolutionMcCommandParser,
                    new McCommand { Command = SpecificCommand.ClearToolLog },
                    isSetPack: true).ConfigureAwait(false);

                if (rtsMcCommand is not null)
                {
                    isSuccess = rtsMcCommand.IsSuccess;
                }
            }

            // The local rows are cleared only after the tool confirms, so a failed command leaves
            // the list as it was.
            if (isSuccess)
            {
                ToolLogs.Clear();
                NotifyCanExecuteChangedToCommand();
            }

            string toastMessage = isSuccess
                ? LocalizationService.GetValue("ToolLogPage_ClearToolLog_Success")
                : LocalizationService.GetValue("ToolLogPage_ClearToolLog_Failure");

            AppLogger.InformationLog("Clearing tool logs toast message : " + toastMessage);
            await AlertService.DisplayToast(toastMessage).ConfigureAwait(false);
        }
        finally
        {
            await AlertService.DismissLoader().ConfigureAwait(false);
        }
    }

    private bool IsValidLog(DateTime dateTime, byte faultType, byte faultCode)
    {
        // An entry is rejected when its date is DateTime.MinValue or when its fault type or fault
        // code is 0 or 255. Example: type 0x12 with code 0x00 is invalid and ends the read.
        return dateTime != DateTime.MinValue && faultType is not 0 and not 255 && faultCode is not 0 and not 255;
    }

    private string GetFaultCode(byte faultType, byte faultCode)
    {
        // Only the fault type loses a leading zero, while the code always keeps two hex digits.
        // Example: type 0x0A with code 0x05 gives "0A", then "A", then "A-05", and type 0x1F with
        // code 0xC3 gives "1F-C3".
        string formattedFaultType = faultType.ToString("X2");
        if (formattedFaultType.StartsWith('0'))
            formattedFaultType = formattedFaultType[1..];

        return $"{formattedFaultType}-{faultCode:X2}";
    }

    /// <summary>
    /// The three widths add up to 100, and the column order matches the row arrays built in
    /// SaveLogsToFile.
    /// </summary>
    private IEnumerable<TableColumn> GetToolLogHeader(CultureInfo? culture) =>
        [
            new TableColumn
            {
                Title = LocalizationService.GetValueByCulture("ToolLogPage_DateAndTime", culture),
                ColumnWidth = 25
            },
            new TableColumn
            {
                Title = LocalizationService.GetValueByCulture("ToolLogPage_EventCode", culture),
                ColumnWidth = 15
            },
            new TableColumn
            {
                Title = LocalizationService.GetValueByCulture("ToolLogPage_Description", culture),
                ColumnWidth = 60
            }
        ];

    private IEnumerable<TitleValue> GetToolInfos(CultureInfo? culture)
    {
        string toolSerialNumber = string.Empty;
        string modelNumber = string.Empty;

        // Serial and model numbers come from FactoryA for QX and from ToolInformation for
        // Revolution. They stay empty when that data is missing or the family is neither.
        switch (_toolFamily)
        {
            case ToolFamily.QX:
                FactoryA? factoryA = _appToolState.FactoryA;
                if (factoryA is not null)
                {
                    toolSerialNumber = factoryA.ToolSerialNumber;
                    modelNumber = factoryA.ModelNumber;
                }
                break;
            case ToolFamily.Revolution:
                ToolInformation? toolInformation = _appToolState.ToolInformation;
                if (toolInformation is not null)
                {
                    toolSerialNumber = toolInformation.SerialNumber;
                    modelNumber = toolInformation.ModelNumber;
                }
                break;
        }

        return
        [
            new TitleValue
            {
                Title = LocalizationService.GetValueByCulture("ToolInfoPage_Serial_Number", culture),
                Value = toolSerialNumber
            },
            new TitleValue
            {
                Title = LocalizationService.GetValueByCulture("ToolInfoPage_Model_Number", culture),
                Value = modelNumber
            },
            new TitleValue
            {
                Title = LocalizationService.GetValueByCulture("ToolLogPage_DateAndTime", culture),
                Value = DateTime.Now.ToString("dd/MM/yy hh:mm:ss tt")
            }
        ];
    }
    #endregion

    #region Base Class Method

    public override void OnNavigatedTo()
    {
        base.OnNavigatedTo();
        // The load starts without blocking navigation, and the handler passed here rethrows any
        // exception it receives.
        InitialiseData().Await(ex => throw ex);
    }

    #endregion
}
