/*
 * Saves the page's Wi-Fi connection choices when the page is left: it reads the current area's
 * local tool setting for the current user, overwrites its Wi-Fi fields from the view model, and
 * stores it back. The constructor creates the view model and shows a loading indicator.
 */
using CommunityToolkit.Maui.Core.Extensions;
using InsightConnect.Common.Extensions;
using InsightConnect.DataServices;
using InsightConnect.Localization;
using InsightConnect.Utils;
using InsightConnect.ViewModels;
using InsightConnect.ViewModels.ToolSetup;
using SwipeView = Microsoft.Maui.Controls.SwipeView;
using InsightConnect.Communications;

namespace InsightConnect.Pages.ToolSetup;

public partial class WifiSetupPage: BasePage
{
    public WifiSetupPage() : base(new WifiSetupPageViewModel())
    {
        LoadingIndicator = LoadingUtils.ShowLoadingIndicator(LocalizationResourceHelper.GetString("Loading_Data"));
    }

    #region Ui Event Handlers

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        // If the binding context is anything other than this view model, nothing is saved.
        if (BindingContext is not WifiSetupPageViewModel viewModel) return;

        // With no stored setting for this area and user, the page's edits are dropped.
        var pazToolSetting = InsightApp.AreaServices.PazToolSettingBll.GetLocalPazToolSetting(InsightApp.CurrentArea.ID, InsightApp.CurrentUser);
        if (pazToolSetting != null)
        {
            // The stored connect type follows the page's client or server choice.
            pazToolSetting.WifiSetting.ConnectType = viewModel.IsToolClient ? ConnectType.Client : ConnectType.Server;
            if (viewModel.IsToolClient)
            {
                // Values are trimmed, so " 8080 " is stored as "8080". Validity flags and error
                // messages are copied unchanged.
                pazToolSetting.WifiSetting.DeviceIp.Value = viewModel.WifiSetting.DeviceIp.Value.Trim();
                pazToolSetting.WifiSetting.ToolPort.Value = viewModel.WifiSetting.ToolPort.Value.Trim();
                pazToolSetting.WifiSetting.DeviceIp.IsValid = viewModel.WifiSetting.DeviceIp.IsValid;
                pazToolSetting.WifiSetting.ToolPort.IsValid = viewModel.WifiSetting.ToolPort.IsValid;
                pazToolSetting.WifiSetting.DeviceIp.ErrorMessage = viewModel.WifiSetting.DeviceIp.ErrorMessage;
                pazToolSetting.WifiSetting.ToolPort.ErrorMessage = viewModel.WifiSetting.ToolPort.ErrorMessage;
                pazToolSetting.WifiSetting.IsSearchToolCompleted = true;
            }
            else
            {
                // In server mode only the server port is written. The stored device IP and tool
                // port keep their earlier values.
                pazToolSetting.WifiSetting.ServerPort.Value = viewModel.WifiSetting.ServerPort.Value.Trim();
                pazToolSetting.WifiSetting.ServerPort.IsValid = viewModel.WifiSetting.ServerPort.IsValid;
                pazToolSetting.WifiSetting.ServerPort.ErrorMessage = viewModel.WifiSetting.ServerPort.ErrorMessage;
                pazToolSetting.WifiSetting.IsSearchToolCompleted = true;
            }

            // Writes the changed setting back for the current user.
            InsightApp.AreaServices.PazToolSettingBll.UpdateLocalPazToolSetting(InsightApp.CurrentUser,
                pazToolSetting);
        }
    }
    #endregion

}
