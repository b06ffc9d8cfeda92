using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Logger;
using InsightConnect.Common.Utils;
using InsightConnect.DataServices.Parsers.Base;
using InsightConnect.DataServices.Parsers.QX;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.Revolution;

namespace InsightConnect.ViewModels.Helpers;

/// <summary>
/// Tool reads and writes shared by several view models. The reads store what they get in the tool
/// state, so callers may read it from there afterwards.
/// </summary>
public static class ViewModelHelper
{
    private const ToolMessageOption _defaultOptions = ToolMessageOption.CanLogPacket | ToolMessageOption.CanDoRetry;

    /// <summary>
    /// Reads the QX current status page (page 0) and stores it; null when the read fails.
    /// </summary>
    public static async Task<CurrentStatus?> GetCurrentStatus(this BasePageViewModel viewModel, IAppToolState appToolState, IAppLogger appLogger,
        int dataSentTimeIntervalInMiliSeconds = 1000, ToolMessageOption toolMessageOption = _defaultOptions)
    {
        var currentStatus = await viewModel.SetToolMessage(new CurrentStatusParser(), new CurrentStatus(null) { PageId = ToolConstants.Page_0 },
            false, dataSentTimeIntervalInMiliSeconds, 3, toolMessageOption).ConfigureAwait(false);
        appLogger.InformationLog($"Current status fetch {(currentStatus is null ? "failed" : "success")}");

        if (currentStatus is not null)
            appToolState.SetToolStatus(currentStatus);

        return currentStatus;
    }

    /// <summary>
    /// Reads the live state of an RTS tool; null when the read fails.
    /// </summary>
    public static async Task<ToolDynamicInfo?> GetToolDynamicInfo(BasePageViewModel viewModel, IAppToolState appToolState, IAppLogger appLogger,
        int dataSentTimeIntervalInMiliSeconds = 1000, ToolMessageOption toolMessageOption = _defaultOptions)
    {
        var toolDynamicInfo = await viewModel.SetToolMessage(new ToolDynamicInfoParser(), null, false, dataSentTimeIntervalInMiliSeconds, 3,
            toolMessageOption).ConfigureAwait(false);
        appLogger.InformationLog($"Tool dynamic info fetch {(toolDynamicInfo is null ? "failed" : "success")}");

        if (toolDynamicInfo is not null)
            appToolState.SetToolDynamicInfo(toolDynamicInfo);

        return toolDynamicInfo;
    }

    /// <summary>
    /// Makes a QX pset the active one with the Configuration command. A tool whose psets are chosen
    /// externally is not changed.
    /// </summary>
    public static async Task<bool> SetPsetActive(this BasePageViewModel viewModel, int psetNumber, IAlertService alertService,
        IAppToolState appToolState, IAppLogger appLogger, ILocalizationService localizationService)
    {
        if (appToolState.GeneralSetting?.ConfigSelectionType == PsetMode.External)
            return await ShowPsetModeError(alertService, appLogger, localizationService).ConfigureAwait(false);

        var command = new QXBaseCommandPage { Command = (byte)SpecificCommand.Configuration, Data = (ushort)psetNumber };
        var isSuccess = await viewModel.SetToolMessage(new QxBaseCommandParser(), command, true).ConfigureAwait(false) is not null;

        // The status counts psets from zero, the pset number from one.
        if (isSuccess && appToolState.CurrentStatus is { } currentStatus)
            currentStatus.ActivePset = (byte)(psetNumber - 1);

        return await ShowSetActiveResult(isSuccess, psetNumber, alertService, appLogger, localizationService).ConfigureAwait(false);
    }

    /// <summary>
    /// Makes an RTS pset the active one with the Configuration MC command. A tool whose psets are
    /// chosen externally is not changed.
    /// </summary>
    public static async Task<bool> SetRtsPsetActive(this BasePageViewModel viewModel, byte psetNumber, IAlertService alertService,
        IAppToolState appToolState, IAppLogger appLogger, ILocalizationService localizationService)
    {
        if (appToolState.RtsToolSetting?.ConfigSelectionMode == (byte)PsetMode.External)
            return await ShowPsetModeError(alertService, appLogger, localizationService).ConfigureAwait(false);

        var command = new McCommand { Command = SpecificCommand.Configuration, Data = psetNumber };
        var response = await viewModel.SetToolMessage(new McCommandParser(ToolFamily.Revolution), command, true).ConfigureAwait(false);

        return await ShowSetActiveResult(response is { IsSuccess: true }, psetNumber, alertService, appLogger, localizationService).ConfigureAwait(false);
    }

