/*
 * View model for a basic tightening step page, where the user edits a step's torque or angle
 * target and picks a torque display unit. After data is initialised, it sets the title and target
 * label from the step strategy and selects the unit that matches the common setting. Changing the
 * unit converts the shown ranges and value through the root unit, so the number keeps the same
 * physical torque. Saving first writes a changed unit to the tool as a common setting, then
 * converts the edited values back to the root unit, derives limits from percentages and writes the
 * step. A toolbar action sheet offers activating the pset or opening the result page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.DataServices.Converters;
using InsightConnect.DataServices.Parsers.QX.Pset;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.UiModels;
using InsightConnect.ViewModels.Helpers;

namespace InsightConnect.ViewModels.PSet;

public partial class BasicStepPageViewModel : BaseStepViewModel
{
    /// <summary>
    /// Kept so it can be passed to ViewModelHelper.SetPsetActive when the pset is activated.
    /// </summary>
    private readonly IAppToolState _appToolState;

    /// <summary>
    /// Ids that the switch in NavigateFromToolbarAction matches against the action returned by the
    /// action sheet, so they must stay distinct.
    /// </summary>
    private const int _toolbarId_SetActive = 4;
    private const int _toolbarId_Result = 5;

    /// <summary>
    /// Unit the on-screen torque values are currently expressed in; OnUnitChanged uses it as the
    /// old unit and SaveDataToTool as the unit to convert from.
    /// </summary>
    private TorqueUnit _currentUnit;

    /// <summary>
    /// Set from the IsActivePset navigation parameter or after a successful activation; it hides
    /// the Set Active option and marks the title.
    /// </summary>
    private bool _isActivePset;

    public BasicStepPageViewModel(INavigationService navigationService, ICommunicator communicator, IAlertService alertService,
                                  IAppLogger appLogger, ILocalizationService localizationService, IAppToolState appToolState) : base(navigationService,
         communicator, alertService, appLogger, localizationService, appToolState)
    {
        _appToolState = appToolState;
        // Each Id is the enum value cast to int, so OnDataInitialised can match it against
        // CommonSetting.TorqueDisplayUnit.
        Units = [
            new TitleId { Id = (int)Common.Enums.TorqueUnit.Nm, Title = TorqueUnitConverter.GetDisplayUnit(Common.Enums.TorqueUnit.Nm,LocalizationService) },
            new TitleId { Id = (int)Common.Enums.TorqueUnit.Ft_lbs, Title = TorqueUnitConverter.GetDisplayUnit(Common.Enums.TorqueUnit.Ft_lbs, LocalizationService) },
            new TitleId { Id = (int)Common.Enums.TorqueUnit.In_lbs, Title = TorqueUnitConverter.GetDisplayUnit(Common.Enums.TorqueUnit.In_lbs, LocalizationService) },
            new TitleId { Id = (int)Common.Enums.TorqueUnit.d_Nm, Title = TorqueUnitConverter.GetDisplayUnit(Common.Enums.TorqueUnit.d_Nm, LocalizationService) }
        ];
    }

    [ObservableProperty]
    private string _targetTitle;

    [ObservableProperty]
    private ObservableCollection<TitleId> _units;

    [ObservableProperty]
    private TitleId _selectedUnit;

    [RelayCommand]
    private void UnitChanged(TitleId unit)
    {
        // When editing is locked the pick is ignored, so _currentUnit and the shown values stay
        // unchanged.
        if (!CanEdit)
        {
            return;
        }
        AppLogger.InformationLog($"Torque unit selected : {unit.Title}");
        OnUnitChanged(unit);
    }

    [RelayCommand]
    private async Task ToolbarAsync()
    {
        AppLogger.InformationLog("Tool bar button clicked");
        var options = new List<TitleId>();
        // Set Active is offered only while the pset is not active; Result is always offered.
        if (!_isActivePset)
        {
            options.Add(new TitleId { Id = _toolbarId_SetActive, Title = LocalizationService.GetValue("Title_Set_Active") });
        }
        options.Add(new TitleId { Id = _toolbarId_Result, Title = LocalizationService.GetValue("ResultPage_Title") });

        TitleId selectedAction = await AlertService.DisplayMoreAction(options);
        AppLogger.InformationLog($"Tool bar action selected from action sheet : {selectedAction?.Title ?? "Not Selected"}");
        // A null result means the sheet was dismissed without a choice.
        if (selectedAction == null)
        {
            return;
        }
        await NavigateFromToolbarAction(selectedAction);
    }

    private async Task NavigateFromToolbarAction(TitleId selectedAction)
    {
        // Only the Result branch sets a page name, so after activation the method returns without
        // navigating; the parameter dictionary is always passed empty.
        string? pageName = null;
        Dictionary<string, object> navigationParameters = [];
        switch (selectedAction.Id)
        {
            case _toolbarId_SetActive:
                try
                {
                    AppLogger.InformationLog("Set to active pset is started");
                    await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Title")).ConfigureAwait(false);
                    int psetNumber = ToolValueConverter.GetConfigIdFromStartPage(StepId);
                    if (await SetPsetActive(psetNumber).ConfigureAwait(false))
                    {
                        // The flag and title change only when activation succeeds, so after a
                        // failure the Set Active option is still offered.
                        _isActivePset = true;
                        SetTitle();
                        AppLogger.InformationLog("Set to active pset success");
                    }
                    AppLogger.InformationLog("Set to active pset is completed");
                }
                finally
                {
                    // Runs in finally so the loader is dismissed even if activation throws.
                    await AlertService.DismissLoader().ConfigureAwait(false);
                }
                break;
            case _toolbarId_Result:
                pageName = "ResultPage";
                break;
        }
        if (pageName is null)
        {
            return;
        }
        await NavigationService.NavigateAsync(pageName, navigationParameters).ConfigureAwait(false);
    }

    private Task<bool> SetPsetActive(int psetNumber) => ViewModelHelper.SetPsetActive(this, psetNumber, AlertService,
             _appToolState, AppLogger, LocalizationService);

    protected override void OnDataInitialised()
    {
        base.OnDataInitialised();
        SetTitle();
        TargetTitle = StepStrategy == Strategy.Angle ? LocalizationService.GetValue("StepPage_Target_Angle") : LocalizationService.GetValue("StepPage_Target_Torque");

        // Must be set before any unit change, because OnUnitChanged converts from this value.
        _currentUnit = (TorqueUnit)CommonSetting.TorqueDisplayUnit;
        // If no unit matches the setting, SelectedUnit stays null despite the null-forgiving
        // operator; OnNavigatedTo treats that as a failed data fetch.
        SelectedUnit = Units.FirstOrDefault(s => s.Id == CommonSetting.TorqueDisplayUnit)!;
    }

    protected override async Task<bool> SaveDataToTool()
    {
        var psetStep = GetPsetStepFromUiModel();
        // Update Unit
        if (SelectedUnit.Id != CommonSetting.TorqueDisplayUnit)
        {
            // A deep copy is sent so CommonSetting changes only after the tool accepts the unit.
            // On a null reply the step is not written and false is returned.
            var unitConfiguration = CommonSetting.DeepCopy();
            unitConfiguration.TorqueDisplayUnit = (byte)SelectedUnit.Id;
            // The unit message uses StepId as its page id, while the step message below uses
            // StepId + 1.
            unitConfiguration.PageId = (ushort)StepId;
            var setUnitMessage = await SetToolMessage(new CommonSettingParser(), unitConfiguration, isSetPack: true).ConfigureAwait(false);

            if (setUnitMessage == null)
            {
                return false;
            }

            CommonSetting.TorqueDisplayUnit = (byte)SelectedUnit.Id;
        }

        // Update Target
        if (StepStrategy == Strategy.Torque)
        {
            // The target is entered in _currentUnit and stored in the root unit; both torque
            // limits are then derived as percentages of that root-unit target.
            psetStep.Target = GetTorqueValueInRootUnit(StepUiModel.Target.Value, _currentUnit);
            psetStep.TorqueHightLimit = (float)ToolValueConverter.GetValueInPercent(psetStep.Target, TorqueHighLimitPercent);
            psetStep.TorqueLowLimit = (float)ToolValueConverter.GetValueInPercent(psetStep.Target, TorqueLowLimitPercent);
        }
        else if (StepStrategy == Strategy.Angle)
        {
            // For the angle strategy only the torque high limit comes from the UI; the angle
            // limits are derived as percentages of the step's existing Target.
            psetStep.TorqueHightLimit = GetTorqueValueInRootUnit(StepUiModel.TorqueHightLimit.Value, _currentUnit);

            psetStep.AngleHighLimit = (int)ToolValueConverter.GetValueInPercent(psetStep.Target, AngleHighLimitPercent);
            psetStep.AngleLowLimit = (int)ToolValueConverter.GetValueInPercent(psetStep.Target, AngleLowLimitPercent);
        }

        psetStep.PageId = (ushort)(StepId + 1);
        var setPsetStepMessage = await SetToolMessage(new PsetStepParser(), psetStep, isSetPack: true).ConfigureAwait(false);
        // A null reply from the tool counts as a failed save.
        return setPsetStepMessage != null;
    }

    protected override bool AreFieldsValid()
    {
        AppLogger.InformationLog("Validating the fields started");
        // Short-circuits, so the torque high limit is validated only when the target is valid and
        // a unit is selected.
        bool areFieldsValid = StepUiModel.Target.Validate() && SelectedUnit != null;
        if (areFieldsValid && StepStrategy == Strategy.Angle)
        {
            areFieldsValid = StepUiModel.TorqueHightLimit.Validate();
        }
        AppLogger.InformationLog($"Validating the fields completed | Fields are valid : {areFieldsValid}");
        return areFieldsValid;
    }

    protected override Task OnSaveSuccess()
    {
        // Editing is locked after a successful save, which also makes UnitChanged ignore further
        // picks.
        CanEdit = false;
        return Task.CompletedTask;
    }

    private void SetTitle()
    {
        Title = StepStrategy == Strategy.Angle ? LocalizationService.GetValue("BasicStepPage_Title_Angle") : LocalizationService.GetValue("BasicStepPage_Title_Torque");
        if (_isActivePset)
        {
            // The active-title format wraps the strategy-specific title that was just set.
            Title = string.Format(LocalizationService.GetValue("BasicStepPage_Title_Active"), Title);
        }
    }

    private void OnUnitChanged(TitleId unit)
    {
        AppLogger.InformationLog("Updating the values based on torque unit change is started");

        // Captured before _currentUnit is overwritten, so values can be converted from the
        // previous unit.
        var oldUnit = _currentUnit;

        _currentUnit = (TorqueUnit)unit.Id;

        // Note : Unit Change need to update the value also
        TorqueUnit = GetDisplayUnit(_currentUnit);
        if (StepStrategy == Strategy.Torque)
        {
            // Range bounds and the current value are all converted, so the same physical torque is
            // shown in the new unit. Text that fails to parse becomes 0 before conversion.
            TargetRange.MinValue = GetConvertedTorqueValue(TargetRange.MinValue, _currentUnit, oldUnit);
            TargetRange.MaxValue = GetConvertedTorqueValue(TargetRange.MaxValue, _currentUnit, oldUnit);

            _ = float.TryParse(StepUiModel.Target.Value, out float targetValue);
            StepUiModel.Target.Value = GetConvertedTorqueValue(targetValue, _currentUnit, oldUnit).ToString();
            // Re-applies target validation so it uses the converted range.
            UpdateTargetValidations();
        }
        else if (StepStrategy == Strategy.Angle)
        {
            TorqueHighRange.MinValue = GetConvertedTorqueValue(TorqueHighRange.MinValue, _currentUnit, oldUnit);
            TorqueHighRange.MaxValue = GetConvertedTorqueValue(TorqueHighRange.MaxValue, _currentUnit, oldUnit);

            _ = float.TryParse(StepUiModel.TorqueHightLimit.Value, out float torqueHighValue);
            StepUiModel.TorqueHightLimit.Value = GetConvertedTorqueValue(torqueHighValue, _currentUnit, oldUnit).ToString();
            // Re-applies torque high validation against the converted range.
            UpdateTorqueHighValidations();
        }

        AppLogger.InformationLog("Updating the values based on torque unit change is completed");
    }

    private double GetConvertedTorqueValue(in double value, in TorqueUnit unit, in TorqueUnit oldUnit)
    {
        // The double is turned into text so GetTorqueValueInRootUnit can be reused. The value goes
        // from the old unit to the root unit, then to the new unit.
        string stringValue = $"{value}";
        return TorqueUnitConverter.GetConvertedValue(GetTorqueValueInRootUnit(stringValue, oldUnit), unit);
    }

    private float GetTorqueValueInRootUnit(in string value, in TorqueUnit fromUnit)
    {
        // Empty or unparsable text gives 0, and 0 is what gets converted.
        _ = float.TryParse(value, out float targetNormalizedValue);
        return TorqueUnitConverter.GetRootValue(targetNormalizedValue, fromUnit);
    }

    protected override void OnNavigationParameterReceived(IDictionary<string, object> parameters)
    {
        AppLogger.InformationLog("Navigation parameters received");
        base.OnNavigationParameterReceived(parameters);
        // Only overrides the flag when the key is present; the cast throws if the value is not a
        // bool.
        if (parameters.ContainsKey("IsActivePset"))
        {
            _isActivePset = (bool)parameters["IsActivePset"];
        }
    }

    public override void OnNavigatedTo()
    {
        base.OnNavigatedTo();
        // A null unit means no unit matched the common setting. The fetch-failure handler runs,
        // and any exception it raises is rethrown from the callback.
        if (SelectedUnit == null)
        {
            OnInitialDataFetchFailed().Await(ex => { throw ex; });
        }
    }
}
