/*
 * Shows the tool's parameter sets (psets) as a list and lets the user switch between standard and
 * basic pset modes, activate a pset, view it, or create a default one when it has no tightening
 * steps. InitialiseData reads the tool status, chooses the mode and how many psets to list, then
 * reads each pset's common setting page and first step page from the tool to build the list
 * titles. Selecting a list item goes through OnPsetSelected. From there it either creates a
 * torque, angle or prevailing-torque strategy followed by a reverse step, navigates to a pset
 * page, or activates the pset. The _isDataInitialising flag and _previousSelectedMode are shared
 * between data loading and mode changes so that setting SelectedMode from code does not start a
 * second mode switch.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.Common.Observable;
using InsightConnect.Common.Utils;
using InsightConnect.DataServices.Converters;
using InsightConnect.DataServices.Helpers;
using InsightConnect.DataServices.Parsers.QX.Pset;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.PageParsers.QX.Pset;
using InsightConnect.Models.UiModels;
using InsightConnect.Models.UiModels.PSet;
using InsightConnect.ViewModels.Helpers;
using InsightConnect.Common.Constants;

namespace InsightConnect.ViewModels.PSet;

public partial class MorePsetPageViewModel : BasePageViewModel
{
    private const int _modeStandardId = 1;
    private const int _modeBasicId = 2;
	
    /// <summary>
    /// Serves two roles: in standard mode it is the number of psets listed, and in basic mode it is
    /// the zero-based index where basic psets begin.
    /// </summary>
    private const int _towerStandardPset = 32;

    private readonly IAppToolState _appToolState;
    private readonly CommonSettingParser _commonSettingParser;
    private readonly PsetStepParser _stepParser;

    /// <summary>
    /// True while InitialiseData is applying the mode read from the tool, so that OnModeChanged
    /// ignores the SelectedMode change it causes.
    /// </summary>
    private bool _isDataInitialising;

    /// <summary>
    /// Holds the mode in effect before the current selection. It is used to skip reselecting the
    /// same mode and to revert the picker when activation fails.
    /// </summary>
    private TitleId? _previousSelectedMode;
    
    /// <summary>
    /// Shown only for tools that are neither old QX tools nor tubenut tools. It is hidden again
    /// while data reloads or when a fetch fails.
    /// </summary>
    [ObservableProperty] private bool _isModeVisible;
    [ObservableProperty] private bool _isBasicMode;
    [ObservableProperty] private TitleId _selectedMode;
    [ObservableProperty] private ObservableCollection<TitleId> _modes;
    
    [ObservableProperty] private ObservableRangeCollection<MorePset> _psets;

    public MorePsetPageViewModel(INavigationService navigationService, ICommunicator communicator,
        IAlertService alertService, IAppLogger appLogger,
        ILocalizationService localizationService, IAppToolState appToolState) : base(navigationService, communicator,
        alertService, appLogger, localizationService)
    {
        _appToolState = appToolState;
        _commonSettingParser = new CommonSettingParser();
        _stepParser = new PsetStepParser();

        // Psets must exist before any load, because InitialiseData refills this same collection
        // instead of replacing it.
        Psets = [];
        InitialiseItemsSource();
        LocalizationService.PropertyChanged -= (_, _) => InitialiseItemsSource();
        // Modes holds localized titles, so it is rebuilt whenever the localization service reports
        // a change.
        LocalizationService.PropertyChanged += (_, _) => InitialiseItemsSource();
    }
    
    [RelayCommand]
    private async Task ModeChanged(TitleId titleId)
    {
        await OnModeChanged(titleId);
    }
    
    [RelayCommand]
    private async Task PsetSelected(MorePset morePset)
    {
        AppLogger.InformationLog($"Pset selected : {morePset.Title}");
        await OnPsetSelected(morePset);
    }
    
    /// <summary>
    /// Runs before SelectedMode changes. When a failed change sets SelectedMode back to the stored
    /// previous mode, the Id match returns early, so the stored mode is not overwritten by the mode
    /// that failed.
    /// </summary>
    partial void OnSelectedModeChanging(TitleId value)
    {
        if (value != null && _previousSelectedMode != null && _previousSelectedMode.Id == value.Id) return;
        _previousSelectedMode = SelectedMode;
    }
    
    private async Task OnModeChanged(TitleId titleId)
    {
        // Ignores null selections and the selection InitialiseData makes itself.
        if(titleId is null || _isDataInitialising) return;

        // Returns when the mode picked equals the stored previous mode, such as after a revert, so
        // the same mode is not activated again.
        if (_previousSelectedMode != null && _previousSelectedMode.Id == titleId.Id) return;
        
        AppLogger.InformationLog($"Pset mode selected : {titleId.Title}");
        
        //Taking the first pset of selected mode
        //Standard - 1
        //Basic Mode - 33
        var psetNumber = 1;
        
        if (titleId.Id == _modeStandardId)
        {
            psetNumber = 1;
        }
        else if (titleId.Id == _modeBasicId)
        {
            // Activates the first basic-mode pset number defined in ToolConstants.
            psetNumber = ToolConstants.BasicTorquePsetId;
        }

        try
        {
            AppLogger.InformationLog($"Pset mode changing is started");
            
            await AlertService.StartLoader(LocalizationService.GetValue(LocalizationKeys.Common_Loader_Title))
                .ConfigureAwait(false);
            
            // SetPsetActive takes a one-based pset number and returns false when the tool does not
            // accept it.
            if (await SetPsetActive(psetNumber).ConfigureAwait(false))
            {
                AppLogger.InformationLog($"Pset mode changed successfully");
                // Records the new mode before reloading, so later selections are compared against
                // it.
                _previousSelectedMode = SelectedMode;
                
                //Temporary delay to let the tool change it's pset mode
                //This is used to have the newly selected pset mode pset while this page is fetching the values
                await Task.Delay(500);
                
                // Reloads the list, which also re-derives the mode from the newly active pset.
                await InitialiseData().ConfigureAwait(false);
            }
            else
            {
                // Puts the picker back; OnSelectedModeChanging leaves _previousSelectedMode
                // untouched because the Ids match.
                SelectedMode = _previousSelectedMode;
                AppLogger.InformationLog($"Pset mode change failed");
            }
        }
        finally
        {
            // Dismissed in finally so a failed activation or load never leaves the loader showing.
            await AlertService.DismissLoader().ConfigureAwait(false);
        }
    }
    
    private async Task OnPsetSelected(MorePset morePset)
    {
        //When strategy is not defined
        if (morePset.Step == 0)
        {
            string? action;
            
            // Tubenut tools always get a torque strategy and are never offered the strategy sheet.
            if (_appToolState.IsTubenutTool)
            {
                action = LocalizationService.GetValue(LocalizationKeys.Common_Strategy_Torque);
            }
            else
            {
                action = await AlertService.DisplayActionSheet(LocalizationService.GetValue("StepPage_Strategy"),
                    LocalizationService.GetValue(LocalizationKeys.Common_Cancel),
                    LocalizationService.GetValue(LocalizationKeys.Common_Strategy_Torque),
                    LocalizationService.GetValue(LocalizationKeys.Common_Strategy_Angle), 
                    LocalizationService.GetValue(LocalizationKeys.Common_TighteningMode_Prevailing_Torque));
                
                AppLogger.InformationLog($"Pset strategy selected from action sheet : {action ?? "Not Selected"}");

                // A dismissed sheet returns null, and both null and Cancel abandon creation
                // without contacting the tool.
                if (action == null || action == LocalizationService.GetValue(LocalizationKeys.Common_Cancel))
                {
                    return;
                }
            }

            bool isSuccess;

            try
            {
                //Pset step processing should be done before common setting process
                //Accessing Common setting page will update the count of Steps
                //Accessing Common setting page means, number of steps configuring the tool
                
                await AlertService.StartLoader(LocalizationService.GetValue(LocalizationKeys.Common_Loader_Title)).ConfigureAwait(false);
                
                AppLogger.InformationLog($"Creating the Pset is started");
                
                // The action label is passed on, and CreatePset matches it against the same
                // localized strings to pick the strategy.
                isSuccess = await CreatePset(morePset, action).ConfigureAwait(false);
                
                AppLogger.InformationLog($"Creating the Pset is completed | Is Pset created : {isSuccess}");
            }
            finally
            {
                await AlertService.DismissLoader().ConfigureAwait(false);
            }

            // Navigation happens only after the loader is dismissed and only when every page was
            // written successfully.
            if (isSuccess)
            {
                await ViewPset(morePset).ConfigureAwait(false);
            }
        }
        else if (IsActivePset(morePset))
        {
            // The active pset opens its own page and is passed to it with PsetId -1.
            await ViewPset(morePset, true).ConfigureAwait(false);
        }
        else
        {
            // Keyed by localized labels so the string returned by the action sheet indexes
            // straight back to its handler.
            var morePsetActionMappings = new Dictionary<string, Func<MorePset, Task>>
            {
                { LocalizationService.GetValue("Title_Set_Active"), SetToActive },
                { LocalizationService.GetValue("ModifyStepPage_View_Pset"), ViewNonActivePset },
            };

            var action = await AlertService.DisplayActionSheet(morePset.Title, LocalizationService.GetValue(LocalizationKeys.Common_Cancel),
                morePsetActionMappings.Keys.ToArray()).ConfigureAwait(false);
            
            AppLogger.InformationLog($"Pset action selected from action sheet : {action ?? "Not Selected"}");

            if (action == null || action == LocalizationService.GetValue(LocalizationKeys.Common_Cancel))
            {
                return;
            }

            // Safe to index because the only non-cancel results are the keys offered to the sheet.
            await morePsetActionMappings[action]!.Invoke(morePset).ConfigureAwait(false);
        }
    }

    private async Task SetToActive(MorePset morePset)
    {
        try
        {
            AppLogger.InformationLog($"Set to active pset is started");
            
            await AlertService.StartLoader(
                LocalizationService.GetValue(LocalizationKeys.Common_Loader_Title)).ConfigureAwait(false);

            // GetPsetId is zero-based, so 1 is added to get the pset number that activation
            // expects.
            if (await SetPsetActive(GetPsetId(morePset.Id) + 1).ConfigureAwait(false))
            {
                // Flags are updated locally on success instead of reloading every pset from the
                // tool.
                Psets.First(p => p.IsActivePset).IsActivePset = false;
                Psets.First(p => p.Id == morePset.Id).IsActivePset = true;
                AppLogger.InformationLog($"Set to active pset success");
            }
            
            AppLogger.InformationLog($"Set to active pset is completed");
        }
        finally
        {
            await AlertService.DismissLoader().ConfigureAwait(false);
        }
    }

    private Task ViewNonActivePset(MorePset morePset)
    {
        return ViewPset(morePset, false);
    }

    private Task ViewPset(MorePset morePset, bool isActivePset = false)
    {
        // Non-active psets are identified to the landing page by their zero-based id.
        var psetId = GetPsetId(morePset.Id);
        var psetPath = isActivePset ? "ActivePsetPage" : "PSetLandingPage";
        var state = new Dictionary<string, object>
        {
            { ParameterKeys.PsetId, isActivePset ? -1 : psetId },
            { ParameterKeys.PageRoute, PageRoutes.MorePsetPage }
        };
        
        return NavigationService.NavigateAsync(psetPath, true, isActivePset, state);
    }
    
    #region Pset Create

    /// <summary>
    /// Writes a full default pset to the tool and returns true only when every page write succeeds.
    /// The common setting page goes at startPage, tightening steps at startPage+1 onward, and the
    /// reverse step at startPage+ReverseStepId. Each SetToolMessage call counts as successful when
    /// its result is non-null, and the method stops at the first failure. A strategy label that
    /// matches none of the three options leaves the flag false, so the method returns false.
    /// </summary>
    private async Task<bool> CreatePset(MorePset morePset, string strategy)
    {
        //Initialising page start
        var startPage = ToolValueConverter.GetPsetStartPage(GetPsetId(morePset.Id));

        //Pset id
        var psetId = (byte)(GetPsetId(morePset.Id) + 1);
        
        var commonSettingUpdateSuccess = false;
        
        var maxSpeed = _appToolState.CurrentStatus?.MotorMaxSpeed;

        // Default strategies are built from the motor's maximum speed, so nothing is written until
        // the current status supplies it.
        if (maxSpeed == null) return false;
        
        if (strategy == LocalizationService.GetValue(LocalizationKeys.Common_Strategy_Torque))
        {
            var (commonSetting, psetStep) = DefaultStrategies.GetTorqueStrategy(maxSpeed.Value, psetId, _appToolState.ToolMaxTorque);
            
            //Common setting processing
            commonSetting.PageId = (ushort)startPage;
            commonSettingUpdateSuccess = await SetToolMessage(_commonSettingParser, commonSetting, true)
                .ConfigureAwait(false) != null;
            if (!commonSettingUpdateSuccess) return false;
            
            //Pset step processing
            psetStep.PageId = (ushort)(startPage + 1);
            commonSettingUpdateSuccess =
                await SetToolMessage(_stepParser, psetStep, true).ConfigureAwait(false) != null;
        }
        else if (strategy == LocalizationService.GetValue(LocalizationKeys.Common_Strategy_Angle))
        {
            var (commonSetting, psetStep) = DefaultStrategies.GetAngleStrategy(maxSpeed.Value,
                psetId, _appToolState.ToolMaxTorque);
            
            //Common setting processing
            commonSetting.PageId = (ushort)startPage;
            commonSettingUpdateSuccess = await SetToolMessage(_commonSettingParser, commonSetting, true)
                .ConfigureAwait(false) != null;
            if (!commonSettingUpdateSuccess) return false;
            
            //Pset step processing
            psetStep.PageId = (ushort)(startPage + 1);
            commonSettingUpdateSuccess =
                await SetToolMessage(_stepParser, psetStep, true).ConfigureAwait(false) != null;
        }
        else if (strategy == LocalizationService.GetValue(LocalizationKeys.Common_TighteningMode_Prevailing_Torque))
        {
            var (commonSetting, psetSteps) = DefaultStrategies.GetPrevailingTorqueStrategy(maxSpeed.Value,
                _appToolState.ToolMaxTorque, psetId);
            
            //Common setting processing
            commonSetting.PageId = (ushort)startPage;
            commonSettingUpdateSuccess = await SetToolMessage(_commonSettingParser, commonSetting, true)
                .ConfigureAwait(false) != null;
            if (!commonSettingUpdateSuccess) return false;


            // Each prevailing-torque step takes the next page; with two steps, they go to
            // startPage+1 and startPage+2.
            for (var i = 0; i < psetSteps.Count; i++)
            {
                var psetStep = psetSteps[i];
                psetStep.PageId = (ushort)(startPage + i + 1);
                
                commonSettingUpdateSuccess =
                    await SetToolMessage(_stepParser, psetStep, true).ConfigureAwait(false) != null;
                if (!commonSettingUpdateSuccess) return false;
            }
        }

        //Reverse step configuration
        if (commonSettingUpdateSuccess)
        {
            // The reverse step is written at a fixed offset from the start page, whatever number
            // of tightening steps precede it.
            var reverseStepPageIndex = ToolConstants.ReverseStepId;
            var reverseStep = DefaultStrategies.GetReverseStep(_appToolState.IsTubenutTool, _appToolState.ToolMaxTorque);
            reverseStep.PageId = (ushort)(startPage + reverseStepPageIndex);
            commonSettingUpdateSuccess =
                await SetToolMessage(_stepParser, reverseStep, true).ConfigureAwait(false) != null;
            return commonSettingUpdateSuccess;
        }
        return false;
    }
    #endregion

    #region Active Pset

    private Task<bool> SetPsetActive(int psetNumber)
    {
        return ViewModelHelper.SetPsetActive(this, psetNumber, AlertService, _appToolState, AppLogger, LocalizationService);
    }

    #endregion

    #region Utils

    /// <summary>
    /// Maps a one-based list Id to the tool's zero-based pset index. In standard mode Id 1 gives 0.
    /// In basic mode Id 1 gives 32 + 1 - 1 = 32, and activating it sends 33.
    /// </summary>
    private int GetPsetId(int morePsetId)
    {
        if (!IsBasicMode)
        {
            return morePsetId - 1;
        }
        
        return _towerStandardPset + morePsetId - 1;
    }

    private bool IsActivePset(MorePset morePset)
    {
        var psetId = GetPsetId(morePset.Id);
        // The status pset is zero-based, matching GetPsetId. When no status is cached, the
        // nullable comparison is false and no pset is marked active.
        var toolActivePset = _appToolState.CurrentStatus?.ActivePset;
        return psetId == toolActivePset;
    }
    #endregion
    
    /// <summary>
    /// Hides the mode picker, tells the user the fetch failed, and leaves the page for the
    /// dashboard.
    /// </summary>
    protected override async Task OnInitialDataFetchFailed()
    {
        IsModeVisible = false;
        await AlertService.DisplayToast(LocalizationService.GetValue(LocalizationKeys.Common_Fetch_Failed));
        await NavigationService.NavigateAsync(PageRoutes.DashboardPage, false, true).ConfigureAwait(false);
    }

    /// <summary>
    /// Builds new TitleId objects each time it runs, so mode titles follow the current language.
    /// </summary>
    private void InitialiseItemsSource()
    {
        Modes =
        [
            new TitleId
            {
                Id = _modeStandardId, Title = LocalizationService.GetValue(LocalizationKeys.MorePsetPage_Mode_Standard)
            },
            new TitleId { Id = _modeBasicId, Title = LocalizationService.GetValue(LocalizationKeys.MorePsetPage_Mode_Basic) }
        ];
    }
    
    /// <summary>
    /// Rebuilds the pset list from the tool. It first reads the current status, then decides the
    /// mode and count, and then reads up to two pages per pset. Any failed read stops the load and
    /// goes to OnInitialDataFetchFailed, leaving Psets as it was.
    /// </summary>
    private async Task InitialiseData()
    {
        AppLogger.InformationLog($"Initialise data started");
        
        var morePsets =  new List<MorePset>();
        // Hidden until the tool type is known to support modes.
        IsModeVisible = false;
        
        var status = await this.GetCurrentStatus(_appToolState, AppLogger).ConfigureAwait(false);
        if (status == null)
        {
            AppLogger.InformationLog($"Current status fetch failed");
            await OnInitialDataFetchFailed().ConfigureAwait(false);
            return;
        }
        
        //While modifying, this page should not be triggered
        //While saving, this page should not be triggered
        //Initialising data will trigger the OnModeChanged method, to avoid the unwanted trigger, this flag is used
        _isDataInitialising = true;

        //Checking active pset belongs to the basic mode
        var maxPset = _appToolState.MaxPset;
        AppLogger.InformationLog($"Number of Psets will be displayed : {maxPset}");

        //Basic mode will be added to all the tower and transducer tools (except tubenuts)
        if (!ToolUtil.IsOldQxTool(_appToolState.ToolType) && !_appToolState.IsTubenutTool)
        {
            IsModeVisible = true;
            // ActivePset is zero-based, while ToolUtil.IsBasicMode is given the one-based number.
            IsBasicMode = ToolUtil.IsBasicMode(status.ActivePset + 1);
            if (IsBasicMode)
            {
                SelectedMode = Modes.First(m => m.Id == _modeBasicId);
                // Basic mode lists two psets, at indexes 32 and 33, shown with Ids 1 and 2.
                maxPset = 2;
            }
            else
            {
                SelectedMode = Modes.First(m => m.Id == _modeStandardId);
                maxPset = _towerStandardPset;
            }
            AppLogger.InformationLog($"Pset Mode : {SelectedMode.Title}");
        }
        
        for (var i = 0; i < maxPset; i++)
        {
            // Basic mode offsets reads past the standard psets: i = 1 reads index 33.
            var index = IsBasicMode ? _towerStandardPset+i : i;

            //Initialising page start [Common setting page]
            var startPage = ToolValueConverter.GetPsetStartPage(index);
            
            //Common setting fetch progress
            var commonSetting = await this.SetToolMessage(_commonSettingParser, 
                new CommonSetting { PageId = (ushort)startPage }, false).ConfigureAwait(false);
            if (commonSetting == null)
            {
                AppLogger.InformationLog($"Common setting fetch failed");
                await OnInitialDataFetchFailed().ConfigureAwait(false);
                return;
            }

            // Placeholder used when the pset has no tightening steps, so its title reads as a
            // torque target of 0.
            var psetStep = new PsetStep
            {
                Target = 0,
                Strategy = Strategy.Torque
            };

            // The step page is read only when the common setting reports at least one tightening
            // step.
            if (commonSetting.NumberOfTighteningSteps > 0)
            {
                //Pset step fetch progress
                psetStep = await this.SetToolMessage(_stepParser,
                    new PsetStep { PageId = (ushort)(startPage + 1) }, false).ConfigureAwait(false);
            }

            if (psetStep == null)
            {
                AppLogger.InformationLog($"Pset step fetch failed");
                await OnInitialDataFetchFailed().ConfigureAwait(false);
                return;
            }

            // Prevailing torque is determined from both the tightening mode and the step count,
            // not from the step's strategy.
            var isPrevailing = ToolUtil.IsPrevailingTorque(commonSetting.TighteningMode, commonSetting.NumberOfTighteningSteps);
            
            var morePset = new MorePset
            {
                Id = i + 1, Title = GetDisplayStrategy(commonSetting, psetStep, isPrevailing) ?? string.Empty,
                Step = commonSetting.NumberOfTighteningSteps
            };
            
            morePset.IsActivePset = IsActivePset(morePset);

            morePsets.Add(morePset);
        }
        
        // Replaces the contents in one operation, so the view receives the finished list rather
        // than one item at a time.
        this.ClearAndAddObservableRangeCollection(Psets, morePsets);
        _isDataInitialising = false;
        AppLogger.InformationLog($"Initialise data completed");
    }
    
    /// <summary>
    /// Prevailing torque is checked first, so such a pset shows its target with the angle unit even
    /// when its step strategy is torque. Any other non-torque strategy is shown as an angle, and
    /// only torque targets are converted to the pset's display unit.
    /// </summary>
    private string? GetDisplayStrategy(CommonSetting commonSetting, PsetStep psetStep, bool isPrevailingTorque)
    {
        var value = psetStep.Target;
        if (isPrevailingTorque)
        {
            var displayUnit = LocalizationService.GetValue(LocalizationKeys.Common_TighteningMode_Prevailing_Torque);
            return $"{displayUnit} - {value}{ToolConstants.AngleUnit}";
        }

        if (psetStep.Strategy != Strategy.Torque)
        {
            var displayUnit = LocalizationService.GetValue(LocalizationKeys.Common_Strategy_Angle);
            return $"{displayUnit} - {value} {ToolConstants.AngleUnit}";
        }
        
        return $"{LocalizationService.GetValue(LocalizationKeys.Common_Strategy_Torque)} - {GetTorqueValue(commonSetting, value)}";
    }

    private string GetTorqueValue(CommonSetting commonSetting, float value)
    {
        // The pset stores its display unit as a number, which is cast to TorqueUnit to choose both
        // the conversion and the unit label.
        var torqueUnit =  (TorqueUnit)commonSetting.TorqueDisplayUnit;
        var displayUnit = TorqueUnitConverter.GetDisplayUnit(torqueUnit, LocalizationService);
        
        var convertedTargetValue = TorqueUnitConverter.GetConvertedValue(value, torqueUnit);
        return $"{convertedTargetValue} {displayUnit}";
    }

    /// <summary>
    /// Wraps InitialiseData in the loader and dismisses it in finally, whether loading succeeds,
    /// fails or throws.
    /// </summary>
    private async Task FetchInitialData()
    {
        try
        {
            await AlertService.StartLoader(LocalizationService.GetValue(LocalizationKeys.Common_Loader_Title))
                .ConfigureAwait(false);
            await InitialiseData().ConfigureAwait(false);
        }
        finally
        {
            await AlertService.DismissLoader().ConfigureAwait(false);
        }
    }
    
    //Same as OnNavigatedTo method
    protected override async Task OnRefresh()
    {
        AppLogger.InformationLog($"Refresh initialise data started");
            
        await FetchInitialData().ConfigureAwait(false);
            
        AppLogger.InformationLog($"Refresh initialise data completed");
    }
    
    [SuppressMessage("ReSharper", "AsyncVoidLambda")]
    public override void OnNavigatedTo()
    {
        base.OnNavigatedTo();
        // OnNavigatedTo is synchronous, so loading runs without being awaited, and any exception
        // is rethrown from the handler passed to Await.
        FetchInitialData().Await(ex => throw ex);
    }
}
