/*
 * Loads one pset's configuration and presents it as a list of pages for a tightening tool: a
 * common setting, the tightening steps, a reverse-parameter page and an optional trace-setting
 * page. The data is read from the tool, or from the stored virtual-mode state when virtual mode is
 * on. Navigation sets the pset id and the return route through ApplyQueryAttributes, then
 * OnNavigatedTo starts InitialiseData. InitialiseData either jumps to the basic-mode page or runs
 * FetchPsetData. FetchPsetData fills two lists in parallel: Steps, the displayed entries whose Ids
 * are the start page plus an offset, and _stepDatas, the raw page objects. The selection, toolbar
 * and tightening-mode commands all look up entries in _stepDatas by position, so they stay
 * disabled until loading ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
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
using InsightConnect.Interfaces.DataServices;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Interfaces.ToolPage;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.QX.Pset;
using InsightConnect.Models.UiModels;
using InsightConnect.ViewModels.Helpers;

namespace InsightConnect.ViewModels.PSet
{
    public partial class PSetLandingPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Builds the parser and empty lists up front, so both lists exist before any fetch.
        /// TighteningModes is filled at once because FetchPsetData selects from it.
        /// </summary>
        public PSetLandingPageViewModel(
            INavigationService navigationService, ICommunicator communicator, IAlertService alertService,
            IAppLogger appLogger, ILocalizationService localizationService, IAppToolState appToolState,
            IMainThreadService mainThreadService) : base(
            navigationService, communicator, alertService, appLogger, localizationService)
        {
            _appToolState = appToolState;
            _mainThreadService = mainThreadService;
            _commonSettingParser = new CommonSettingParser();

            Steps = [];
            _stepDatas = [];

            InitialiseItemsSource();

            LocalizationService.PropertyChanged -= (_, _) => UpdateLocalisedStrings();
            // Any localization property change rebuilds the mode titles and, in virtual mode, the
            // virtual tool title.
            LocalizationService.PropertyChanged += (_, _) => UpdateLocalisedStrings();
        }


        private readonly IAppToolState _appToolState;
        private readonly IMainThreadService _mainThreadService;
        private readonly CommonSettingParser _commonSettingParser;

        #region Const

        /// <summary>
        /// Offsets from the pset start page: the common setting sits at offset 0, the reverse
        /// parameter at 9 and the trace setting at 10. The mode ids 0 and 2 are the ids of the two
        /// TighteningModes entries. The toolbar ids 1 to 5 are the action-sheet item ids that
        /// NavigateFromToolbarAction switches on.
        /// </summary>
        private const int _commonSettingId = 0;
        private const int _reverseParameterId = 9;
        private const int _multiModeId = 0;
        private const int _prevailingModeId = 2;
        private const int _traceSettingId = 10;
        private const int _toolbarId_ModifyStep = 1;
        private const int _toolbarId_LoadPset = 2;
        private const int _toolbarId_SavePset = 3;
        private const int _toolbarId_SetActive = 4;
        private const int _toolbarId_Result = 5;

        #endregion

        /// <summary>
        /// The value -1 means no pset was passed in, and InitialiseData then reads the active pset
        /// from the tool status instead.
        /// </summary>
        private int _psetId = -1;
        /// <summary>
        /// Layout: index 0 holds the common setting, indices 1 to N hold the tightening steps, and
        /// the last element holds the reverse-parameter step. Navigation and mode changes index
        /// into this layout directly.
        /// </summary>
        private List<IToolPage> _stepDatas;
        /// <summary>
        /// Set from the fetched common setting. When true, the list shows three fixed zones instead
        /// of numbered steps, and the Modify Step action is hidden.
        /// </summary>
        private bool _isPrevailingTorque;
        /// <summary>
        /// The route used to go back when a fetch fails, and the root under which the basic-mode
        /// page is opened.
        /// </summary>
        private string _previousPageKey = "DashboardPage";
        private int _psetStartPage;
        private bool _isActivePset;
        /// <summary>
        /// Holds the mode id currently applied, or -1 before the first fetch. TighteningModeChanged
        /// compares against it to skip reapplying the same mode.
        /// </summary>
        private int _selectedTighteningModeId = -1;
        /// <summary>
        /// Read by CanExecuteCommands. It is false for the whole time InitialiseData is running.
        /// </summary>
        private bool _isDataInitialised;

        [ObservableProperty]
        private bool _isVirtualMode;

        [ObservableProperty]
        private string _virtualToolTitle;

        [ObservableProperty]
        private ObservableRangeCollection<TitleId> _steps;

        [ObservableProperty]
        private ObservableCollection<TitleId> _tighteningModes;

        [ObservableProperty]
        private TitleId _selectedTighteningMode;

        [RelayCommand]
        private async Task VirtualConfigAsync()
        {
            await NavigationService.NavigateAsync("ToolConfiguratorPage");
        }

        /// <summary>
        /// Logs the selection, then hands off to NavigateToStepPage, which picks the target page
        /// from the entry's Id.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanExecuteCommands))]
        private async Task StepSelectedAsync(TitleId stepData)
        {
            AppLogger.InformationLog($"Step selected : {stepData.Title}");
            await NavigateToStepPage(stepData);
        }

        /// <summary>
        /// The guard ignores a null mode and the mode already applied. The id is stored before the
        /// write, so the refetch afterwards reloads whatever the tool now reports and resets the id
        /// from it. Whether or not the update succeeded, the list reflects the tool's actual state.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanExecuteCommands))]
        private async Task TighteningModeChanged(TitleId mode)
        {
            if (mode is null || _selectedTighteningModeId == mode.Id)
            {
                return;
            }

            AppLogger.InformationLog($"Tightening mode selected : {mode.Title}");

            try
            {
                await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Title")).ConfigureAwait(false);
                _selectedTighteningModeId = mode.Id;
                AppLogger.InformationLog("Updating the tightening mode started");
                bool isModeUpdated = await UpdatePsetTighteningMode(mode).ConfigureAwait(false);
                AppLogger.InformationLog($"Updating the tightening mode completed | Is mode updated : {isModeUpdated}");
                // Rebuilds Steps and _stepDatas, because switching mode changes how many step
                // pages exist.
                await FetchPsetData(_psetStartPage).ConfigureAwait(false);
            }
            finally
            {
                await AlertService.DismissLoader().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Builds the action sheet from the current state. Virtual mode offers Modify Step (only
        /// for a non-tubenut tool without prevailing torque) and Save. Connected mode adds Load,
        /// Set Active (only when this pset is not already active) and Result.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanExecuteCommands))]
        private async Task ToolbarAsync()
        {
            AppLogger.InformationLog("Tool bar button clicked");
            var items = new List<TitleId>();
            
            if (IsVirtualMode)
            {
                if (!_appToolState.IsTubenutTool && !_isPrevailingTorque)
                {
                    items.Add(new TitleId { Id = _toolbarId_ModifyStep, Title = LocalizationService.GetValue("Title_Modify_Step") });
                }
                items.Add(new TitleId { Id = _toolbarId_SavePset, Title = LocalizationService.GetValue("Title_Save_Pset") });
            }
            else
            {
                if (!_appToolState.IsTubenutTool && !_isPrevailingTorque)
                {
                    items.Add(new TitleId { Id = _toolbarId_ModifyStep, Title = LocalizationService.GetValue("Title_Modify_Step") });
                }

                items.Add(new TitleId { Id = _toolbarId_LoadPset, Title = LocalizationService.GetValue("Title_Load_Pset") });
                items.Add(new TitleId { Id = _toolbarId_SavePset, Title = LocalizationService.GetValue("Title_Save_Pset") });

                if (!_isActivePset)
                {
                    items.Add(new TitleId { Id = _toolbarId_SetActive, Title = LocalizationService.GetValue("Title_Set_Active") });
                }

                items.Add(new TitleId { Id = _toolbarId_Result, Title = LocalizationService.GetValue("ResultPage_Title") });
            }

            // A null result means the sheet was dismissed without a choice.
            var selectedItem = await AlertService.DisplayMoreAction(items);
            AppLogger.InformationLog(
                $"Tool bar action selected from action sheet : {(selectedItem is not null ? selectedItem.Title : "Not Selected")}");
            if (selectedItem is null)
            {
                return;
            }

            await NavigateFromToolbarAction(selectedItem);
        }

        /// <summary>
        /// Derives the target page from the entry's Id. The last digit, Id % 10, is used as the
        /// offset from the start page. This matches the offset only when the start page is a
        /// multiple of 10. For example, with a start page of 100, the entry 102 gives 2 and opens
        /// StepPage with _stepDatas[2].
        /// </summary>
        private async Task NavigateToStepPage(TitleId stepData)
        {
            try
            {
                await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Title")).ConfigureAwait(false);
                // An offset of 0 covers both the common entry (start page) and the trace entry
                // (start page + 10), so the branches below tell them apart by the full Id.
                int configId = stepData.Id % 10;

                Dictionary<string, object> parameters = new() { { "Title", stepData.Title }, { "StepId", stepData.Id } };

                // Every target page receives the common setting, which is always at index 0.
                var commonSettingData = _stepDatas.First();
                parameters.Add("CommonStepData", commonSettingData);

                // For the trace entry, the StepId passed on is set back to the start page. Without
                // this, the trace page would receive an Id 10 pages past it.
                if (configId == 0 && stepData.Id == _psetStartPage + _traceSettingId)
                {
                    parameters["StepId"] = stepData.Id - _traceSettingId;
                    await NavigationService.NavigateAsync("TraceSettingPage", animate: true,
                        parameters).ConfigureAwait(false);
                }
                else if (configId == 0)
                {
                    //Remove common setting and reverse parameter
                    parameters.Add("PsetSteps", _stepDatas.Skip(1).SkipLast(1));
                    parameters.Add("IsPrevailingTorque", _isPrevailingTorque);
                    // The last element of _stepDatas is the reverse-parameter step.
                    parameters.Add("StepData", _stepDatas.Last());
                    await NavigationService.NavigateAsync("CommonSettingPage", animate: true,
                         parameters).ConfigureAwait(false);
                }
                else if (configId == _reverseParameterId)
                {
                    parameters.Add("StepData", _stepDatas.Last());
                    await NavigationService.NavigateAsync("ReverseParameterPage", animate: true,
                        parameters).ConfigureAwait(false);
                }
                else
                {
                    // The offset doubles as the list index because the common setting occupies
                    // index 0. In prevailing mode the three zones (offsets 1 to 3) map to indices
                    // 1 to 3.
                    parameters.Add("StepData", _stepDatas.ElementAt(configId));
                    // PsetSteps passes only the tightening steps, dropping the first (common) and
                    // last (reverse) elements.
                    parameters.Add("PsetSteps", _stepDatas.Skip(1).SkipLast(1));

                    if (_isPrevailingTorque)
                    {
                        parameters.Add("IsPrevailingTorque", _isPrevailingTorque);
                    }

                    await NavigationService.NavigateAsync("StepPage", animate: true,
                        parameters: parameters).ConfigureAwait(false);
                }
            }
            finally
            {
                await AlertService.DismissLoader().ConfigureAwait(false);
            }
        }


        /// <summary>
        /// Each navigating action sets a page and its parameters. Set Active instead writes to the
        /// tool and returns without navigating. An unrecognised id leaves page null and does
        /// nothing.
        /// </summary>
        private async Task NavigateFromToolbarAction(TitleId actionItem)
        {
            string page = null;
            var parameters = new Dictionary<string, object>();

            switch (actionItem.Id)
            {
                case _toolbarId_ModifyStep:
                    page = "ModifyStepPage";
                    parameters.Add("StepId", _psetStartPage);
                    parameters.Add("CommonStepData", _stepDatas.First());
                    parameters.Add("PsetSteps", _stepDatas.Skip(1).SkipLast(1));
                    break;
                case _toolbarId_LoadPset:
                    page = "LoadPsetPage";
                    parameters.Add("StepId", _psetStartPage);
                    break;
                case _toolbarId_SavePset:
                    page = "SavePsetPage";
                    parameters.Add("StepId", _psetStartPage);
                    // Save receives the full _stepDatas list, including the common setting and the
                    // reverse step.
                    parameters.Add("PsetSteps", _stepDatas);
                    break;
                case _toolbarId_SetActive:
                    try
                    {
                        AppLogger.InformationLog("Set to active pset is started");
                        await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Title")).ConfigureAwait(false);
                        // Turns the start page back into the pset's config id, which is the number
                        // SetPsetActive and the title use.
                        var psetId = ToolValueConverter.GetConfigIdFromStartPage(_psetStartPage);
                        var isPsetSetSuccess = await SetPsetActive(psetId).ConfigureAwait(false);

                        // Only a successful write updates the title and the flag. The flag then
                        // hides Set Active on the next toolbar open.
                        if (isPsetSetSuccess)
                        {
                            SetTitle(psetId, true);
                            _isActivePset = true;
                            AppLogger.InformationLog("Set to active pset success");
                        }

                        AppLogger.InformationLog("Set to active pset is completed");
                    }
                    finally
                    {
                        await AlertService.DismissLoader().ConfigureAwait(false);
                    }

                    return;
                case _toolbarId_Result:
                    page = "ResultPage";
                    break;
            }

            if (page is null)
            {
                return;
            }

            await NavigationService.NavigateAsync(page, parameters).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the common setting, decides the tightening mode, fetches the step pages, then
        /// builds the display list. Any failed read shows a toast and navigates back. Tool reads
        /// use a 1000 ms timeout and 3 retries, with isSetPack false.
        /// </summary>
        private async Task FetchPsetData(int psetStartPage)
        {
            AppLogger.InformationLog("Pset data fetch started");
            _psetStartPage = psetStartPage;

            var stepData = new List<TitleId>();
            // _stepDatas is cleared before the reads, so a failed fetch leaves it holding only
            // what was read before the failure.
            _stepDatas.Clear();

            var commonSetting = IsVirtualMode
                ? _appToolState.VirtualMode.CommonSetting
                : await this.SetToolMessage<CommonSetting>(_commonSettingParser,
                    new CommonSetting { PageId = (ushort)psetStartPage },
                    isSetPack: false, timeOutMs: 1000, retryCount: 3,
                    options: ToolMessageOption.TraceSettingEnable).ConfigureAwait(false);

            if (commonSetting is null)
            {
                AppLogger.InformationLog("Common setting fetch failed");
                await OnInitialDataFetchFailed().ConfigureAwait(false);
                return;
            }
            AppLogger.InformationLog($"Number of tightening steps : {commonSetting.NumberOfTighteningSteps}");

            // The mode id is assigned before SelectedTighteningMode. If the assignment fires
            // TighteningModeChanged, that command then sees the same id and returns early.
            _isPrevailingTorque = ToolUtil.IsPrevailingTorque(commonSetting.TighteningMode, commonSetting.NumberOfTighteningSteps);
            // Both ids are in TighteningModes, so the First() lookup always finds an entry.
            _selectedTighteningModeId = _isPrevailingTorque ? _prevailingModeId : _multiModeId;
            SelectedTighteningMode = TighteningModes.First(t => t.Id == _selectedTighteningModeId);
            AppLogger.InformationLog($"Tightening mode : {SelectedTighteningMode.Title}");

            // The common entry carries the start page itself as its Id, so it lines up with
            // _stepDatas[0].
            stepData.Add(new TitleId { Id = psetStartPage, Title = LocalizationService.GetValue("PsetCommonPage_Title") });
            _stepDatas.Add(commonSetting);

            // Appends the tightening steps and the reverse step to _stepDatas after the common
            // setting.
            if (!await SetStepsData(commonSetting.NumberOfTighteningSteps, psetStartPage).ConfigureAwait(false))
            {
                AppLogger.InformationLog("Fetch steps data failed");
                await OnInitialDataFetchFailed().ConfigureAwait(false);
                return;
            }

            // Prevailing torque always lists three zones at offsets 1 to 3, matching the three
            // steps that UpdatePsetTighteningMode writes for that mode.
            if (_isPrevailingTorque)
            {
                stepData.Add(new TitleId
                {
                    Id = psetStartPage + 1,
                    Title = LocalizationService.GetValue("PsetLandingPage_Cut_In_Zone")
                });
                stepData.Add(new TitleId { Id = psetStartPage + 2, Title = LocalizationService.GetValue("PsetLandingPage_Prevailing_Zone") });
                stepData.Add(new TitleId
                {
                    Id = psetStartPage + 3,
                    Title = LocalizationService.GetValue("PsetLandingPage_Final_Torque")
                });
            }
            else
            {
                // Numbering starts at 1 because _stepDatas[0] is the common setting. Step i gets
                // Id start page + i. If the element is not a PsetStep, the strategy is null and so
                // is the icon.
                for (int i = 1; i <= commonSetting.NumberOfTighteningSteps; i++)
                {
                    var strategyIcon = GetStrategyIcon((_stepDatas[i] as PsetStep)?.Strategy);

                    stepData.Add(new TitleId
                    {
                        Id = i + psetStartPage,
                        Title = string.Format(LocalizationService.GetValue("PsetLandingPage_Step"), i),
                        Icon = strategyIcon
                    });
                }
            }

            // A tubenut tool gets no reverse-parameter entry, although its reverse step is still
            // loaded into _stepDatas.
            if (!_appToolState.IsTubenutTool)
            {
                stepData.Add(new TitleId
                {
                    Id = psetStartPage + _reverseParameterId,
                    Title = LocalizationService.GetValue("ReverseParameterPage_Title")
                });
            }

            // The trace-setting entry is offered only for Sync tools.
            if (_appToolState.ToolType == ToolType.Sync)
            {
                stepData.Add(new TitleId
                {
                    Id = psetStartPage + _traceSettingId,
                    Title = LocalizationService.GetValue("TraceSettingPage_Title")
                });
            }

            // Replaces the whole displayed list in one call after all reads have succeeded.
            ClearAndAddObservableRangeCollection(Steps, stepData);
            AppLogger.InformationLog("Pset data fetch completed");
        }

        /// <summary>
        /// Rewrites the pset into the chosen mode using default strategies sized from the tool's
        /// motor max speed and max torque. It returns false when no status or motor speed is known.
        /// In virtual mode only the stored virtual state changes. On the tool, the common setting
        /// is written first, and the steps are written only if that write succeeds.
        /// </summary>
        private async Task<bool> UpdatePsetTighteningMode(TitleId mode)
        {
            var maxMotorSpeed = _appToolState.CurrentStatus?.MotorMaxSpeed;
            if (maxMotorSpeed is null)
            {
                return false;
            }

            bool isValueSet = false;
            var stepParser = new PsetStepParser();

            if (Equals(mode.Id, _multiModeId))
            {
                var (_, defaultStep) = DefaultStrategies.GetTorqueStrategy(maxMotorSpeed.Value, ToolValueConverter.GetConfigIdFromStartPage(_psetStartPage),
                    _appToolState.ToolMaxTorque);

                //Update common setting
                var existingCommonSettingData = (CommonSetting)_stepDatas.First();

                // Torque/angle mode is written as one tightening step, tightening mode 0 and 2
                // programmed steps.
                existingCommonSettingData.NumberOfTighteningSteps = 1;
                existingCommonSettingData.TighteningMode = 0;
                existingCommonSettingData.ProgrammedSteps = 2;

                // The element at index 2 is taken as the source for the batch-decrement and
                // audible-alert flags. Because the guard rules out reapplying the same mode, this
                // mode is only entered from the prevailing layout, where index 2 is the second
                // zone step.
                var prevPsetStepData = (PsetStep)_stepDatas.Skip(2).First();
                defaultStep.IsBatchDecrementEnabled = prevPsetStepData.IsBatchDecrementEnabled;
                defaultStep.AudibleAlert = prevPsetStepData.AudibleAlert;

                //Virtual
                if (IsVirtualMode)
                {
                    _appToolState.VirtualMode.Steps.Clear();
                    _appToolState.VirtualMode.CommonSetting = existingCommonSettingData;
                    _appToolState.VirtualMode.Steps.Add(defaultStep);

                    // Virtual mode stops here: the stored virtual pset now holds the new common
                    // setting and a single default step, and the reverse step is left as it was.
                    return true;
                }

                existingCommonSettingData.PageId = (ushort)_psetStartPage;
                isValueSet =
                    await this.SetToolMessage(_commonSettingParser, existingCommonSettingData, true, 1000, 3, options: ToolMessageOption.TraceSettingEnable).ConfigureAwait(false) is not null;

                if (!isValueSet)
                {
                    return false;
                }

                // The single step goes to the page right after the common setting.
                defaultStep.PageId = (ushort)(_psetStartPage + 1);
                isValueSet = await this.SetToolMessage(stepParser, defaultStep, true, 1000, 3, options: ToolMessageOption.TraceSettingEnable)
                                       .ConfigureAwait(false) is not null;
            }
            else if (Equals(mode.Id, _prevailingModeId))
            {
                var (_, steps) = DefaultStrategies.GetPrevailingTorqueStrategy(maxMotorSpeed.Value, _appToolState.ToolMaxTorque,
                    ToolValueConverter.GetConfigIdFromStartPage(_psetStartPage));

                var existingCommonSetting = (CommonSetting)_stepDatas.First();
                // Prevailing torque is written as three tightening steps, tightening mode 2 and 4
                // programmed steps.
                existingCommonSetting.NumberOfTighteningSteps = 3;
                existingCommonSetting.TighteningMode = 2;
                existingCommonSetting.ProgrammedSteps = 4;

                // Takes the flags from the first element whose runtime type is exactly PsetStep.
                // The loop then copies them onto the new steps from index 1 onwards.
                var prevPsetStepData = (PsetStep)_stepDatas.First(s => s.GetType() == typeof(PsetStep));
                for (int i = 1; i < steps.Count; i++)
                {
                    steps[i].IsBatchDecrementEnabled = prevPsetStepData.IsBatchDecrementEnabled;
                    steps[i].AudibleAlert = prevPsetStepData.AudibleAlert;
                }

                //Virtual
                if (IsVirtualMode)
                {
                    _appToolState.VirtualMode.Steps.Clear();
                    _appToolState.VirtualMode.CommonSetting = existingCommonSetting;
                    _appToolState.VirtualMode.Steps.AddRange(steps);

                    return true;
                }

                existingCommonSetting.PageId = (ushort)_psetStartPage;
                isValueSet = await this.SetToolMessage(_commonSettingParser, existingCommonSetting, true,
                    1000, 3, options: ToolMessageOption.TraceSettingEnable).ConfigureAwait(false) is not null;

                if (!isValueSet)
                {
                    return false;
                }

                for (int i = 0; i < steps.Count; i++)
                {
                    var step = steps[i];
                    // Step i goes to page start + i + 1, so three steps land on offsets 1 to 3,
                    // the Ids the landing page shows for the zones.
                    step.PageId = (ushort)(_psetStartPage + i + 1);

                    isValueSet =
                        await this.SetToolMessage(stepParser, step, true, 1000, 3, options: ToolMessageOption.TraceSettingEnable)
                            .ConfigureAwait(false) is not null;
                }
            }

            // Stays false for any mode id other than the two built in InitialiseItemsSource.
            return isValueSet;
        }

        /// <summary>
        /// Appends the tightening steps and then the reverse step to _stepDatas. In virtual mode
        /// the count comes from the stored steps list rather than from the parameter.
        /// </summary>
        private async Task<bool> SetStepsData(int numberOfTighteningSteps, int psetStartPage)
        {
            if (IsVirtualMode)
            {
                _stepDatas.AddRange(_appToolState.VirtualMode.Steps);
                _stepDatas.Add(_appToolState.VirtualMode.ReverseStep);
                return true;
            }

            var stepParser = new PsetStepParser();
            // Reads pages start + 1 to start + N in order and stops at the first failed read. For
            // N = 0 it goes straight to the reverse step.
            for (int i = 1; i <= numberOfTighteningSteps; i++)
            {
                var stepData = await this.SetToolMessage(stepParser, new PsetStep { PageId = (ushort)(i + psetStartPage) }, false, 1000, 3, options: ToolMessageOption.TraceSettingEnable)
                    .ConfigureAwait(false);
                if (stepData is null)
                {
                    return false;
                }

                _stepDatas.Add(stepData);
            }

            //Reverse Parameter setting id is constant
            var reverseParameterStep = await this.SetToolMessage(stepParser, new PsetStep { PageId = (ushort)(psetStartPage + _reverseParameterId) },
                false, 1000, 3, options: ToolMessageOption.TraceSettingEnable).ConfigureAwait(false);
            if (reverseParameterStep is null)
            {
                return false;
            }

            // The reverse step is appended last, which is why other methods read it with Last().
            _stepDatas.Add(reverseParameterStep);

            return true;
        }

        /// <summary>
        /// Strategies other than Angle, Torque and Delay, and a missing strategy, give no icon.
        /// </summary>
        private string GetStrategyIcon(Strategy? strategy)
        {
            return strategy switch
            {
                Strategy.Angle => "angle.png",
                Strategy.Torque => "torque.png",
                Strategy.Delay => "delay.png",
                _ => null
            };
        }

        /// <summary>
        /// Shows a failure toast, then navigates to _previousPageKey. An ArgumentException thrown
        /// by that navigation is logged as a warning instead of propagating.
        /// </summary>
        protected override async Task OnInitialDataFetchFailed()
        {
            await AlertService.DisplayToast(LocalizationService.GetValue("Common_Fetch_Failed"));

            try
            {
                await NavigationService.NavigateAsync(_previousPageKey, false, true).ConfigureAwait(false);
            }
            catch (ArgumentException e)
            {
                AppLogger.WarningLog($"Initial data fetch failed exception : {e}");
            }
        }

        private async Task<bool> SetPsetActive(int psetNumber)
        {
            // Delegates to the shared extension method, passing the services it needs to write the
            // active pset and report the result.
            return await this.SetPsetActive(psetNumber, AlertService, _appToolState, AppLogger, LocalizationService).ConfigureAwait(false);
        }

        private void UpdateLocalisedStrings()
        {
            AppLogger.InformationLog("Updating the strings on language change is started");
            // The virtual-mode flag is re-read here, so the virtual title is rebuilt only when
            // virtual mode is currently enabled.
            IsVirtualMode = _appToolState.IsVirtualModeEnabled;
            InitialiseItemsSource();

            if (IsVirtualMode)
            {
                SetVirtualToolTitle();
            }

            AppLogger.InformationLog("Updating the strings on language change is completed");
        }

        /// <summary>
        /// Creates a new collection with localized titles. The ids 0 and 2 must stay present,
        /// because FetchPsetData selects with First and would throw without a match.
        /// </summary>
        private void InitialiseItemsSource()
        {
            TighteningModes =
            [
                new() { Id = _multiModeId, Title = LocalizationService.GetValue("Common_TighteningMode_Torque_Angle") },
                new() { Id = _prevailingModeId, Title = LocalizationService.GetValue("Common_TighteningMode_Prevailing_Torque") }
            ];
        }

        /// <summary>
        /// Basic mode reads only the common setting at the start page and one step at the next
        /// page. Both reads are issued before either result is checked. On success the view jumps
        /// to BasicStepPage as a new root under the previous page's route instead of showing the
        /// step list.
        /// </summary>
        private async Task IntialiseBasicMode(int startPage)
        {
            AppLogger.InformationLog("Initialise basic mode started");
            var commonSetting = await this.SetToolMessage<CommonSetting>(_commonSettingParser, new CommonSetting { PageId = (ushort)startPage }, false,
                1000, 3, options: ToolMessageOption.TraceSettingEnable).ConfigureAwait(false);
            var stepParser = new PsetStepParser();
            var stepData = await this.SetToolMessage<PsetStep>(stepParser, new PsetStep { PageId = (ushort)(startPage + 1) }, false, 1000, 3, options: ToolMessageOption.TraceSettingEnable)
                .ConfigureAwait(false);

            if (commonSetting is null || stepData is null)
            {
                AppLogger.InformationLog("Common setting or pset step fetch failed");
                await OnInitialDataFetchFailed().ConfigureAwait(false);
                return;
            }

            AppLogger.InformationLog("Initialise basic mode completed");

            // Passes the active flag so the basic page knows whether this pset is the active one.
            Dictionary<string, object> parameters = new() { { "StepId", startPage }, { "CommonStepData", commonSetting }, { "StepData", stepData }, { "IsActivePset", _isActivePset } };
            await NavigationService
                .NavigateAsync($"{_previousPageKey}/BasicStepPage", animate: true, isRootNavigation: true,
                    parameters);
        }

        private void SetTitle(int psetID, bool isActive)
        {
            // The active and inactive titles use different format strings, each filled with the
            // pset id.
            Title = isActive
                ? string.Format(LocalizationService.GetValue("PsetLandingPage_Active_Pset"), psetID)
                : string.Format(LocalizationService.GetValue("PsetLandingPage_Pset"), psetID);
            AppLogger.InformationLog($"Pset title : {Title}");
        }

        /// <summary>
        /// Virtual mode shows a fixed title plus the virtual tool description, then loads the pset
        /// through the same FetchPsetData path as a connected tool.
        /// </summary>
        private async Task IntialiseVirtualMode(int startPage)
        {
            AppLogger.InformationLog("Initialise virtual mode started");
            Title = LocalizationService.GetValue("AppSettingPage_Virtual_Mode");
            SetVirtualToolTitle();
            _psetStartPage = startPage;

            await FetchPsetData(startPage);
            AppLogger.InformationLog("Initialise virtual mode completed");
        }

        private void SetVirtualToolTitle()
        {
            var toolTypeId = _appToolState.VirtualMode.ToolType.Id;
            // Looks up the display names for the stored tool type id and rated torque id in the
            // helper lists, then joins them as "type torque".
            var toolType = VirtualModeHelper.GetToolTypes(LocalizationService).FirstOrDefault(t => t.Id == toolTypeId).Title;
            var toolTorque = VirtualModeHelper.GetRatedTorques(toolTypeId, LocalizationService)
                .FirstOrDefault(t => t.Id == _appToolState.VirtualMode.RatedTorque.Id).Title;

            VirtualToolTitle = $"{toolType} {toolTorque}";
            AppLogger.InformationLog($"Virtual tool title : {VirtualToolTitle}");
        }

        /// <summary>
        /// Disables the commands, shows the loader and picks the start page. Virtual mode uses the
        /// start page of pset 0. Otherwise the page comes from the passed pset id, or from the
        /// tool's active pset when none was passed. The finally block re-enables the commands and
        /// dismisses the loader on every exit, including early returns after a failed fetch.
        /// </summary>
        private async Task InitialiseData()
        {
            UpdateDataInitialised(false);
            AppLogger.InformationLog("Initialise data started");

            try
            {
                await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Title")).ConfigureAwait(false);
                IsVirtualMode = _appToolState.IsVirtualModeEnabled;

                if (IsVirtualMode)
                {
                    AppLogger.InformationLog("Virtual mode is enabled");
                    var startPage = ToolValueConverter.GetPsetStartPage(0);
                    await IntialiseVirtualMode(startPage).ConfigureAwait(false);
                    return;
                }

                int psetStartPage;
                if (_psetId == -1)
                {
                    var status = await this.GetCurrentStatus(_appToolState, AppLogger, 1000, toolMessageOption: ToolMessageOption.TraceSettingEnable).ConfigureAwait(false);
                    if (status is null)
                    {
                        AppLogger.InformationLog("Current status fetch failed");
                        await OnInitialDataFetchFailed().ConfigureAwait(false);
                        return;
                    }

                    psetStartPage = ToolValueConverter.GetPsetStartPage(status.ActivePset);
                }
                else
                {
                    psetStartPage = ToolValueConverter.GetPsetStartPage(_psetId);
                }

                AppLogger.InformationLog($"Pset start page : {psetStartPage}");
                var psetId = ToolValueConverter.GetConfigIdFromStartPage(psetStartPage);
                // The config id is compared with the status's ActivePset plus one. With no current
                // status the comparison is false, so the pset is treated as inactive.
                _isActivePset = psetId == _appToolState.CurrentStatus?.ActivePset + 1;
                SetTitle(psetId, _isActivePset);

                // Basic-mode psets navigate away to their own page. All others load the step list
                // here.
                if (ToolUtil.IsBasicMode(psetId))
                {
                    await IntialiseBasicMode(psetStartPage).ConfigureAwait(false);
                }
                else
                {
                    await FetchPsetData(psetStartPage).ConfigureAwait(false);
                }

                AppLogger.InformationLog("Initialise data completed");
            }
            finally
            {
                UpdateDataInitialised(true);
                await AlertService.DismissLoader().ConfigureAwait(false);
            }
        }

        private bool CanExecuteCommands()
        {
            return _isDataInitialised;
        }

        /// <summary>
        /// Commands are re-evaluated on the main thread, because loading continues off the UI
        /// thread after ConfigureAwait(false).
        /// </summary>
        private void UpdateDataInitialised(bool isDataInitialised)
        {
            // The flag changes at once; only the command notifications wait for the main thread.
            // The three commands notified are the ones whose CanExecute reads this flag.
            _isDataInitialised = isDataInitialised;
            _mainThreadService.InvokeOnMainThread(() =>
            {
                StepSelectedCommand.NotifyCanExecuteChanged();
                TighteningModeChangedCommand.NotifyCanExecuteChanged();
                ToolbarCommand.NotifyCanExecuteChanged();
            });
        }

        /// <summary>
        /// Reloads only while a tool is connected. Otherwise refresh just logs.
        /// </summary>
        protected override async Task OnRefresh()
        {
            AppLogger.InformationLog("Refresh initialise data started");

            if (IsToolConnected)
            {
                await InitialiseData().ConfigureAwait(false);
            }

            AppLogger.InformationLog("Refresh initialise data completed");
        }

        /// <summary>
        /// Both values are reset to their defaults on every navigation, so an earlier pset id or
        /// route is never carried over into a visit that omits them.
        /// </summary>
        public override void ApplyQueryAttributes(IDictionary<string, object> query)
        {
            AppLogger.InformationLog("Query attributes received");
            _psetId = -1;
            _previousPageKey = "DashboardPage";

            if (query.ContainsKey("PsetId"))
            {
                _psetId = (int)query["PsetId"];
            }

            if (query.ContainsKey("PageRoute"))
            {
                _previousPageKey = (string)query["PageRoute"];
            }
        }

        public override void OnNavigatedTo()
        {
            base.OnNavigatedTo();
            // Starts loading without blocking the navigation callback. The handler passed to Await
            // rethrows any exception it receives.
            InitialiseData().Await(ex => throw ex);
        }
    }
}
