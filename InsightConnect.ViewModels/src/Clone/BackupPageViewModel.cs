/*
 * Backs up the connected tool's data to a JSON file whose name the user enters. The constructor
 * seeds the file name from the tool state and attaches a required rule and a duplicate-name rule.
 * The save command validates and cleans the name, then picks a QX or Revolution routine by tool
 * family. Cached state supplies the fixed sections, and radio settings and psets are read live
 * from the tool. A missing cached value or a null tool reply ends the save with false, and the
 * loader shown during the save is dismissed in every case.
 */
using System.Collections.Specialized;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Logger;
using InsightConnect.DataServices.Converters;
using InsightConnect.DataServices.Parsers.Base;
using InsightConnect.DataServices.Parsers.QX;
using InsightConnect.DataServices.Parsers.QX.Pset;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.DataServices.Validators;
using InsightConnect.Interfaces;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Files;
using InsightConnect.Models.Files.Revolution;
using InsightConnect.Models.Interfaces;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.QX.Pset;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Models.UiModels;
using InsightConnect.ViewModels.Helpers;

namespace InsightConnect.ViewModels.Clone;

public partial class BackupPageViewModel : BasePageViewModel, ILoader
{
    private readonly IAppToolState _appToolState;
    private readonly IFileService _fileService;

    /// <summary>
    /// Holds the user-entered name together with its validation rules; it is checked only when the
    /// save command runs.
    /// </summary>
    [ObservableProperty] private ValidatableObject<string> _fileName;
    /// <summary>
    /// The page passes itself to AlertService.StartLoader as the loader, so changing this title
    /// during pset reads updates the progress text.
    /// </summary>
    [ObservableProperty] private string _loaderTitle;

    public BackupPageViewModel(INavigationService navigationService, ICommunicator communicator,
        IAlertService alertService, IAppLogger appLogger, ILocalizationService localizationService,
        IAppToolState appToolState, IFileService fileService) : base(navigationService,
        communicator, alertService, appLogger, localizationService)
    {
        _appToolState = appToolState;
        _fileService = fileService;

        FileName = new ValidatableObject<string> { Value = ViewModelHelper.GetDefaultToolFileName(_appToolState) };

        AppLogger.InformationLog($"Default file name : {FileName.Value}");

        // Must run after FileName is assigned, because it appends rules to FileName.Validations.
        AddValidationRules();
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        AppLogger.InformationLog("Save button clicked");

        // An invalid name returns here, before any tool traffic or file write.
        FileName.IsValid = FileName.Validate();

        if (FileName.IsValid is false)
        {
            return;
        }

        IsToolConnected = Communicator.IsToolConnected;

        var fileName = FileName.Value;
        // CleanFileName takes the name by ref, and its result is written back so the displayed
        // name matches the name used for the file.
        FileName.Value = _fileService.CleanFileName(ref fileName);

        AppLogger.InformationLog(
            $"Saving the tool data to a file is started | ToolFamily : {_appToolState.ToolFamily}");

        var isDataSaved = await SaveToolDataToFile(FileName.Value);

        var toastMessage = isDataSaved
            ? LocalizationService.GetValue("BackupPage_Save_Success")
            : LocalizationService.GetValue("Common_SaveToolData_Failed");

        await AlertService.DisplayToast(toastMessage);

        AppLogger.InformationLog($"Saving the tool data to a file toast message : {toastMessage}");

        // Only a successful save leaves the page; on failure the user stays here with the entered
        // name and can try again.
        if (isDataSaved)
        {
            await NavigationService.GoBackAsync().ConfigureAwait(false);
        }
    }

    private async Task<bool> SaveToolDataToFile(string fileName)
    {
        // Backups go in the "Backup" folder with a .bac extension, so an entered name of line1
        // becomes line1.bac.
        var filePath = _fileService.GetFilePath("Backup", $"{fileName}.bac");

        try
        {
            LoaderTitle = LocalizationService.GetValue("Common_Loader_Saving");

            await AlertService.StartLoader(this).ConfigureAwait(false);

            Dictionary<ToolFamily, Func<string, Task<bool>>> saveToolDataDictionary = new()
            {
                { ToolFamily.QX, SaveQxToolDataToFile },
                { ToolFamily.Revolution, SaveRtsToolDataToFile }
            };

            // Only QX and Revolution are mapped. Any other family throws KeyNotFoundException here, which
            // the catch below turns into a false result and the failure toast.
            return await saveToolDataDictionary[_appToolState.ToolFamily](filePath).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            AppLogger.ErrorLog($"Saving the tool data to a file exception : {ex}");

            return false;
        }
        finally
        {
            // Runs after success, after a false result and after an exception, so the loader never
            // stays open.
            await AlertService.DismissLoader().ConfigureAwait(false);
        }
    }

