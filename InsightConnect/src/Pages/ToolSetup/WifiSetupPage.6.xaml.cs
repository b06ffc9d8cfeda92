/*
 * Builds the Wi-Fi tool-connection controls in code and binds each one to WifiSetupPageViewModel
 * through typed binding expressions. The constructor subscribes the page to MessageProtocol
 * messages on the injected messenger, then calls InitializeComponent. CreateToolConnectionSection
 * puts together three blocks: a user-key block shown when IsEapVisible is true, a tool picker, and
 * a server-IP block shown when IsToolClient is true. CanEdit enables or disables every input.
 */
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Mvvm.Messaging;
using InsightConnect.Core.Models.Messaging;
using InsightConnect.Models.Settings;
using InsightConnect.Models.ToolSetup;
using InsightConnect.Resources.Localization;
using InsightConnect.ViewModels.ToolSetup;
using Microsoft.Maui.Controls;

namespace InsightConnect.Pages.ToolSetup;

public partial class WifiSetupPage : BasePage
{
    private readonly IMessenger _messenger;

    public WifiSetupPage(WifiSetupPageViewModel vm, IMessenger messenger)
        : base(vm)
    {
        _messenger = messenger;
        // The page itself is the recipient, so the messenger delivers each MessageProtocol sent to
        // MessageCallback for as long as this registration lasts.
        _messenger.Register<MessageProtocol>(this, MessageCallback);

        InitializeComponent();
    }

    private View CreateToolConnectionSection()
    {
        // The two error labels share one converter instance, which flips IsValid so that a label
        // shows only while its field is invalid.
        var invertedBoolConverter = new InvertedBoolConverter();

        var userKeyEntry = new Entry();
        // TwoWay writes what the user types straight into UserKey.Value, and that property feeds
        // ErrorMessage and IsValid below.
        userKeyEntry.SetBinding(Entry.TextProperty, static (WifiSetupPageViewModel vm) => vm.WifiSetting.UserKey.Value, BindingMode.TwoWay);
        userKeyEntry.SetBinding(IsEnabledProperty, static (WifiSetupPageViewModel vm) => vm.CanEdit);

        var userKeyError = new Label();
        userKeyError.SetBinding(Label.TextProperty, static (WifiSetupPageViewModel vm) => vm.WifiSetting.UserKey.ErrorMessage);
        userKeyError.SetBinding(IsVisibleProperty, static (WifiSetupPageViewModel vm) => vm.WifiSetting.UserKey.IsValid, converter: invertedBoolConverter);

        var eapSection = new VerticalStackLayout { userKeyEntry, userKeyError };
        eapSection.SetBinding(IsVisibleProperty, static (WifiSetupPageViewModel vm) => vm.IsEapVisible);

        var toolPicker = new Picker();
        toolPicker.SetBinding(Picker.ItemsSourceProperty, static (WifiSetupPageViewModel vm) => vm.Tools);
        toolPicker.SetBinding(Picker.SelectedItemProperty, static (WifiSetupPageViewModel vm) => vm.WifiSetting.MakeToolAs, BindingMode.TwoWay);
        toolPicker.SetBinding(IsEnabledProperty, static (WifiSetupPageViewModel vm) => vm.CanEdit);

        // Each time the selected index changes, MakeToolAsChangedCommand runs.
        var toolSelectionBehavior = new EventToCommandBehavior { EventName = nameof(Picker.SelectedIndexChanged) };
        toolSelectionBehavior.SetBinding(EventToCommandBehavior.CommandProperty, static (WifiSetupPageViewModel vm) => vm.MakeToolAsChangedCommand);
        // Binding to the picker as its source gives the command the newly selected item rather
        // than a value from the view model.
        toolSelectionBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, static (Picker picker) => picker.SelectedItem, source: toolPicker);
        toolPicker.Behaviors.Add(toolSelectionBehavior);

        var serverIpTitle = new Label();
        serverIpTitle.SetBinding(Label.TextProperty, static (WifiSetupPageViewModel vm) => vm.DeviceIpAddressTitle);

        var serverIpEntry = new Entry();
        // Like the key entry and picker, this entry is bound to CanEdit.
        serverIpEntry.SetBinding(Entry.TextProperty, static (WifiSetupPageViewModel vm) => vm.WifiSetting.ServerIp.Value, BindingMode.TwoWay);
        serverIpEntry.SetBinding(IsEnabledProperty, static (WifiSetupPageViewModel vm) => vm.CanEdit);

        var serverIpError = new Label();
        serverIpError.SetBinding(Label.TextProperty, static (WifiSetupPageViewModel vm) => vm.WifiSetting.ServerIp.ErrorMessage);
        serverIpError.SetBinding(IsVisibleProperty, static (WifiSetupPageViewModel vm) => vm.WifiSetting.ServerIp.IsValid, converter: invertedBoolConverter);

        var serverSection = new VerticalStackLayout { serverIpTitle, serverIpEntry, serverIpError };
        serverSection.SetBinding(IsVisibleProperty, static (WifiSetupPageViewModel vm) => vm.IsToolClient);

        // The children stack top to bottom, and a hidden block leaves no space.
        return new VerticalStackLayout { eapSection, toolPicker, serverSection };
    }
}
