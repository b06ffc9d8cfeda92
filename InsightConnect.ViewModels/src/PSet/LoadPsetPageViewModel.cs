/*
 * Shows the pset files kept in the configuration folder, imports new ones into it and writes a
 * chosen file onto the connected tool. OnApplyQueryAttributes stores the target pset (a QX start
 * page or an RTS pset), and then OnNavigatedTo refreshes the list and the import command. Tapping
 * a file opens an action sheet whose load, share and delete entries route to LoadSelectedPset, the
 * file service and DeletePsetFile. LoadSelectedPset branches on the tool family, reads the JSON
 * file and checks it against the connected tool. It then sends the file page by page or as one
 * pset, reports the result in a toast and goes back on success.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Logger;
using InsightConnect.Common.Observable;
using InsightConnect.DataServices.Converters;
using InsightConnect.DataServices.Helpers;
using InsightConnect.DataServices.Parsers.QX;
using InsightConnect.DataServices.Parsers.QX.Factory;
using InsightConnect.DataServices.Parsers.QX.Pset;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Files;
using InsightConnect.Models.Files.Revolution;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.QX.Factory;
using InsightConnect.Models.PageParsers.QX.Pset;
using InsightConnect.Models.PageParsers.Revolution;

namespace InsightConnect.ViewModels.PSet;

/// <summary>
/// Lists the pset files saved in the Configuration folder (SavePsetPageViewModel writes them),
/// imports more, and loads one into the pset the page was opened for: a QX pset by its start
/// page (StepId), an RTS pset by its number (RtsPset). The file must come from a tool of the same
/// kind (ToolValidator) before anything is written.
/// </summary>
public partial class LoadPsetPageViewModel : BasePageViewModel
{
    /// <summary>
    /// Holds the shared connection state: ToolFamily picks the QX or RTS path, and CurrentStatus,
    /// FactoryA and ToolInformation are what a file is checked against.
    /// </summary>
    private readonly IAppToolState _appToolState;
    private readonly IFileService _fileService;
    /// <summary>
    /// Start page of the QX pset to overwrite, set only from the StepId query parameter. While it
    /// and _rtsPset are both null, the load entry is not offered.
    /// </summary>
    private int? _psetStartPage;
    /// <summary>
    /// RTS pset to overwrite; only its PsetNumber is used when writing.
    /// </summary>
    private RtsPset? _rtsPset;

    /// <summary>
    /// Bound list of saved files. InitialiseData replaces it whole and DeletePsetFile removes
    /// single entries.
    /// </summary>
    [ObservableProperty] private ObservableRangeCollection<FileDetail> _savedPsets;

    public LoadPsetPageViewModel(INavigationService navigationService, ICommunicator communicator, IAlertService alertService,
        IAppLogger appLogger, ILocalizationService localizationService, IAppToolState appToolState, IFileService fileService)
        : base(navigationService, communicator, alertService, appLogger, localizationService)
    {
        _appToolState = appToolState;
        _fileService = fileService;
        SavedPsets = [];
    }

    /// <summary>
    /// Import is enabled only while a tool is connected, because the connected family decides which
    /// file layout is accepted; OnNavigatedTo re-evaluates this.
    /// </summary>
    [RelayCommand(CanExecute = nameof(IsToolConnected))]
    private async Task ImportAsync()
    {
        AppLogger.InformationLog("Import button clicked");
        var fileDetail = await _fileService.PickFile(LocalizationService.GetValue(LocalizationKeys.LoadPsetPage_Select_Pset)).ConfigureAwait(false);
        // A null result means the picker was dismissed, so nothing is imported and no toast is
        // shown.
        if (fileDetail == null) return;

        // Success and failure both end in a toast. Only a successful import reloads the list, so
        // the new file appears.
        var (isSuccess, message) = await OnFileImported(fileDetail).ConfigureAwait(false);
        AppLogger.InformationLog($"Import file toast message : {message}");
        await AlertService.DisplayToast(message).ConfigureAwait(false);

        if (isSuccess)
            InitialiseData();
    }

    [RelayCommand]
    private async Task PsetSelectedAsync(FileDetail fileDetail)
    {
        AppLogger.InformationLog("A pset file is selected");
        // Keys are the localized titles shown in the sheet, so the chosen title maps straight back
        // to its handler.
        var actions = new Dictionary<string, Func<FileDetail, Task>>();
        // Loading needs a tool and the pset the page was opened for.
        if (IsToolConnected && (_psetStartPage is not null || _rtsPset is not null))
            actions.Add(LocalizationService.GetValue(LocalizationKeys.Title_Load_Pset), LoadSelectedPset);
        actions.Add(LocalizationService.GetValue(LocalizationKeys.Common_Share), file => _fileService.ShareFile(Title, file.FilePath));
        actions.Add(LocalizationService.GetValue(LocalizationKeys.Common_Delete), DeletePsetFile);

        var action = await AlertService.DisplayActionSheet(fileDetail.Name, LocalizationService.GetValue(LocalizationKeys.Common_Cancel),
            [.. actions.Keys]).ConfigureAwait(false);
        AppLogger.InformationLog($"Pset file action selected from action sheet : {action ?? "Not Selected"}");

        // The cancel title is not a key, so choosing it runs nothing, the same as dismissing the
        // sheet (null).
        if (action != null && actions.TryGetValue(action, out var selectedAction))
            await selectedAction(fileDetail).ConfigureAwait(false);
    }

    /// <summary>
    /// Runs the family-specific load behind a loader. A thrown exception is logged and counted as a
    /// failure with no specific message. This is because errorMessage is assigned only when a load
    /// returns, so the generic failed text is shown. A returned message, such as an invalid file or
    /// a validation reason, replaces that generic text.
    /// </summary>
    private async Task LoadSelectedPset(FileDetail fileDetail)
    {
        bool isSuccess;
        string? errorMessage = null;
        try
        {
            await AlertService.StartLoader(LocalizationService.GetValue(LocalizationKeys.Common_Loader_Title)).ConfigureAwait(false);
            (isSuccess, errorMessage) = _appToolState.ToolFamily == ToolFamily.Revolution
                ? await LoadRtsPset(fileDetail).ConfigureAwait(false)
                : await LoadQxPset(fileDetail).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            AppLogger.ErrorLog($"Loading the pset file exception : {ex}");
            isSuccess = false;
        }
        finally
        {
            // Dismissed in finally so the loader never stays up after an exception.
            await AlertService.DismissLoader().ConfigureAwait(false);
        }

        var message = isSuccess ? LocalizationService.GetValue(LocalizationKeys.LoadPsetPage_Load_Success)
            : errorMessage ?? LocalizationService.GetValue(LocalizationKeys.LoadPsetPage_Load_Failed);
        AppLogger.InformationLog($"Load pset toast message : {message}");
        await AlertService.DisplayToast(message).ConfigureAwait(false);

        // Leaving the page only on success lets the user pick another file after a failure.
        if (isSuccess)
            await NavigationService.GoBackAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Writes the common setting to the pset's start page, the steps to the pages after it and the
    /// reverse step to start page + ToolConstants.ReverseStepId.
    /// </summary>
    private async Task<(bool, string?)> LoadQxPset(FileDetail fileDetail)
    {
        // The file is read before any check; IsValidQxFile also handles a null result.
        var psetFile = await _fileService.ReadFromJsonFile<PsetConfiguration>(fileDetail.FilePath).ConfigureAwait(false);
        var currentStatus = _appToolState.CurrentStatus;
        var factoryA = _appToolState.FactoryA;
        // An unreadable file or a missing start page gives the invalid-file message. Missing tool
        // state on the next line gives only the generic failure.
        if (!IsValidQxFile(psetFile) || _psetStartPage is not { } startPage) return (false, LocalizationService.GetValue(LocalizationKeys.Error_Invalid_Pset_File));
        if (currentStatus is null || factoryA is null) return (false, null);

        // The file's stored status and factory pages are parsed so ToolValidator can compare them
        // with the connected tool's. A mismatch returns the validator's message and nothing is
        // written.
        var fileStatus = (CurrentStatus)new CurrentStatusParser().Parse(psetFile.CurrentStatus, false);
        var fileFactoryA = (FactoryA)new FactoryAParser().Parse(psetFile.FactoryA, false);
        var (isValid, validationMessage) = new ToolValidator(LocalizationService).IsValidToolForLoad(fileStatus, currentStatus, fileFactoryA, factoryA, false);
        if (!isValid) return (false, validationMessage);

        var commonSetting = (CommonSetting)new CommonSettingParser().Parse(psetFile.Pset.Common, false);
        // The page and configuration ids come from the target start page, not from the file, so a
        // pset saved from one start page can be loaded into another.
        commonSetting.PageId = (ushort)startPage;
        commonSetting.ConfigurationId = ToolValueConverter.GetConfigIdFromStartPage(startPage);
        // The common setting is written first. A null response stops the load, and pages already
        // written are not undone here.
        if (await SetToolMessage(new CommonSettingParser(), commonSetting, true).ConfigureAwait(false) is null) return (false, null);

        var stepParser = new PsetStepParser();
        // A missing Steps list writes no steps. Example: with start page 100, step 0 goes to page
        // 101 and step 2 to page 103.
        var steps = psetFile.Pset.Steps?.ToList() ?? [];
        for (var i = 0; i < steps.Count; i++)
        {
            var step = (PsetStep)stepParser.Parse(steps[i], false);
            step.PageId = (ushort)(startPage + i + 1);
            if (await SetToolMessage(stepParser, step, true).ConfigureAwait(false) is null) return (false, null);
        }

        // The reverse step is optional. When present it sits at a fixed offset from the start
        // page, not after the last step, so the step count does not move it.
        if (psetFile.Pset.Reverse is not null)
        {
            var reverse = (PsetStep)stepParser.Parse(psetFile.Pset.Reverse, false);
            reverse.PageId = (ushort)(startPage + ToolConstants.ReverseStepId);
            if (await SetToolMessage(stepParser, reverse, true).ConfigureAwait(false) is null) return (false, null);
        }

        return (true, null);
    }

    /// <summary>
    /// Writes the file's pset under the number of the pset the page was opened for.
    /// </summary>
    private async Task<(bool, string?)> LoadRtsPset(FileDetail fileDetail)
    {
        var psetFile = await _fileService.ReadFromJsonFile<RtsPsetConfiguration>(fileDetail.FilePath).ConfigureAwait(false);
        var toolInformation = _appToolState.ToolInformation;
        // Same split as the QX path: a bad file or a missing target gives the invalid-file
        // message, while a missing connected tool gives the generic failure.
        if (!IsValidRtsFile(psetFile) || _rtsPset is null) return (false, LocalizationService.GetValue(LocalizationKeys.Error_Invalid_Pset_File));
        if (toolInformation is null) return (false, null);

        // The file's tool information is compared with the connected tool's before the pset is
        // written; a mismatch returns the validator's message.
        var fileToolInformation = (ToolInformation)new ToolInfoParser().Parse(psetFile.ToolInfo, true);
        var (isValid, validationMessage) = new ToolValidator(LocalizationService).IsValidRtsToolForLoad(fileToolInformation, toolInformation);
        if (!isValid) return (false, validationMessage);

        var parser = new RtsPsetParser();
        var pset = (RtsPset)parser.Parse(psetFile.Pset, false);
        // The number comes from the target pset, so whatever number the file holds is ignored.
        pset.PsetNumber = _rtsPset.PsetNumber;
        var response = await SetToolMessage<BaseRtsSetResponse>(parser, pset, true).ConfigureAwait(false);
        // Success needs both a response and its IsSuccess flag. A null response or a refusal both
        // count as failure with the generic message.
        return (response is { IsSuccess: true }, null);
    }

    /// <summary>
    /// Only .cfg files in the layout of the connected tool's family are taken, and an import never
    /// overwrites a saved file of the same name.
    /// </summary>
    private async Task<(bool, string)> OnFileImported(FileDetail fileDetail)
    {
        // The extension check is case-sensitive and runs before the file is read.
        if (!fileDetail.FilePath.EndsWith(FileConstants.ConfigFileExtension))
            return (false, LocalizationService.GetValue(LocalizationKeys.Error_Invalid_Pset_File));

        // The saved copy keeps the picked file's name inside the configuration folder.
        var filePath = _fileService.GetFilePath(FileConstants.ConfigurationFolder, fileDetail.Name);
        if (_fileService.IsFileExists(filePath))
            return (false, LocalizationService.GetValue(LocalizationKeys.Error_File_Available));

        bool isSuccess;
        // Any family other than Revolution is treated as the QX layout.
        if (_appToolState.ToolFamily == ToolFamily.Revolution)
        {
            var psetFile = await _fileService.ReadFromJsonFile<RtsPsetConfiguration>(fileDetail.FilePath).ConfigureAwait(false);
            if (!IsValidRtsFile(psetFile)) return (false, LocalizationService.GetValue(LocalizationKeys.Error_Invalid_Pset_File));
            // The file is parsed and written back as JSON, so the saved file is the re-serialized
            // model rather than a byte copy.
            isSuccess = await _fileService.WriteToJsonFile(filePath, psetFile).ConfigureAwait(false);
        }
        else
        {
            var psetFile = await _fileService.ReadFromJsonFile<PsetConfiguration>(fileDetail.FilePath).ConfigureAwait(false);
            if (!IsValidQxFile(psetFile)) return (false, LocalizationService.GetValue(LocalizationKeys.Error_Invalid_Pset_File));
            isSuccess = await _fileService.WriteToJsonFile(filePath, psetFile).ConfigureAwait(false);
        }

        return (isSuccess, LocalizationService.GetValue(isSuccess ? LocalizationKeys.Common_Import_Success : LocalizationKeys.Common_Import_Fail));
    }

    /// <summary>
    /// Each page of a QX file holds a whole page as the tool sends it: a frame header and its 64 data bytes.
    /// </summary>
    private static bool IsValidQxFile(PsetConfiguration? psetFile) =>
        psetFile is { CurrentStatus: { } status, FactoryA: { } factoryA, Pset.Common: { } common }
        && new[] { status, factoryA, common }.All(page => page.Length >= ToolConstants.ResponseParseStartIndex + ToolConstants.PageDataSize);

    /// <summary>
    /// An RTS file needs both its pset and the tool information that a load validates against;
    /// their contents are not checked here.
    /// </summary>
    private static bool IsValidRtsFile(RtsPsetConfiguration? psetFile) => psetFile is { Pset: not null, ToolInfo: not null };

    /// <summary>
    /// Asks for confirmation first; answering No leaves the file in place.
    /// </summary>
    private async Task DeletePsetFile(FileDetail fileDetail)
    {
        if (!await AlertService.DisplayAlert(LocalizationService.GetValue(LocalizationKeys.Common_Alert_Title),
                string.Format(LocalizationService.GetValue(LocalizationKeys.Common_Delete_Message), fileDetail.Name),
                LocalizationService.GetValue(LocalizationKeys.Common_Yes), LocalizationService.GetValue(LocalizationKeys.Common_No)).ConfigureAwait(false))
            return;

        // The list entry is removed only when the delete succeeds, which keeps the list matching
        // the folder.
        if (_fileService.DeleteFile(fileDetail.FilePath))
            SavedPsets.Remove(fileDetail);
    }

    /// <summary>
    /// Rebuilds the list from the configuration folder, so files saved elsewhere in the app appear
    /// on each visit.
    /// </summary>
    private void InitialiseData() => ClearAndAddObservableRangeCollection(SavedPsets, _fileService.GetFileDetails(FileConstants.ConfigurationFolder));

    /// <summary>
    /// Receives the navigation parameters before the page shows. StepId must be a boxed int and
    /// RtsPset an RtsPset, or the cast throws. An absent key leaves the earlier value in place.
    /// </summary>
    public override void OnApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (query.TryGetValue(ParameterKeys.StepId, out var stepId))
            _psetStartPage = (int)stepId;
        if (query.TryGetValue(ParameterKeys.RtsPset, out var rtsPset))
            _rtsPset = (RtsPset)rtsPset;
    }

    public override void OnNavigatedTo()
    {
        base.OnNavigatedTo();
        InitialiseData();
        // The connection can change while the page is away, so the import button's enabled state
        // is recomputed on each visit.
        ImportCommand.NotifyCanExecuteChanged();
        // Loading needs a tool; without one the page only lists the saved psets.
        Title = LocalizationService.GetValue(IsToolConnected ? LocalizationKeys.Title_Load_Pset : LocalizationKeys.Title_Saved_Pset);
    }
}