    /// <summary>
    /// Model prefix, serial prefix and the local time, from the pages of the tool's family; empty
    /// when they are missing.
    /// </summary>
    public static string GetDefaultToolFileName(in IAppToolState appToolState) => appToolState.ToolFamily switch
    {
        ToolFamily.Revolution => ToolUtil.GetDefaultToolFileName(appToolState.ToolInformation?.ModelNumber, appToolState.ToolInformation?.SerialNumber),
        ToolFamily.ClutchTool => ToolUtil.GetDefaultToolFileName(appToolState.ClutchToolInformation?.ModelNumber, appToolState.ClutchToolInformation?.SerialNumber),
        _ => ToolUtil.GetDefaultToolFileName(appToolState.FactoryA?.ModelNumber, appToolState.FactoryA?.ToolSerialNumber)
    };

    /// <summary>
    /// Pads the content with zero bytes up to a whole number of pages.
    /// </summary>
    public static byte[] GetContentWithModZero(in byte[] content, in int pageDataSize)
    {
        var remainder = content.Length % pageDataSize;
        if (remainder == 0)
            return content;

        var paddedContent = new byte[content.Length + pageDataSize - remainder];
        content.CopyTo(paddedContent, 0);
        return paddedContent;
    }

    /// <summary>
    /// Writes the QX general setting with no idle timeout, so the tool stays awake during a long
    /// transfer.
    /// </summary>
    public static async Task<bool> SetToolAlive(BasePageViewModel viewModel, GeneralSetting generalSetting, ushort generalSettingStartPage, IAppLogger appLogger)
    {
        generalSetting.PageId = generalSettingStartPage;
        generalSetting.IdleTimeout = 0;

        var isSuccess = await viewModel.SetToolMessage(new GeneralSettingParser(), generalSetting, true).ConfigureAwait(false) is not null;
        appLogger.InformationLog($"Set QX tool alive {(isSuccess ? "success" : "failed")}");
        return isSuccess;
    }

    /// <summary>
    /// Writes the RTS tool setting with no sleep time, so the tool stays awake during a long
    /// transfer.
    /// </summary>
    public static async Task<bool> SetRtsToolAlive(BasePageViewModel viewModel, RtsToolSetting rtsToolSetting, IAppLogger appLogger)
    {
        rtsToolSetting.SleepTime = 0;

        var response = await viewModel.SetToolMessage<BaseRtsSetResponse>(new RtsToolSettingParser(), rtsToolSetting, true).ConfigureAwait(false);
        appLogger.InformationLog($"Set RTS tool alive {(response is { IsSuccess: true } ? "success" : "failed")}");
        return response is { IsSuccess: true };
    }

    private static async Task<bool> ShowPsetModeError(IAlertService alertService, IAppLogger appLogger, ILocalizationService localizationService)
    {
        appLogger.InformationLog("Set pset active refused: pset selection mode is external");
        await alertService.DisplayAlert(localizationService.GetValue(LocalizationKeys.Common_Alert_Title_Error),
            localizationService.GetValue(LocalizationKeys.Error_PsetMode_Description),
            localizationService.GetValue(LocalizationKeys.Common_Alert_OK)).ConfigureAwait(false);
        return false;
    }

    private static async Task<bool> ShowSetActiveResult(bool isSuccess, int psetNumber, IAlertService alertService, IAppLogger appLogger,
        ILocalizationService localizationService)
    {
        appLogger.InformationLog($"Set pset {psetNumber} active {(isSuccess ? "success" : "failed")}");
        await alertService.DisplayToast(localizationService.GetValue(isSuccess ? LocalizationKeys.Common_SaveToolData_Success
            : LocalizationKeys.Common_SaveToolData_Failed)).ConfigureAwait(false);
        return isSuccess;
    }
}
