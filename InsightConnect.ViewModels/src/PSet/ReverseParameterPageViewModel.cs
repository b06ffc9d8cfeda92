/*
 * A step screen that lets the user turn the reverse function on or off and, when it is on, edit
 * its parameters through the base step logic. On load, the toggle mirrors the tool's common
 * setting. Saving compares the toggle with that setting and writes only a change, either to the
 * virtual-mode copy or to the tool as a deep-copied common setting. It then hands parameter saving
 * to the base class when reverse is on.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using InsightConnect.Common.Constants;
using InsightConnect.DataServices.Parsers.QX.Pset;
using InsightConnect.Common.Enums;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.PageParsers.QX.Pset;
using InsightConnect.Models.UiModels;

namespace InsightConnect.ViewModels.PSet;

/// @file
/// @brief Reverse Function Parameter Selection Screen
public partial class ReverseParameterPageViewModel : BaseStepViewModel
{
    #region >>-------------- Observable Property ----------------<<
    /// <summary>
    /// Bound toggle; when it is false, field validation is skipped and the base parameter save
    /// never runs.
    /// </summary>
    [ObservableProperty]
    private bool _canShowReverseParameter;

    #endregion

    #region >>-------------- Construction / Unloading / IDispose ----------------<<

    /// <summary>
    /// Initializes a new instance of the <see cref="ReverseParameterPageViewModel"/> class.
    /// </summary>
    public ReverseParameterPageViewModel(INavigationService navigationService,
        Interfaces.Communications.ICommunicator communicator, IAlertService alertService,
        Common.Logger.IAppLogger appLogger, ILocalizationService localizationService,
        IAppToolState appToolState)
        : base(navigationService, communicator, alertService, appLogger, localizationService, appToolState)
    {
    }

    #endregion

    #region >>-------------- Virtual Functions ----------------<<

    protected override void OnDataInitialised()
    {
        base.OnDataInitialised();
        // Seeds the toggle from the tool's current reverse state.
        CanShowReverseParameter = CommonSetting.IsReverseEnabled;
    }

    protected override bool AreFieldsValid()
    {
        // A disabled reverse function has no fields to check, so validation passes.
        return !CanShowReverseParameter || base.AreFieldsValid();
    }

    protected override async Task<bool> SaveDataToTool()
    {
        // Both off means nothing changed and nothing needs saving, so this counts as success.
        if (!CommonSetting.IsReverseEnabled && !CanShowReverseParameter)
        {
            AppLogger.InformationLog("Reverse state is same as previous state i.e disabled, not saving data");
            return true;
        }

        bool isReverseUpdated = false;
        if (CommonSetting.IsReverseEnabled != CanShowReverseParameter)
        {
            if (AppToolState.IsVirtualModeEnabled)
            {
                // Only the local virtual state is changed; if either object is null, the
                // assignment is skipped but the update is still counted.
                AppToolState.VirtualMode?.CommonSetting?.IsReverseEnabled = CanShowReverseParameter;
                isReverseUpdated = true;
            }
            else
            {
                AppLogger.InformationLog("Reverse state changed, saving common setting");
                // A copy keeps CommonSetting unchanged until the tool accepts the write; a null
                // result returns false.
                var updatedCommonSetting = CommonSetting.DeepCopy();
                updatedCommonSetting.IsReverseEnabled = CanShowReverseParameter;
                // The offset of this step from ReverseStepId; for example, StepId equal to
                // ReverseStepId + 2 gives 2.
                updatedCommonSetting.PageId = (ushort)(StepId - ToolConstants.ReverseStepId);
                var setCommonSettingAsyncResult = await SetToolMessage<CommonSetting>(
                        new CommonSettingParser(), updatedCommonSetting, true).ConfigureAwait(false);
                if (setCommonSettingAsyncResult is null)
                {
                    return false;
                }

                isReverseUpdated = true;
            }
        }

        if (CanShowReverseParameter)
        {
            return await base.SaveDataToTool().ConfigureAwait(false);
        }

        // Reached only when reverse was just switched off, so the change has been stored and this
        // is true.
        return isReverseUpdated;
    }
    #endregion
}
