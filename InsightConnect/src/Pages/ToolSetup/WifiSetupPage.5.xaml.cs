/*
 * Shows the Wi-Fi setup screen bound to the provider's WifiSetupPageViewModel, starts both
 * password borders at the default text field color, and passes each ComponentControl selection
 * change to the view model's ComponentChangedCommand.
 */
using InsightConnect.Models.UiModels;
using InsightConnect.Pages.Revolution.TorqueEstimator;
using InsightConnect.Services;
using InsightConnect.ViewModels;
using InsightConnect.ViewModels.ToolSetup;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Sentry.Maui.Core;

namespace InsightConnect.Pages.ToolSetup;

/// <summary> Wi-Fi setup page </summary>
public partial class WifiSetupPage : BasePage
{
    /// <inheritdoc />
    public WifiSetupPage(ILogger<CompatibilityCheckPage> logger, ViewModelProvider viewModelProvider, Navigation navigation, Logger systemLogger, ErrorHandler errorHandler) : base(logger, viewModelProvider, navigation, systemLogger, errorHandler)
    {
        InitializeComponent();
        BindingContext = ViewModelProvider.WifiSetupPageViewModel;
        // Subscribed after InitializeComponent, which creates ComponentControl from the markup.
        ComponentControl.SelectedItemPropertyChanged += ComponentControlOnSelectedItemChanged;
        ViewModelProvider.WifiSetupPageViewModel.RouterPasswordBorderColor = ToolCorrectionWidget.DefaultTextFieldColor;
        ViewModelProvider.WifiSetupPageViewModel.WifiNetworkPasswordBorderColor = ToolCorrectionWidget.DefaultTextFieldColor;
    }

    /// <summary>
    /// Async void to match the event signature; the command runs with a null parameter.
    /// </summary>
    private async void ComponentControlOnSelectedItemChanged(object? o, EventArgs e)
    {
        await ViewModelProvider.WifiSetupPageViewModel.ComponentChangedCommand.ExecuteAsync(null);
    }
}
