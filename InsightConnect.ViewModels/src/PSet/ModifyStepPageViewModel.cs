/*
 * The view model lets the user edit the tightening steps of one pset and write them back to the
 * tool or to the virtual-mode state. OnApplyQueryAttributes seeds the start page, common setting,
 * torque unit and step list from the navigation query. Add, Copy and Delete keep the list between
 * one and eight steps. SaveAsync rejects a Delay step in the first or last position, then
 * SetStepDataToTool updates the step count in the common setting if it changed, renumbers and
 * writes every step, and on success the page navigates back.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Logger;
using InsightConnect.DataServices.Converters;
using InsightConnect.DataServices.Helpers;
using InsightConnect.DataServices.Parsers.QX.Pset;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Interfaces.ToolPage;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.QX.Pset;

namespace InsightConnect.ViewModels.PSet;

/// <summary>
/// Represents the view model for the Modify Step page logics.
/// </summary>
/// <param name="navigationService">The navigation service instance.</param>
/// <param name="communicator">The BLE communication instance.</param>
/// <param name="alertService">The alert service instance.</param>
/// <param name="appLogger">The application logger instance.</param>
/// <param name="localizationService">The localization service instance.</param>
/// <param name="appToolState">The application tool state instance.</param>

public partial class ModifyStepPageViewModel(
    INavigationService navigationService,
    ICommunicator communicator,
    IAlertService alertService,
    IAppLogger appLogger,
    ILocalizationService localizationService,
    IAppToolState appToolState
) : BasePageViewModel(navigationService, communicator, alertService, appLogger, localizationService)
{
    private readonly IAppToolState _appToolState = appToolState;
    /// <summary>
    /// Base page number for this pset, set only from the navigation query; step N is written to
    /// page _psetStartPage + N (start page 100 gives step 1 page 101), and it is also converted to
    /// the config id passed to the default strategies.
    /// </summary>
    private int _psetStartPage;
    /// <summary>
    /// Setting received from the previous page; it is never modified here, and a copy carrying the
    /// new step count is written only when the count differs.
    /// </summary>
    private CommonSetting _commonSetting;

    [ObservableProperty]
    private ObservableCollection<PsetStep> _steps = [];

    [ObservableProperty]
    private TorqueUnit _torqueUnit;

    [RelayCommand]
    private async Task Add(PsetStep psetStep)
    {
        AppLogger.InformationLog("Add step button clicked");
        // Eight steps is the upper limit, checked before OnAddStep so the strategy action sheet is
        // not shown when the list is full.
        if (Steps.Count >= 8)
        {
            AppLogger.InformationLog("Maximum adding the step limit is reached");
            await AlertService.DisplayToast(LocalizationService.GetValue("ModifyStepPage_Step_Limit_Reached")).ConfigureAwait(false);
            return;
        }

        await OnAddStep(psetStep).ConfigureAwait(false);
    }

    [RelayCommand]
    private async Task Copy(PsetStep psetStep)
    {
        AppLogger.InformationLog("Copy step button clicked");
        if (Steps.Count >= 8)
        {
            AppLogger.InformationLog("Maximum copying the step limit is reached");
            await AlertService.DisplayToast(LocalizationService.GetValue("ModifyStepPage_Step_Limit_Reached")).ConfigureAwait(false);
            return;
        }

        // The copy goes directly after its source; if the step is not in the list, IndexOf gives
        // -1 and the copy is inserted at the front.
        var selectedIndex = Steps.IndexOf(psetStep);
        Steps.Insert(selectedIndex + 1, psetStep.DeepCopy());
    }

    [RelayCommand]
    private async Task Delete(PsetStep psetStep)
    {
        AppLogger.InformationLog("Delete step button clicked");
        // At least one step must remain, and the Contains check makes a step that is not in the
        // list a no-op.
        if (Steps.Count <= 1)
        {
            AppLogger.InformationLog("Minimum step required limit is reached");
            await AlertService.DisplayToast(LocalizationService.GetValue("ModifyStepPage_Step_Minimum_Limit")).ConfigureAwait(false);
            return;
        }

        if (Steps.Contains(psetStep))
        {
            Steps.Remove(psetStep);
        }
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        AppLogger.InformationLog("Save button clicked");
        // An empty list returns without any toast or save.
        if (!Steps.Any())
        {
            return;
        }

        // Steps[^1] is the last step, so with a single step both checks test the same item.
        if (Steps[0].Strategy == Strategy.Delay || Steps[^1].Strategy == Strategy.Delay)
        {
            AppLogger.InformationLog("Delay step added at first or last");
            await AlertService.DisplayToast(LocalizationService.GetValue("Error_DelayStep_Description")).ConfigureAwait(false);
            return;
        }

        AppLogger.InformationLog($"Saving data is started | Mode : {(_appToolState.IsVirtualModeEnabled ? "Virtual" : "Tool")}");
        var isSuccess = await SetStepDataToTool().ConfigureAwait(false);
        var message = isSuccess ? LocalizationService.GetValue("Common_SaveToolData_Success") : LocalizationService.GetValue("Common_SaveToolData_Failed");
        AppLogger.InformationLog($"Save data toast message : {message}");
        // The result toast is shown for both outcomes, and the page leaves only after a successful
        // save.
        await AlertService.DisplayToast(message);
        if (isSuccess)
        {
            await NavigationService.GoBackAsync().ConfigureAwait(false);
        }
    }

    private async Task OnAddStep(PsetStep psetStep)
    {
        var selectedIndex = Steps.IndexOf(psetStep);
        string selectedStrategy = null;

        // Keys are the localized labels shown in the action sheet, so the chosen label indexes the
        // map directly. The Delay lambda adapts GetDelayStep to the shared signature by ignoring
        // the config id and returning no common setting.
        var strategyMappings = new Dictionary<string, Func<uint, byte, float, (CommonSetting, PsetStep)>>
        {
            { LocalizationService.GetValue("Common_Strategy_Torque"), DefaultStrategies.GetTorqueStrategy },
            { LocalizationService.GetValue("Common_Strategy_Angle"), DefaultStrategies.GetAngleStrategy },
            { LocalizationService.GetValue("Common_Strategy_Delay"), (motorMaxSpeed, _, toolMaxTorque) =>
                (null, DefaultStrategies.GetDelayStep(motorMaxSpeed, toolMaxTorque)) }
        };

        // A tubenut tool is forced to the Torque strategy and is not offered a choice.
        if (_appToolState.IsTubenutTool)
        {
            selectedStrategy = LocalizationService.GetValue("Common_Strategy_Torque");
        }
        else
        {
            selectedStrategy = await AlertService.DisplayActionSheet(
                LocalizationService.GetValue("StepPage_Strategy"),
                LocalizationService.GetValue("Common_Cancel"),
                [.. strategyMappings.Keys]).ConfigureAwait(false);
            AppLogger.InformationLog($"Step strategy selected from action sheet : {selectedStrategy ?? "Not Selected"}");
        }

        // Both a dismissed sheet (null) and the Cancel label leave the list unchanged.
        if (selectedStrategy == null || selectedStrategy == LocalizationService.GetValue("Common_Cancel"))
        {
            return;
        }

        // The tool status supplies the motor max speed and tool max torque used for defaults, so
        // no step is added without it.
        var currentStatus = _appToolState.CurrentStatus;
        if (currentStatus is null)
        {
            return;
        }

        // Only the step from the returned tuple is used, and the common setting part is discarded.
        var (_, newStep) = strategyMappings[selectedStrategy](currentStatus.MotorMaxSpeed, ToolValueConverter.GetConfigIdFromStartPage(_psetStartPage), currentStatus.ToolMaxTorque);

        // Adding the new step after the selected step (Step Id is not managed here)
        Steps.Insert(selectedIndex + 1, newStep);
    }

    private async Task<bool> SetStepDataToTool()
    {
        var stepParser = new PsetStepParser();
        var settingParser = new CommonSettingParser();
        var isSuccess = false;
        try
        {
            await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Saving")).ConfigureAwait(false);
            // When the count changes, ProgrammedSteps is set one higher than the tightening steps;
            // for example, 3 steps gives NumberOfTighteningSteps 3 and ProgrammedSteps 4.
            if(_commonSetting.NumberOfTighteningSteps != (byte)Steps.Count)
            {
                var newSetting = _commonSetting.DeepCopy();
                newSetting.NumberOfTighteningSteps = (byte)Steps.Count;
                newSetting.ProgrammedSteps = (byte)(newSetting.NumberOfTighteningSteps + 1);
                if (_appToolState is { IsVirtualModeEnabled: true, VirtualMode: not null })
                {
                    _appToolState.VirtualMode.CommonSetting = newSetting;
                    isSuccess = true;
                }
                else
                {
                    // The page id is stamped only on the tool path, because the tool message is
                    // addressed to the pset start page.
                    newSetting.PageId = (ushort)_psetStartPage;
                    var responseSetting = await this.SetToolMessage(settingParser, newSetting, true).ConfigureAwait(false);
                    isSuccess = responseSetting is not null;
                }

                // If the setting write fails, the steps are not written, and the finally block
                // still dismisses the loader.
                if(!isSuccess)
                {
                    return false;
                }
            }

            if (_appToolState is { IsVirtualModeEnabled: true, VirtualMode: not null })
            {
                // Virtual mode replaces the whole stored list with the current steps after
                // renumbering them.
                _appToolState.VirtualMode.Steps.Clear();
                for (var stepIndex = 0; stepIndex < Steps.Count; stepIndex++)
                {
                    // Step ids are 1-based and follow list order: index 0 becomes step 1 on page
                    // _psetStartPage + 1.
                    var stepId = (byte)(stepIndex + 1);
                    var step = Steps[stepIndex];
                    step.StepId = stepId;
                    step.PageId = (ushort)(_psetStartPage + stepId);
                    _appToolState.VirtualMode.Steps.Add(step);
                }
                return true;
            }

            // Steps are sent one at a time in order, and the loop stops at the first null
            // response, so steps already sent before a failure stay written.
            for (var stepIndex = 0; stepIndex < Steps.Count; stepIndex++)
            {
                var stepId = (byte)(stepIndex + 1);
                var step = Steps[stepIndex];
                step.StepId = stepId;
                step.PageId = (ushort)(_psetStartPage + stepId);
                var response = await this.SetToolMessage(stepParser, step, true).ConfigureAwait(false);
                isSuccess = response is not null;
                if (!isSuccess)
                {
                    break;
                }
            }

            return isSuccess;
        }
        finally
        {
            // The loader is dismissed on every exit path, including the early returns and
            // exceptions.
            await AlertService.DismissLoader().ConfigureAwait(false);
        }
    }

    public override void OnApplyQueryAttributes(IDictionary<string, object> query)
    {
        AppLogger.InformationLog("Query attributes received");
        // All three keys must be present; otherwise nothing is loaded and the list stays as it
        // was.
        if (query.ContainsKey("StepId") && query.ContainsKey("PsetSteps") && query.ContainsKey("CommonStepData"))
        {
            _psetStartPage = (int)query["StepId"];
            _commonSetting = (CommonSetting)query["CommonStepData"];
            TorqueUnit = (TorqueUnit)_commonSetting.TorqueDisplayUnit;

            // Each incoming page is cast to PsetStep and appended to the existing collection.
            foreach (var step in (IEnumerable<IToolPage>)query["PsetSteps"])
            {
                Steps.Add((PsetStep)step);
            }
        }
    }
}
