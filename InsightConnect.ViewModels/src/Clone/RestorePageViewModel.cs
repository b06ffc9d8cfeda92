/*
 * Runs the restore page. It lists the saved backup files from the Backup folder, copies picked
 * .bac files into that folder, and offers restore (only while connected), share or delete for a
 * chosen file. Import and restore pick a handler by the connected tool family (QX or Revolution)
 * through small dictionaries. A QX restore reads a JSON backup, converts its byte arrays (or an
 * older flat hex-dictionary file) into models with parsers built in the constructor, validates
 * them against the shared tool state, and writes them page by page. A Revolution restore validates
 * the stored tool info and then sends the tool setting and psets, while LoaderTitle carries
 * progress for the loader that is started with this view model.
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
using InsightConnect.DataServices.Validators;
using InsightConnect.Interfaces;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Files;
using InsightConnect.Models.Files.Revolution;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.QX.Factory;
using InsightConnect.Models.PageParsers.QX.Pset;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Models.Responses;

namespace InsightConnect.ViewModels.Clone
{
    public partial class RestorePageViewModel : BasePageViewModel, ILoader
    {
        /// <summary>
        /// Shared tool state read at call time: ToolFamily picks the QX or Revolution path, and
        /// CurrentStatus, FactoryA, FlashMemory and ToolInformation supply the connected tool's
        /// values that backups are checked against and written to.
        /// </summary>
        private readonly IAppToolState _appToolState;
        private readonly IFileService _fileService;

        #region QX Parsers

        /// <summary>
        /// The QX parsers are created in the constructor only when ToolFamily is QX and stay null
        /// otherwise; the QX methods below use them with the null-forgiving operator, so they are
        /// meant to run only after the family dispatch in LoadBackupFile or OnFileImported has
        /// chosen QX.
        /// </summary>
        private readonly CurrentStatusParser? _currentStatusParser;
        private readonly CommonSettingParser? _commonSettingParser;
        private readonly PsetStepParser? _stepParser;
        private readonly FactoryAParser? _factoryAParser;
        private readonly RadioSettingParser? _radioSettingParser;
        private readonly GeneralSettingParser? _generalSettingParser;


        #endregion

        /// <summary>
        /// Backup files listed on the page; refilled from the Backup folder by InitialiseData and
        /// trimmed by DeleteBackupFile.
        /// </summary>
        [ObservableProperty]
        private ObservableRangeCollection<FileDetail> _savedBackups;

        /// <summary>
        /// Text for the loader; the view model passes itself to StartLoader, and
        /// SetLoaderTitleInPercentage rewrites this with a percentage during a send.
        /// </summary>
        [ObservableProperty]
        private string _loaderTitle;

        public RestorePageViewModel(INavigationService navigationService,
            ICommunicator communicator,
            IAlertService alertService,
            IAppLogger appLogger,
            ILocalizationService localizationService,
            IAppToolState appToolState,
            IFileService fileService) : base(navigationService, communicator, alertService, appLogger, localizationService)
        {
            _appToolState = appToolState;
            _fileService = fileService;
            // Parsers are built only for QX; a Revolution restore creates its own RTS parsers per
            // call in LoadRtsBackupFile.
            if (_appToolState.ToolFamily == ToolFamily.QX)
            {
                _currentStatusParser = new CurrentStatusParser();
                _commonSettingParser = new CommonSettingParser();
                _stepParser = new PsetStepParser();
                _factoryAParser = new FactoryAParser();
                _radioSettingParser = new RadioSettingParser();
                _generalSettingParser = new GeneralSettingParser();
            }

            SavedBackups = new ObservableRangeCollection<FileDetail>();
        }

        /// <summary>
        /// Import is enabled only while a tool is connected; OnNavigatedTo calls
        /// NotifyCanExecuteChanged so the command re-checks IsToolConnected each time the page is
        /// shown.
        /// </summary>
        [RelayCommand(CanExecute = nameof(IsToolConnected))]
        private async Task ImportAsync()
        {
            AppLogger.InformationLog("Import button clicked");
            FileDetail? fileDetail = await _fileService.PickFile(LocalizationService.GetValue("RestorePage_Select_Backup")).ConfigureAwait(false);
            // A null result means no file was picked, so nothing is imported and no toast is
            // shown.
            if (fileDetail == null) return;

            AppLogger.InformationLog($"Import file is started | ToolFamily : {_appToolState.ToolFamily}");
            (bool isSuccess, string message) = await OnFileImported(fileDetail).ConfigureAwait(false);
            await AlertService.DisplayToast(message).ConfigureAwait(false);
            AppLogger.InformationLog($"Import file toast message : {message}");

            // Only a successful import reloads the list, so the copied file appears in
            // SavedBackups.
            if (isSuccess)
            {
                InitialiseData();
            }
        }

        [RelayCommand]
        private async Task BackupSelectedAsync(FileDetail fileDetail)
        {
            AppLogger.InformationLog("A file is selected");
            // Maps each localized action label to its handler; the keys become the action sheet
            // buttons, and the chosen label is looked up back into this map.
            Dictionary<string, Func<FileDetail, Task>> backupSelectedMappings = new Dictionary<string, Func<FileDetail, Task>>();
            // Restore is offered only while connected, since it writes to the tool; share and
            // delete are offered in either state.
            if (IsToolConnected)
            {
                backupSelectedMappings.Add(LocalizationService.GetValue("RestorePage_Title"), RestoreSelectedBackup);
            }
            backupSelectedMappings.Add(LocalizationService.GetValue("Common_Share"), ShareBackupFile);
            backupSelectedMappings.Add(LocalizationService.GetValue("Common_Delete"), DeleteBackupFile);
            string action = await AlertService.DisplayActionSheet(fileDetail.Name,
                LocalizationService.GetValue("Common_Cancel"), backupSelectedMappings.Keys.ToArray()).ConfigureAwait(false);
            AppLogger.InformationLog($"Backup file action selected from action sheet : {action ?? "Not Selected"}");

            // A null result or the cancel label ends the flow without invoking any handler.
            if (action == null || action == LocalizationService.GetValue("Common_Cancel")) return;

            await backupSelectedMappings[action].Invoke(fileDetail).ConfigureAwait(false);
        }

        private async Task RestoreSelectedBackup(FileDetail fileDetail)
        {
            // errorMessage stays null when LoadBackupFile throws or returns no message, which
            // makes the toast fall back to the generic load-failed text.
            string? errorMessage = null;
            bool isSuccess;
            try
            {
                LoaderTitle = LocalizationService.GetValue("Common_Loader_Title");
                AppLogger.InformationLog($"Restoring selected file is started | ToolFamily : {_appToolState.ToolFamily}");
                await AlertService.StartLoader(this).ConfigureAwait(false);
                // The inner catch turns any exception from loading or sending into a plain
                // failure, so the toast and logging below still run.
                try
                {
                    (isSuccess, errorMessage) = await LoadBackupFile(fileDetail).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    AppLogger.ErrorLog($"Restoring selected file exception : {ex}");
                    isSuccess = false;
                }

                await Task.Delay(100);
            }
            finally
            {
                // The finally dismisses the loader on every exit from the try, including when the
                // load throws.
                await AlertService.DismissLoader().ConfigureAwait(false);
            }
            // Example: a validator message is shown as it is; a failure with no message shows
            // RestorePage_Load_Failed; success shows RestorePage_Load_Success.
            string toastMessage = !isSuccess ? errorMessage ?? LocalizationService.GetValue("RestorePage_Load_Failed") : LocalizationService.GetValue("RestorePage_Load_Success");
            await AlertService.DisplayToast(toastMessage);
            AppLogger.InformationLog($"Restoring selected file toast message : {toastMessage}");

            // Only a successful restore leaves the page.
            if (isSuccess)
            {
                await NavigationService.GoBackAsync().ConfigureAwait(false);
            }
        }

        private Task ShareBackupFile(FileDetail fileDetail)
        {
            // Shares the file at its stored path, titled with the backup page title.
            return _fileService.ShareFile(LocalizationService.GetValue("BackupPage_Title"), fileDetail.FilePath);
        }

        private async Task DeleteBackupFile(FileDetail fileDetail)
        {
            bool isConfirmed = await AlertService.DisplayAlert(LocalizationService.GetValue("Common_Alert_Title"), string.Format(LocalizationService.GetValue("Common_Delete_Message"), fileDetail.Name), LocalizationService.GetValue("Common_Yes"), LocalizationService.GetValue("Common_No")).ConfigureAwait(false);
            if (!isConfirmed)
            {
                AppLogger.InformationLog("Delete action cancelled");
                return;
            }
            AppLogger.InformationLog("Delete action confirmed");

            // The entry is removed from the list only when the file service reports the delete
            // succeeded, so a failed delete leaves the row in place.
            if (_fileService.DeleteFile(fileDetail.FilePath))
            {
                AppLogger.InformationLog("File deleted successfully");
                SavedBackups.Remove(fileDetail);
            }
        }

        /// <summary>
        /// Chooses the loader for the current tool family; a family with no entry returns (false,
        /// null), which RestoreSelectedBackup shows as the generic failure toast.
        /// </summary>
        private Task<(bool, string?)> LoadBackupFile(FileDetail fileDetail)
        {
            Dictionary<ToolFamily, Func<FileDetail, Task<(bool, string?)>>> loadBackupFileMappings = new Dictionary<ToolFamily, Func<FileDetail, Task<(bool, string?)>>>
            {
                {ToolFamily.QX,LoadQxBackupFile},
                {ToolFamily.Revolution,LoadRtsBackupFile}
            };
            if (!loadBackupFileMappings.ContainsKey(_appToolState.ToolFamily))
            {
                return Task.FromResult<(bool, string?)>((false, null));
            }
            return loadBackupFileMappings[_appToolState.ToolFamily].Invoke(fileDetail);
        }

        /// <summary>
        /// QX restore: read the JSON backup, convert it to parsed models (through the legacy path
        /// when the file is in the older flat format), check it against the connected tool, then
        /// send it page by page.
        /// </summary>
        private async Task<(bool, string?)> LoadQxBackupFile(FileDetail fileDetail)
        {
            AppLogger.InformationLog("Reading the selected QX file");
            ToolBackup? toolBackup = await _fileService.ReadFromJsonFile<ToolBackup>(fileDetail.FilePath);
            // A file that cannot be read as ToolBackup fails with no message, giving the generic
            // failure toast.
            if (toolBackup == null) return (false, null);

            ToolValidator toolValidator = new ToolValidator(LocalizationService);
            (bool isValidationSuccess, string? validationMessage) = (false, null);
            bool isSuccess;
            ToolBackupResponse? backupResponse;

            // A file whose ToolBackup sections are all null is re-read as a flat key-to-hex
            // dictionary by GetBackupFromLegacyAppFile; otherwise its byte arrays are parsed
            // directly.
            if (IsLegacyAppFile(toolBackup))
            {
                (isSuccess, backupResponse) = await GetBackupFromLegacyAppFile(fileDetail.FilePath);
            }
            else
            {
                (isSuccess, backupResponse) = GetBackup(toolBackup);
            }

            // Parsing failures are caught inside both helpers and reported only as false, so no
            // message is passed on here.
            if (!isSuccess) return (false, null);

            AppLogger.InformationLog("Checking compatibility of the backup data");
            CurrentStatus? currentStatus = _appToolState.CurrentStatus;
            FactoryA? factoryA = _appToolState.FactoryA;
            // The connected tool's current status and factory data must already be known, since
            // the backup's own values are compared against them.
            if (currentStatus == null || factoryA == null) return (false, null);
            (isValidationSuccess, validationMessage) = toolValidator
                .IsValidToolForLoad(backupResponse.CurrentStatus, currentStatus, backupResponse.FactoryA, factoryA, true);
            // A failed check returns the validator's message so the toast tells the user why the
            // backup does not fit this tool.
            if (!isValidationSuccess) return (false, validationMessage);

            // The same validator is passed on so SendDataToTool can decide whether radio settings
            // may be written.
            isSuccess = await SendDataToTool(backupResponse, toolValidator).ConfigureAwait(false);
            return (isSuccess, null);
        }

        /// <summary>
        /// Copies an external .bac file into the Backup folder in the format of the current tool
        /// family; returns a success flag and a message that ImportAsync shows as a toast.
        /// </summary>
        private async Task<(bool, string?)> OnFileImported(FileDetail fileDetail)
        {
            // Only files whose path ends in .bac are accepted; anything else gets the invalid-file
            // message before any read.
            if (!fileDetail.FilePath.EndsWith(".bac"))
            {
                return (false, LocalizationService.GetValue("Error_Invalid_Backup_File"));
            }

            // The copy keeps the picked file's name inside the Backup folder, the same folder
            // InitialiseData lists.
            string filePath = _fileService.GetFilePath("Backup", fileDetail.Name);
            // An existing file of the same name is not overwritten; the import is refused with the
            // file-exists message.
            if (_fileService.IsFileExists(filePath))
            {
                return (false, LocalizationService.GetValue("Error_File_Available"));
            }

            // Dispatch by tool family, as in LoadBackupFile; an unmapped family yields the generic
            // import-fail message.
            Dictionary<ToolFamily, Func<FileDetail, string, Task<(bool, string?)>>> fileImportMappings = new Dictionary<ToolFamily, Func<FileDetail, string, Task<(bool, string?)>>>
            {
                {ToolFamily.QX,OnQxFileImported},
                {ToolFamily.Revolution,OnRtsFileImported}
            };
            (bool isSuccess, string? failureMsg) = fileImportMappings.ContainsKey(_appToolState.ToolFamily)
                ? await fileImportMappings[_appToolState.ToolFamily].Invoke(fileDetail, filePath)
                : (false, LocalizationService.GetValue("Common_Import_Fail"));
            return (isSuccess, failureMsg);
        }

        /// <summary>
        /// Stores a QX backup under filePath. A legacy file is converted to the current ToolBackup
        /// shape before writing, so the saved copy is in the shape that LoadQxBackupFile parses
        /// directly; a current-format file is written as read.
        /// </summary>
        private async Task<(bool, string?)> OnQxFileImported(FileDetail fileDetail, string filePath)
        {
            AppLogger.InformationLog("Reading backup data from Qx file");
            ToolBackup? toolBackup = await _fileService.ReadFromJsonFile<ToolBackup>(fileDetail.FilePath);
            // Unreadable JSON is rejected with the invalid-file message and nothing is written.
            if (toolBackup == null) return (false, LocalizationService.GetValue("Error_Invalid_Backup_File"));
            bool isSuccess;
            //Get backup data from legacy file and fill data to current tool backup
            if (IsLegacyAppFile(toolBackup))
            {
                (isSuccess, var backupResponse) = await GetBackupFromLegacyAppFile(fileDetail.FilePath);
                if (!isSuccess) return (false, LocalizationService.GetValue("Common_Import_Fail"));
                // The parsed legacy data is turned back into raw byte arrays, the reverse of what
                // GetBackup does.
                toolBackup = GetToolBackupFromResponse(backupResponse);
            }

            AppLogger.InformationLog("Writing backup data to a file");
            isSuccess = await _fileService.WriteToJsonFile(filePath, toolBackup, false);
            // The message follows the write result: import-success when written, import-fail
            // otherwise.
            return (isSuccess, isSuccess ? LocalizationService.GetValue("Common_Import_Success") : LocalizationService.GetValue("Common_Import_Fail"));
        }

        /// <summary>
        /// Rebuilds a ToolBackup from parsed models by taking each model's Response bytes, so it
        /// can be written as JSON; a pset without a reverse step keeps Reverse null.
        /// </summary>
        private ToolBackup GetToolBackupFromResponse(ToolBackupResponse backupResponse)
        {
            AppLogger.InformationLog("Fetching the tool backup response from legacy file");
            ToolBackup toolBackup = new ToolBackup
            {
                CurrentStatus = backupResponse.CurrentStatus.Response.ToArray(),
                GeneralSettings = backupResponse.GeneralSetting.Response.ToArray(),
                RadioSettings = backupResponse.RadioSetting.Response.ToArray(),
                FactoryA = backupResponse.FactoryA.Response.ToArray()
            };

            List<Pset> psets = new List<Pset>();
            // Each pset keeps its start page, and its steps stay in the same order as in the
            // response.
            foreach (PsetResponse pset in backupResponse.Psets)
            {
                Pset backupPset = new Pset
                {
                    StartPageId = pset.StartPage,
                    Common = pset.CommonSetting.Response.ToArray(),
                    Reverse = pset.Reverse?.Response.ToArray(),
                    Steps = pset.Steps.Select(s => s.Response.ToArray()).ToList()
                };
                psets.Add(backupPset);
            }
            toolBackup.Psets = psets;

            return toolBackup;
        }

        /// <summary>
        /// Writes a parsed QX backup to the connected tool in a fixed order: radio settings when
        /// allowed, then general settings, then each pset's common setting, steps and reverse step.
        /// Any write that gets a null reply stops the send and returns false, and pages written
        /// before it stay written.
        /// </summary>
        private async Task<bool> SendDataToTool(ToolBackupResponse backupResponse, ToolValidator toolValidator)
        {
            AppLogger.InformationLog("Sending backup data to QX tool : started");
            // Progress counts one unit per pset plus radio and general. Example: with 3 psets max
            // is 5; the title shows 0 of 5 before radio, 1 of 5 before general, then 2, 3 and 4 of
            // 5 at the start of each pset.
            int maxProgres = backupResponse.Psets.Count + 2;//psets + radio + general
            int currentProgres = 0;
            CurrentStatus? currentStatus = _appToolState.CurrentStatus;
            FlashMemory? flashMemory = _appToolState.FlashMemory;

            // Page numbers come from FlashMemory, so without it or the current status nothing can
            // be addressed and the send fails at once.
            if (currentStatus == null || flashMemory == null)
            {
                return false;
            }
            SetLoaderTitleInPercentage(currentProgres, maxProgres);
            // Radio settings are written only when the tool reports a wireless module and the
            // validator accepts the backup's radio version against the tool's; otherwise this step
            // is skipped but still counted in progress.
            if (currentStatus.WirelessPresentFlag && toolValidator.IsValidRadioVersion(backupResponse.CurrentStatus, currentStatus))
            {
                // Page ids from the backup are replaced by the connected tool's start pages, so
                // the pages are written where this tool keeps them.
                backupResponse.RadioSetting.PageId = flashMemory.RadioSettingStartPage;
                if (await this.SetToolMessage<RadioSetting>(_radioSettingParser!, backupResponse.RadioSetting, isSetPack: true).ConfigureAwait(false) == null) return false;
            }
            SetLoaderTitleInPercentage(++currentProgres, maxProgres);
            backupResponse.GeneralSetting.PageId = flashMemory.GeneralSettingStartPage;
            if (await this.SetToolMessage<GeneralSetting>(_generalSettingParser!, backupResponse.GeneralSetting, isSetPack: true).ConfigureAwait(false) == null) return false;

            for (int i = 0; i < backupResponse.Psets.Count; i++)
            {
                SetLoaderTitleInPercentage(++currentProgres, maxProgres);
                var pset = backupResponse.Psets[i];
                // Page layout per pset: common setting at the start page, step j at start page + j
                // + 1, reverse at start page + ReverseStepId. Example: start page 40 with two
                // steps gives common 40 and steps 41 and 42.
                int psetStartPage = pset.StartPage;

                pset.CommonSetting.PageId = (ushort)psetStartPage;
                if (await this.SetToolMessage<CommonSetting>(_commonSettingParser!, pset.CommonSetting, isSetPack: true).ConfigureAwait(false) == null) return false;

                for (int j = 0; j < pset.Steps.Count; j++)
                {
                    pset.Steps[j].PageId = (ushort)(psetStartPage + j + 1);
                    if (await this.SetToolMessage<PsetStep>(_stepParser!, pset.Steps[j], isSetPack: true).ConfigureAwait(false) == null) return false;
                }

                if (pset.Reverse != null)
                {
                    pset.Reverse.PageId = (ushort)(psetStartPage + ToolConstants.ReverseStepId);
                    if (await this.SetToolMessage<PsetStep>(_stepParser!, pset.Reverse, isSetPack: true).ConfigureAwait(false) == null) return false;
                }
            }
            AppLogger.InformationLog("Sending backup data to QX tool : completed");
            return true;
        }

        /// <summary>
        /// Parses the raw byte arrays of a current-format ToolBackup into models with the QX
        /// parsers. Any exception, such as one from a null Psets list, is logged and returns
        /// (false, null) instead of throwing.
        /// </summary>
        private (bool, ToolBackupResponse?) GetBackup(ToolBackup toolBackup)
        {
            AppLogger.InformationLog("Fetching the tool backup response");
            try
            {
                var psets = new List<PsetResponse>();

                CurrentStatus currentStatus = (CurrentStatus)_currentStatusParser!.Parse(toolBackup.CurrentStatus, false);
                FactoryA factoryA = (FactoryA)_factoryAParser!.Parse(toolBackup.FactoryA, false);

                RadioSetting radioSetting = (RadioSetting)_radioSettingParser!.Parse(toolBackup.RadioSettings, false);
                GeneralSetting generalSetting = (GeneralSetting)_generalSettingParser!.Parse(toolBackup.GeneralSettings, false);

                foreach (Pset pset in toolBackup.Psets)
                {
                    PsetStep? reverse = null;
                    CommonSetting commonSetting = (CommonSetting)_commonSettingParser!.Parse(pset.Common, false);
                    if (pset.Reverse != null)
                    {
                        reverse = (PsetStep)_stepParser!.Parse(pset.Reverse, false);
                    }
                    var steps = new List<PsetStep>();
                    foreach (var step in pset.Steps)
                    {
                        steps.Add((PsetStep)_stepParser!.Parse(step, false));
                    }

                    // StartPageId is carried over because SendDataToTool derives every page id of
                    // the pset from it.
                    psets.Add(new PsetResponse
                    {
                        StartPage = pset.StartPageId,
                        CommonSetting = commonSetting,
                        Reverse = reverse,
                        Steps = steps
                    });
                }

                var backupResponse = new ToolBackupResponse()
                {
                    CurrentStatus = currentStatus,
                    FactoryA = factoryA,
                    RadioSetting = radioSetting,
                    GeneralSetting = generalSetting,
                    Psets = psets
                };

                return (true, backupResponse);
            }
            catch (Exception ex)
            {
                AppLogger.ErrorLog($"Fetching the backup data exception : {ex}");
                return (false, null);
            }
        }

        /// <summary>
        /// Reads an older backup stored as a JSON object from string keys to hex strings. Four
        /// fixed keys hold tool type, current status, radio and general settings; the rest are pset
        /// pages keyed by number and grouped into psets by the key's last digit. Any exception is
        /// logged and returns (false, null).
        /// </summary>
        private async Task<(bool, ToolBackupResponse?)> GetBackupFromLegacyAppFile(string filePath)
        {
            AppLogger.InformationLog("Getting the backup data from legacy file");
            // Fixed prefix joined to the current status hex before conversion, so the parser
            // receives it ahead of the stored bytes.
            const string headerBytes = "00000000000000";

            const string toolTypeKey = "-1";
            const string currentStatusKey = "0";
            const string radioSettingKey = "50";
            const string generalSettingKey = "60";

            try
            {
                Dictionary<string, string>? legacyMessage = await _fileService.ReadFromJsonFile<Dictionary<string, string>>(filePath);
                if (legacyMessage == null) return (false, null);

                legacyMessage.TryGetValue(toolTypeKey, out var toolType);
                legacyMessage.TryGetValue(currentStatusKey, out var currentStatusResponse);
                legacyMessage.TryGetValue(radioSettingKey, out var radioSettingResponse);
                legacyMessage.TryGetValue(generalSettingKey, out var generalSettingResponse);

                var currentStatusBytes = StringConverter.GetBytesFromHexString(headerBytes + currentStatusResponse);
                var radioSettingBytes = StringConverter.GetBytesFromHexString(radioSettingResponse);
                var generalSettingBytes = StringConverter.GetBytesFromHexString(generalSettingResponse);

                // The four fixed keys are removed only when all four are present, leaving just the
                // pset entries for the loop below.
                if (legacyMessage.ContainsKey(toolTypeKey) &&
                    legacyMessage.ContainsKey(currentStatusKey) &&
                    legacyMessage.ContainsKey(radioSettingKey) &&
                    legacyMessage.ContainsKey(generalSettingKey))
                {
                    legacyMessage.Remove(toolTypeKey);
                    legacyMessage.Remove(currentStatusKey);
                    legacyMessage.Remove(radioSettingKey);
                    legacyMessage.Remove(generalSettingKey);
                }

                var psets = new List<PsetResponse>();
                PsetResponse? currentPsetResponse = null;

                for (int i = 0; i < legacyMessage.Keys.Count; i++)
                {
                    var filesData = legacyMessage.ElementAt(i);
                    // A key that is not a number leaves messageId at 0, so it is treated as the
                    // start of a new pset.
                    int.TryParse(filesData.Key, out int messageId);
                    var messageBytes = StringConverter.GetBytesFromHexString(filesData.Value);

                    // The last digit of the key picks the role. Example: keys 30, 31 and 32 give a
                    // pset starting at page 30 with two steps; a key ending in ReverseStepId
                    // becomes that pset's reverse step.
                    var step = messageId % 10;//Each pset can have 10 steps
                    switch (step)
                    {
                        case 0:
                            // A new start key closes the pset being built and begins the next one;
                            // the final pset is added after the loop.
                            if (currentPsetResponse != null)
                            {
                                psets.Add(currentPsetResponse);
                            }
                            currentPsetResponse = new PsetResponse();
                            currentPsetResponse.StartPage = messageId;
                            currentPsetResponse.CommonSetting = (CommonSetting)_commonSettingParser!.Parse(messageBytes, false);
                            break;
                        case ToolConstants.ReverseStepId:
                            currentPsetResponse.Reverse = (PsetStep)_stepParser!.Parse(messageBytes, false);
                            break;
                        default:
                            currentPsetResponse.Steps.Add((PsetStep)_stepParser!.Parse(messageBytes, false));
                            break;
                    }
                }
                if (currentPsetResponse != null) psets.Add(currentPsetResponse);

                // Factory data comes from the stored tool type string through DefaultStrategies
                // rather than from a parsed page.
                var backupResponse = new ToolBackupResponse()
                {
                    CurrentStatus = (CurrentStatus)_currentStatusParser!.Parse(currentStatusBytes, false),
                    FactoryA = DefaultStrategies.GetFactoryAFromLegacyToolType(toolType),
                    RadioSetting = (RadioSetting)_radioSettingParser!.Parse(radioSettingBytes, false),
                    GeneralSetting = (GeneralSetting)_generalSettingParser!.Parse(generalSettingBytes, false),
                    Psets = psets
                };

                return (true, backupResponse);
            }
            catch (Exception ex)
            {
                AppLogger.ErrorLog($"Fetching backup data from legacy file exception : {ex}");
                return (false, null);
            }
        }

        /// <summary>
        /// When all five sections are null after reading as ToolBackup, the file is treated as the
        /// older flat key-to-hex format and is re-read by GetBackupFromLegacyAppFile.
        /// </summary>
        private bool IsLegacyAppFile(ToolBackup toolBackup)
        {
            if (toolBackup.CurrentStatus == null &&
                toolBackup.FactoryA == null &&
                toolBackup.Psets == null &&
                toolBackup.GeneralSettings == null &&
                toolBackup.RadioSettings == null)
            {
                AppLogger.InformationLog("Legacy file found");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets LoaderTitle to the retrieving text combined with currentValue and max by
        /// GetTitleWithPercentage.
        /// </summary>
        private void SetLoaderTitleInPercentage(int currentValue, int max)
        {
            LoaderTitle = StringConverter.GetTitleWithPercentage(LocalizationService
                        .GetValue("Common_Loader_Retrieving"), currentValue, max);
        }

        #region RTS

        /// <summary>
        /// Revolution restore: parse the stored tool info, check it against the connected tool,
        /// then parse the tool setting and each pset and send them. The parsers are created per
        /// call, unlike the QX parsers held in fields.
        /// </summary>
        private async Task<(bool, string?)> LoadRtsBackupFile(FileDetail fileDetail)
        {
            AppLogger.InformationLog("Reading the selected Rts file");
            RtsToolBackup? rtsToolBackup = await _fileService.ReadFromJsonFile<RtsToolBackup>(fileDetail.FilePath);
            if (rtsToolBackup == null) return (false, null);

            AppLogger.InformationLog("Fetching backup data");
            ToolValidator toolValidator = new ToolValidator(LocalizationService);
            RtsPsetParser rtsPsetParser = new RtsPsetParser();
            RtsToolSettingParser toolSettingParser = new RtsToolSettingParser();

            // ToolInfo is parsed with the second argument true, while every other parse in this
            // class passes false.
            var toolInfo = (ToolInformation)new ToolInfoParser().Parse(rtsToolBackup.ToolInfo, true);

            AppLogger.InformationLog("Checking compatibility of the backup data");
            ToolInformation? currentToolInfo = _appToolState.ToolInformation;
            // Without the connected tool's information there is nothing to check against, so the
            // restore fails with no message.
            if (currentToolInfo == null) return (false, null);
            (bool isSuccess, string? failureMsg) = toolValidator.IsValidRtsToolForLoad(toolInfo, currentToolInfo);
            if (!isSuccess) return (false, failureMsg);

            // Settings and psets are parsed only after validation passes, so an incompatible
            // backup sends nothing.
            var toolSetting = (RtsToolSetting)toolSettingParser.Parse(rtsToolBackup.ToolSetting, false);

            List<RtsPset> psets = new List<RtsPset>();
            foreach (var pset in rtsToolBackup.Psets)
            {
                psets.Add((RtsPset)rtsPsetParser.Parse(pset, false));
            }

            isSuccess = await SendRtsDataToTool(toolSetting, psets, toolSettingParser, rtsPsetParser);
            return (isSuccess, null);
        }

        /// <summary>
        /// Sends the tool setting first, then each pset in list order; a null reply, or one whose
        /// IsSuccess is false, stops the send and returns false.
        /// </summary>
        private async Task<bool> SendRtsDataToTool(RtsToolSetting rtsToolSetting,
            List<RtsPset> psets,
            RtsToolSettingParser toolSettingParser,
            RtsPsetParser rtsPsetParser)
        {
            AppLogger.InformationLog("Sending the backup data to Rts tool : started");
            // Progress counts psets only, and the tool setting is sent at 0. Example: with 2 psets
            // the title shows 0 of 2, then 1 of 2 and 2 of 2 as each pset starts.
            int maxProgres = psets.Count;
            int currentProgres = 0;
            SetLoaderTitleInPercentage(currentProgres, maxProgres);
            var response = await this.SetToolMessage<BaseRtsSetResponse>(toolSettingParser, rtsToolSetting, isSetPack: true).ConfigureAwait(false);
            if (response == null || !response.IsSuccess) return false;
            foreach (var pset in psets)
            {
                SetLoaderTitleInPercentage(++currentProgres, maxProgres);
                response = await this.SetToolMessage<BaseRtsSetResponse>(rtsPsetParser, pset, isSetPack: true).ConfigureAwait(false);
                if (response == null || !response.IsSuccess) return false;
            }
            AppLogger.InformationLog("Sending the backup data to Rts tool : completed");
            return true;
        }

        /// <summary>
        /// Checks that the file reads as RtsToolBackup and that at least one of its three sections
        /// is present, then writes it unchanged to filePath.
        /// </summary>
        private async Task<(bool, string?)> OnRtsFileImported(FileDetail fileDetail, string filePath)
        {
            AppLogger.InformationLog("Fetching backup data from Rts file");
            RtsToolBackup? rtsToolBackup = await _fileService.ReadFromJsonFile<RtsToolBackup>(fileDetail.FilePath);
            if (rtsToolBackup == null ||
                (rtsToolBackup.Psets == null &&
                rtsToolBackup.ToolInfo == null &&
                rtsToolBackup.ToolSetting == null))
                return (false, LocalizationService.GetValue("Error_Invalid_Backup_File"));

            AppLogger.InformationLog("Writing backup data to a file");
            var isSuccess = await _fileService.WriteToJsonFile(filePath, rtsToolBackup, false);
            return (isSuccess, isSuccess ? LocalizationService.GetValue("Common_Import_Success") : LocalizationService.GetValue("Common_Import_Fail"));
        }

        #endregion

        #region Common
        /// <summary>
        /// Replaces the list contents with the file details of the Backup folder, the folder that
        /// imports are copied into.
        /// </summary>
        private void InitialiseData()
        {
            AppLogger.InformationLog("Initialise data started");
            this.ClearAndAddObservableRangeCollection(SavedBackups, _fileService.GetFileDetails("Backup"));
            AppLogger.InformationLog("Initialise data ended");
        }

        #endregion

        #region Life Cycle

        /// <summary>
        /// Reloads the backup list each time the page is shown, re-evaluates the import command's
        /// connection check, and titles the page as restore when connected or as tool backup
        /// otherwise.
        /// </summary>
        public override void OnNavigatedTo()
        {
            base.OnNavigatedTo();
            InitialiseData();
            ImportCommand.NotifyCanExecuteChanged();
            Title = IsToolConnected ? LocalizationService.GetValue("RestorePage_Title") :
                LocalizationService.GetValue("Title_Tool_Backup");
        }
        #endregion
    }
}