    private async Task<bool> SaveQxToolDataToFile(string filePath)
    {
        AppLogger.InformationLog("Fetching QX tool data");

        var factoryA = _appToolState.FactoryA;
        var currentStatusData = _appToolState.CurrentStatus;
        var generalSettingData = _appToolState.GeneralSetting;
        var flashMemory = _appToolState.FlashMemory;

        // All four sections come from cached tool state; if any is absent, no request is sent to
        // the tool.
        if (factoryA is null || currentStatusData is null || generalSettingData is null || flashMemory is null)
        {
            return false;
        }

        var toolBackup = new ToolBackup
        {
            FactoryA = factoryA.Response.ToArray(),
            CurrentStatus = currentStatusData.Response.ToArray(),
            GeneralSettings = generalSettingData.Response.ToArray()
        };

        // Radio settings are not cached, so they are read from the tool, starting at the page the
        // flash memory data gives.
        var radioSettings = await SetToolMessage(new RadioSettingParser(),
            new RadioSetting { PageId = flashMemory.RadioSettingStartPage }).ConfigureAwait(false);

        if (radioSettings is null)
        {
            return false;
        }

        var psets = await GetPsets().ConfigureAwait(false);

        if (psets is null)
        {
            return false;
        }

        toolBackup.RadioSettings = radioSettings.Response.ToArray();
        toolBackup.Psets = psets;

        AppLogger.InformationLog("Writing the QX tool data to a file");

        return await _fileService.WriteToJsonFile(filePath, toolBackup, false);
    }

    private async Task<bool> SaveRtsToolDataToFile(string filePath)
    {
        AppLogger.InformationLog("Fetching Rts tool data");

        var toolInformation = _appToolState.ToolInformation;
        var rtsToolSetting = _appToolState.RtsToolSetting;

        if (toolInformation is null || rtsToolSetting is null)
        {
            return false;
        }

        var toolInfoParser = new ToolInfoParser();
        var toolSettingParser = new RtsToolSettingParser();

        // The cached Revolution models are turned back into message packets so the file stores raw
        // tool bytes.
        var toolBackup = new RtsToolBackup
        {
            ToolInfo = toolInfoParser.GetMessagePacket(toolInformation),
            ToolSetting = toolSettingParser.GetMessagePacket(rtsToolSetting)
        };

        var psets = await GetRtsPsets().ConfigureAwait(false);

        if (psets is null)
        {
            return false;
        }

        toolBackup.Psets = psets;

        AppLogger.InformationLog("Writing the Rts tool data to a file");

        return await _fileService.WriteToJsonFile(filePath, toolBackup, false);
    }

