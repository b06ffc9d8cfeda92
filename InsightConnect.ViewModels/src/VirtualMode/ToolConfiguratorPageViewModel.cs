/*
 * Lets the user pick the virtual tool, and for the QX family also the rated torque and tightening
 * system, then writes each choice into the shared IAppToolState. The constructor fills the option
 * lists according to the tool family read from that state, and OnNavigatedTo then preselects the
 * options that match the stored virtual mode. The _isInitialised flag is cleared during that
 * preselection, so the selection commands only update the page. Only later choices are written
 * back and turned into derived status values.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.Common.Observable;
using InsightConnect.DataServices.Converters;
using InsightConnect.DataServices.Helpers;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.UiModels;

namespace InsightConnect.ViewModels.VirtualMode;

public partial class ToolConfiguratorPageViewModel : BasePageViewModel
{
    #region Private Data Members

    private readonly IAppToolState _appToolState;

    /// <summary>
    /// False while IntialiseData restores selections. During that time the command handlers return
    /// early, after any list refresh, instead of writing to the tool state.
    /// </summary>
    private bool _isInitialised;

    #endregion

    public ToolConfiguratorPageViewModel(INavigationService navigationService, ICommunicator communicator, IAlertService alertService, IAppLogger appLogger, ILocalizationService localizationService, IAppToolState appToolState) : base(navigationService, communicator, alertService, appLogger, localizationService)
    {
        _appToolState = appToolState;
        VirtualToolFamily = _appToolState.ToolFamily;

        // Only QX uses torques and systems, and Revolution gets just its tool list. Any other
        // family leaves all three lists null.
        if (VirtualToolFamily == ToolFamily.QX)
        {
            Torques = new ObservableRangeCollection<TitleId>();
            Systems = new ObservableRangeCollection<TitleId>(VirtualModeHelper.GetTighteningSystems(LocalizationService));
            Tools = new ObservableRangeCollection<TitleId>(VirtualModeHelper.GetToolTypes(LocalizationService));
        }
        else
        {
            if (VirtualToolFamily == ToolFamily.Revolution)
            {
                Tools = new ObservableRangeCollection<TitleId>(ToolHelper.GetToolTypes(ToolFamily.Revolution));
            }
        }
    }

    #region Public Properties

    [ObservableProperty] private ToolFamily _virtualToolFamily;

    [ObservableProperty] private TitleId _selectedTool;

    [ObservableProperty] private TitleId _selectedTorque;

    [ObservableProperty] private TitleId _selectedSystem;

    [ObservableProperty] private ObservableCollection<TitleId> _tools;

    [ObservableProperty] private ObservableRangeCollection<TitleId> _torques;

    [ObservableProperty] private ObservableCollection<TitleId> _systems;
    #endregion

    #region Commands

    [RelayCommand]
    private void ToolSelected()
    {
        AppLogger.InformationLog($"Tool selected : {SelectedTool?.Title}");

        // Rated torques depend on the tool, so the list is rebuilt and its first entry selected
        // even during initialisation.
        if (VirtualToolFamily == ToolFamily.QX)
        {
            SetRatedTorques();
        }

        if (!_isInitialised)
        {
            return;
        }

        if (VirtualToolFamily == ToolFamily.QX)
        {
            _appToolState.VirtualMode.ToolType = SelectedTool!;
            SetToolData();
        }
        else if (VirtualToolFamily == ToolFamily.Revolution)
        {
            _appToolState.RtsVirtualMode.ToolType = SelectedTool!;
            var toolInformation = _appToolState.ToolInformation;
            // For Revolution, the model number in the tool information follows the chosen tool's
            // title and is handed back through SetToolInformation.
            toolInformation.ModelNumber = SelectedTool.Title;
            _appToolState.SetToolInformation(toolInformation);
        }
    }

    [RelayCommand]
    private void TorqueSelected()
    {
        if (SelectedTorque != null)
        {
            AppLogger.InformationLog($"Torque selected : {SelectedTorque.Title}");
        }

        if (!_isInitialised)
        {
            return;
        }

        _appToolState.VirtualMode.RatedTorque = SelectedTorque!;
        SetVirtualModeData();
    }

    [RelayCommand]
    private void SystemSelected()
    {
        AppLogger.InformationLog($"Tightening system selected : {SelectedSystem?.Title}");

        if (!_isInitialised)
        {
            return;
        }

        _appToolState.VirtualMode.System = SelectedSystem!;
        SetSystemStateData();
    }
    #endregion

    #region Helpers

    private void SetSystemStateData()
    {
        var currentStatus = _appToolState.CurrentStatus;
        // ETS capability is true only when the chosen system's id equals the virtual ETS system
        // constant.
        currentStatus.IsEtsCapable = SelectedSystem!.Id == ToolConstants.Virtual_EtsSystem;

        _appToolState.SetToolStatus(currentStatus);
    }

    private void SetToolData()
    {
        var currentStatus = _appToolState.CurrentStatus;
        // The tool id is narrowed to ushort for the status record, so only ids up to 65535 keep
        // their value.
        currentStatus.ToolType = (ushort)SelectedTool!.Id;

        _appToolState.SetToolStatus(currentStatus);
    }

    private void SetVirtualModeData()
    {
        byte numberOfPoles;
        uint motorMaxSpeed;

        var currentStatus = _appToolState.CurrentStatus;

        // The 40 V angle tool gets a max speed of 27000 and 4 poles; every other tool gets 20000
        // and 6.
        if (SelectedTool!.Id == ToolConstants.Virtual_40vAngleId)
        {
            motorMaxSpeed = 27000;
            numberOfPoles = 4;
        }
        else
        {
            motorMaxSpeed = 20000;
            numberOfPoles = 6;
        }

        // With no torque selected, the ASC value and max torque keep their previous values, but
        // speed, poles and the reverse-step limit are still updated.
        if (SelectedTorque != null)
        {
            var ascValue = VirtualModeHelper.GetASCValue(SelectedTorque, SelectedTool!);
            _appToolState.FactoryCalibration.AscValue = ascValue;

            currentStatus.ToolMaxTorque = SelectedTorque.Id;
        }

        currentStatus.MotorMaxSpeed = motorMaxSpeed;
        _appToolState.SetToolStatus(currentStatus);

        _appToolState.SetNumberofPoles(numberOfPoles);

        // Uses currentStatus.ToolMaxTorque after it may have been set above, with 120 passed as
        // the percentage argument.
        _appToolState.VirtualMode.ReverseStep.TorqueHightLimit = (float)ToolValueConverter.GetValueInPercent(currentStatus.ToolMaxTorque, 120);
    }

    private void SetRatedTorques()
    {
        ClearAndAddObservableRangeCollection(Torques, VirtualModeHelper.GetRatedTorques(SelectedTool!.Id, LocalizationService));
        // First throws if the helper returns no rated torques for the tool.
        SelectedTorque = Torques.First();
    }
    #endregion

    #region Private Methods

    private void IntialiseData()
    {
        AppLogger.InformationLog($"Initialise data started | Tool family : {VirtualToolFamily}");

        _isInitialised = false;

        if (VirtualToolFamily == ToolFamily.QX)
        {
            // Selections are matched by id against the stored virtual mode; with no match, the
            // selection is left null.
            SelectedTool = Tools.FirstOrDefault(t => t.Id == _appToolState.VirtualMode.ToolType!.Id);
            SelectedSystem = Systems.FirstOrDefault(t => t.Id == _appToolState.VirtualMode.System!.Id);
            SelectedTorque = Torques.FirstOrDefault(t => t.Id == _appToolState.VirtualMode.RatedTorque!.Id);

            // Called directly because the torque command returns early while _isInitialised is
            // false, so the derived status values are pushed here instead.
            SetVirtualModeData();
        }
        else if (VirtualToolFamily == ToolFamily.Revolution)
        {
            SelectedTool = Tools.FirstOrDefault(t => t.Id == _appToolState.RtsVirtualMode.ToolType!.Id);
        }

        _isInitialised = true;

        AppLogger.InformationLog("Initialise data completed");
    }
    #endregion

    #region Overrides

    public override void OnNavigatedTo()
    {
        base.OnNavigatedTo();
        IntialiseData();
    }
    #endregion
}
