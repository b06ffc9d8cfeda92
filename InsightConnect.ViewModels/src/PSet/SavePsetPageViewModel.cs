/*
 * Lets the user name a save file and writes the current pset as JSON to a ".cfg" file in the
 * Configuration folder. Navigation supplies the data first: OnApplyQueryAttributes stores either a
 * QX page list with its start page or a Revolution pset. The constructor seeds the file name with
 * a default and attaches required and duplicate-name rules. SaveAsync validates and cleans the
 * name, then picks a QX or Revolution writer by the tool family in the shared app tool state; each
 * writer also reads tool data from that state. The result is shown as a toast, and only success
 * navigates back.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Logger;
using InsightConnect.DataServices.Parsers.Base;
using InsightConnect.DataServices.Parsers.QX;
using InsightConnect.DataServices.Parsers.QX.Pset;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.DataServices.Validators;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Files;
using InsightConnect.Models.Files.Revolution;
using InsightConnect.Models.Interfaces;
using InsightConnect.Models.Interfaces.ToolPage;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.QX.Factory;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Models.UiModels;
using System.Diagnostics.CodeAnalysis;
using InsightConnect.ViewModels.Helpers;

namespace InsightConnect.ViewModels.PSet;
public partial class SavePsetPageViewModel : BasePageViewModel
{
    #region Fields

    private readonly IAppToolState _appToolState;
    private readonly IFileService _fileService;
    /// <summary>
    /// QX pages received through navigation: the first holds the common settings, the last the
    /// reverse step, and any pages between them the ordinary steps.
    /// </summary>
    private List<IToolPage> _steps;
    private int _psetStartPage;
    /// <summary>
    /// Revolution pset received through navigation; set only when the query carries the "RtsPset"
    /// key.
    /// </summary>
    private RtsPset _rtsPset;
    #endregion

    #region Constructor
    public SavePsetPageViewModel(INavigationService navigationService,
                                 ICommunicator communicator,
                                 IAlertService alertService,
                                 IAppLogger appLogger,
                                 ILocalizationService localizationService,
                                 IAppToolState appToolState,
                                 IFileService fileService)
        : base(navigationService, communicator, alertService, appLogger, localizationService)
    {
        _appToolState = appToolState;
        _fileService = fileService;

        // The default name is derived from the app tool state, so the field has a value before the
        // user types anything.
        FileName = new ValidatableObject<string> { Value = ViewModelHelper.GetDefaultToolFileName(in _appToolState) };
        AppLogger.InformationLog($"Default file name : {FileName.Value}");

        // Runs after FileName is created, because the rules are added to that object's Validations
        // list.
        AddValidationRules();
    }
    #endregion

    #region Properties
    /// <summary>
    /// Gets or sets the name of the save file.
    /// </summary>
	[ObservableProperty]
    private ValidatableObject<string> _fileName;
    #endregion

    #region Command

    /// <summary>
    /// Saves the asynchronous.
    /// </summary>
    [RelayCommand]
    private async Task SaveAsync()
    {
        AppLogger.InformationLog("Save button clicked");

        // The result is stored on IsValid so the view can show the error; an invalid name ends the
        // command with no toast and no write.
        FileName.IsValid = FileName.Validate();
        if (!FileName.IsValid)
        {
            return;
        }
        IsToolConnected = Communicator.IsToolConnected;
        // The cleaned name is written back into FileName.Value, so the value shown and the value
        // used for the path match.
        FileName.Value = _fileService.CleanFileName(FileName.Value);
        AppLogger.InformationLog($"Saving the Pset data to file is started | ToolFamily : {_appToolState.ToolFamily} | Mode : {(_appToolState.IsVirtualModeEnabled ? "Virtual" : "Tool")}");
        var result = await SavePsetToFile(FileName.Value);

        string message = result ? LocalizationService.GetValue("SavePsetPage_Save_Success") : LocalizationService.GetValue("Common_SaveToolData_Failed");
        AppLogger.InformationLog($"Save Pset data to file toast message : {message}");
        await AlertService.DisplayToast(message);
        if (result)
        {
            // Navigating back only on success leaves the user on this page to retry after a
            // failure.
            await NavigationService.GoBackAsync().ConfigureAwait(false);
        }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Saves the pset to file.
    /// </summary>
    /// <param name="fileName">Name of the file.</param>
    private Task<bool> SavePsetToFile(string fileName)
    {
        var filePath = _fileService.GetFilePath("Configuration", fileName + ".cfg");
        // Maps each supported tool family to its writer; both writers receive the same path built
        // from the cleaned name plus ".cfg".
        Dictionary<ToolFamily, Func<string, Task<bool>>> dictActions = new()
        {
            { ToolFamily.QX, SaveQxPsetToFile },
            { ToolFamily.Revolution, SaveRtsPsetToFile }
        };
        // Any other tool family counts as a failed save, which leads to the failure toast.
        if (!dictActions.ContainsKey(_appToolState.ToolFamily))
        {
            return Task.FromResult(false);
        }
        return dictActions[_appToolState.ToolFamily](filePath);
    }
    private Task<bool> SaveQxPsetToFile(string filePath)
    {
        AppLogger.InformationLog("Saving the Qx Pset data to file");
        var currentStatusParser = new CurrentStatusParser();
        var psetCommonParser = new CommonSettingParser();
        var stepParser = new PsetStepParser();

        var psetFile = new PsetConfiguration();
        var currentStatus = _appToolState.CurrentStatus;
        var factoryA = _appToolState.FactoryA;
        // Both the current status and the FactoryA response are required; if either is missing,
        // nothing is written and the save reports failure.
        if (currentStatus is null || factoryA is null)
        {
            return Task.FromResult(false);
        }
        psetFile.CurrentStatus = currentStatusParser.GetMessagePacket(currentStatus);
        psetFile.FactoryA = factoryA.Response.ToArray();
        // For example, five pages map to Common from page 1, Reverse from page 5, and three Steps
        // from pages 2 to 4; a single page serves as both Common and Reverse and leaves Steps
        // empty.
        psetFile.Pset = new Pset
        {
            StartPageId = _psetStartPage,
            Common = psetCommonParser.GetMessagePacket(_steps.First()),
            Reverse = stepParser.GetMessagePacket(_steps.Last()),
            Steps = _steps.Skip(1).SkipLast(1).Select(s => stepParser.GetMessagePacket(s)).ToArray()
        };
        return _fileService.WriteToJsonFile(filePath, psetFile);
    }

    private Task<bool> SaveRtsPsetToFile(string filePath)
    {
        AppLogger.InformationLog("Saving the Rts Pset data to file");
        var psetParser = new RtsPsetParser();
        var psetInfoParser = new ToolInfoParser();

        var rtsFile = new RtsPsetConfiguration();
        var toolInfo = _appToolState.ToolInformation;

        if (toolInfo is null)
        {
            return Task.FromResult(false);
        }
        rtsFile.ToolInfo = psetInfoParser.GetMessagePacket(toolInfo);
        // Uses the pset stored by OnApplyQueryAttributes together with the tool information read
        // from the shared state.
        rtsFile.Pset = psetParser.GetMessagePacket(_rtsPset);
        return _fileService.WriteToJsonFile(filePath, rtsFile);
    }
    /// <summary>
    /// Adds the validation rules.
    /// </summary>
    private void AddValidationRules()
    {
        AppLogger.InformationLog("Adding the validation rules started");
        // Existing names are read once, when the page is built, so the duplicate check compares
        // against that snapshot.
        var fileNames = _fileService.GetFileNames("Configuration", false);

        var requiredValidator = new RequiredValidator
        {
            ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_Required"), LocalizationService.GetValue("Common_File_Name"))
        };

        var duplicateValidator = new DuplicateValidator<string>
        {
            ItemsList = fileNames,
            ErrorMessage = LocalizationService.GetValue("Error_Common_Filename_Exist")
        };

        var rules = new List<IValidationRule<string>>
        {
            requiredValidator,
            duplicateValidator
        };
        FileName.Validations.AddRange(rules);
        AppLogger.InformationLog("Adding the validation rules completed");
    }
    #endregion

    #region OverRide Methods

    /// <summary>
    /// Called when [apply query attributes].
    /// </summary>
    /// <param name="query">The query.</param>
    public override void OnApplyQueryAttributes(IDictionary<string, object> query)
    {
        AppLogger.InformationLog("Query attributes received");
        // QX data needs both keys together; otherwise a Revolution pset is looked for, and with
        // neither key the stored fields stay as they were.
        if (query.ContainsKey("PsetSteps") && query.ContainsKey("StepId"))
        {
            _steps = (List<IToolPage>)query["PsetSteps"];
            _psetStartPage = (int)query["StepId"];
        }
        else if (query.ContainsKey("RtsPset"))
        {
            _rtsPset = (RtsPset)query["RtsPset"];
        }
    }
    #endregion
}