    /// <summary>
    /// Reads every QX pset page by page: common settings at the pset's start page S, the reverse
    /// step at S plus ReverseStepId, then steps at S+1 up to S+maxPosition. A normal pset with
    /// start page S reads its steps from S+1 to S+8. Any null reply discards everything read so far
    /// and returns null.
    /// </summary>
    private async Task<List<Pset>?> GetPsets()
    {
        AppLogger.InformationLog("Getting the Psets of QX tool");

        var maxPset = _appToolState.MaxPset;
        var commonSettingParser = new CommonSettingParser();
        var psetStepParser = new PsetStepParser();
        List<Pset> psets = new();

        for (var p = 0; p < maxPset; p++)
        {
            // Passes a 1-based count, so the last pset reports maxPset of maxPset.
            LoaderTitle = GetLoaderTitleInPercentage(p + 1, maxPset);

            Pset pset = new();
            var maxPosition = 8; // Steps Maximum length is 8 if Psets are not 33 and 34
            var startPageId = ToolValueConverter.GetPsetStartPage(p);
            PsetStep? reverse = null;

            var commonSetting = await SetToolMessage(commonSettingParser,
                new CommonSetting { PageId = (ushort)startPageId }).ConfigureAwait(false);
            
            if (commonSetting is null)
            {
                return null;
            }

            // The constants are 1-based pset ids, so the 0-based index is shifted by one before
            // comparing.
            if (p + 1 == ToolConstants.BasicTorquePsetId || p + 1 == ToolConstants.BasicAnglePsetId)
            {
                maxPosition = 1; // Steps Maximum length is 1 if Pset is 33 and 34
            }
            else
            {
                // The reverse step is read only for psets that are not basic ones.
                reverse = await SetToolMessage(psetStepParser,
                    new PsetStep { PageId = (ushort)(startPageId + ToolConstants.ReverseStepId) }).ConfigureAwait(false);
                
                if (reverse is null)
                {
                    return null;
                }
            }

            List<byte[]> steps = new();

            for (var position = 1; position <= maxPosition; position++)
            {
                var step = await
                    SetToolMessage(psetStepParser,
                        new PsetStep { PageId = (ushort)(startPageId + position) }).ConfigureAwait(false);

                if (step is null)
                {
                    return null;
                }

                steps.Add(step.Response.ToArray());
            }

            // Start page, common bytes, reverse bytes and step bytes are set only once all reads
            // for this pset have succeeded.
            pset.StartPageId = startPageId;
            pset.Common = commonSetting.Response.ToArray();
            // For the two basic psets, reverse was never read, so Reverse stays null in the saved
            // file.
            pset.Reverse = reverse?.Response?.ToArray();
            pset.Steps = steps;

            psets.Add(pset);
        }

        return psets;
    }

    /// <summary>
    /// Requests Revolution psets by number, from 1 through MaxPset. Each parsed reply is encoded
    /// back into its packet bytes with the same parser. The first null reply makes the whole result
    /// null.
    /// </summary>
    private async Task<List<byte[]>?> GetRtsPsets()
    {
        AppLogger.InformationLog("Getting the Psets of Rts tool");

        var maxPset = _appToolState.MaxPset;
        var rtsPsetParser = new RtsPsetParser();
        List<byte[]> rtsPsets = new();

        for (byte p = 1; p <= maxPset; p++)
        {
            LoaderTitle = GetLoaderTitleInPercentage(p, maxPset);

            RtsPset rtsPset = new() { PsetNumber = p };

            var r = await SetToolMessage(rtsPsetParser, rtsPset).ConfigureAwait(false);

            if (r is null)
            {
                return null;
            }

            // Stores the encoded packet rather than the parsed model, matching how ToolInfo and
            // ToolSetting are stored.
            var rtsPsetPacket = rtsPsetParser.GetMessagePacket(r);

            rtsPsets.Add(rtsPsetPacket);
        }

        return rtsPsets;
    }

    /// <summary>
    /// Combines the localized saving text with the current and maximum counts to build the progress
    /// title.
    /// </summary>
    private string GetLoaderTitleInPercentage(int currentValue, int maxValue) =>
        StringConverter.GetTitleWithPercentage(
            LocalizationService.GetValue("Common_Loader_Saving"),
            currentValue,
            maxValue);

    private void AddValidationRules()
    {
        AppLogger.InformationLog("Adding validation rules to the FileName started");

        // Existing backup names are read once, when the page is built, and that list is what the
        // duplicate rule checks against.
        var fileNames = _fileService.GetFileNames("Backup");

        var fileNameValidations = new List<IValidationRule<string>>
        {
            new RequiredValidator
            {
                // The required-field message is a format string filled with the localized label
                // for the file name.
                ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_Required"),
                    LocalizationService.GetValue("Common_File_Name"))
            },
            new DuplicateValidator<string>
            {
                ItemsList = fileNames,
                ErrorMessage = LocalizationService.GetValue("Error_Common_Filename_Exist")
            }
        };

        FileName.Validations.AddRange(fileNameValidations, NotifyCollectionChangedAction.Add);

        AppLogger.InformationLog("Adding validation rules to the FileName completed");
    }
}
