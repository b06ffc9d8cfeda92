/*
 * Builds the common-setting section of this partial page in code: a numeric cycle-delay entry, an
 * audible-alert picker, an auto-jump switch and a numeric config entry, stacked vertically. Every
 * binding is a compiled lambda on CommonSettingPageViewModel, resolved through the page's
 * BindingContext. The constructor puts the section in CommonSettingContainer, and the Loaded
 * handler then sets the play button's enabled state from the alert list.
 */
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Core.Extensions;
using InsightConnect.Models.UiModels;
using InsightConnect.ViewModels.PSet;
using InsightConnect.Views;
using Microsoft.Maui.Controls;

namespace InsightConnect.Pages.PSet;

public partial class CommonSettingPage : BasePage
{
    private bool _isCommonSettingProgramChanged;
    private List<TitleId> _originalSelectedAudibleAlerts = [];

    /// <summary>
    /// A direct cast, so a BindingContext of another type throws InvalidCastException, and a null
    /// context makes the Loaded handler fail on its first member access.
    /// </summary>
    CommonSettingPageViewModel ViewModel => (CommonSettingPageViewModel)BindingContext;

    public CommonSettingPage()
    {
        InitializeComponent();
        // Runs after InitializeComponent because CommonSettingContainer only exists once the XAML
        // has loaded.
        CommonSettingContainer.Content = CreateCommonSettingSection();
        Loaded += CommonSettingPage_Loaded;
    }

    private void CommonSettingPage_Loaded(object? sender, EventArgs e)
    {
        // Playing needs more than one alert: a null list or a single alert leaves the button
        // disabled, while two alerts enable it.
        AudibleAlertPlayButton.IsEnabled = ViewModel.AudibleAlerts != null && ViewModel.AudibleAlerts.Count > 1;
    }

    private View CreateCommonSettingSection()
    {
        var cycleDelayValidation = new ContentView();
        // Its binding context becomes the CycleDelay model, not the view model, so any bindings
        // inside it resolve against that model.
        cycleDelayValidation.SetBinding(BindingContextProperty, static (CommonSettingPageViewModel vm) => vm.CommonSettingUiModel.CycleDelay);

        var cycleDelayRange = new NumericValidationBehavior();
        // The limits come from CycleDelayRange through bindings, so a change there updates the
        // validation.
        cycleDelayRange.SetBinding(NumericValidationBehavior.MinimumValueProperty, static (CommonSettingPageViewModel vm) => vm.CycleDelayRange.MinValue);
        cycleDelayRange.SetBinding(NumericValidationBehavior.MaximumValueProperty, static (CommonSettingPageViewModel vm) => vm.CycleDelayRange.MaxValue);

        var cycleDelayEntry = new Entry { Keyboard = Keyboard.Numeric };
        cycleDelayEntry.SetBinding(Entry.TextProperty, static (CommonSettingPageViewModel vm) => vm.CommonSettingUiModel.CycleDelay.Value);
        cycleDelayEntry.Behaviors.Add(cycleDelayRange);
        cycleDelayEntry.SetBinding(IsEnabledProperty, static (CommonSettingPageViewModel vm) => vm.CanEdit);

        var audibleAlertPicker = new Picker();
        audibleAlertPicker.SetBinding(Picker.ItemsSourceProperty, static (CommonSettingPageViewModel vm) => vm.AudibleAlerts);
        audibleAlertPicker.SetBinding(Picker.SelectedItemProperty, static (CommonSettingPageViewModel vm) => vm.CommonSettingUiModel.AudibleAlert);
        audibleAlertPicker.SetBinding(IsEnabledProperty, static (CommonSettingPageViewModel vm) => vm.CanEdit);

        var autoJumpSwitch = new SwitchView();
        autoJumpSwitch.SetBinding(SwitchView.IsToggledProperty, static (CommonSettingPageViewModel vm) => vm.AutoJumpPset);

        var configValidation = new ContentView();
        // Visibility follows the switch itself through source, so turning it off hides the config
        // entry inside this container.
        configValidation.SetBinding(IsVisibleProperty, static (SwitchView view) => view.IsToggled, source: autoJumpSwitch);
        // Editing is gated on this container rather than on configEntry, unlike cycleDelayEntry.
        configValidation.SetBinding(IsEnabledProperty, static (CommonSettingPageViewModel vm) => vm.CanEdit);

        var configErrors = new ContentView();
        configErrors.SetBinding(BindingContextProperty, static (CommonSettingPageViewModel vm) => vm.CommonSettingUiModel.Config);

        var configRange = new NumericValidationBehavior();
        configRange.SetBinding(NumericValidationBehavior.MinimumValueProperty, static (CommonSettingPageViewModel vm) => vm.ConfigRange.MinValue);
        configRange.SetBinding(NumericValidationBehavior.MaximumValueProperty, static (CommonSettingPageViewModel vm) => vm.ConfigRange.MaxValue);

        var configEntry = new Entry { Keyboard = Keyboard.Numeric };
        configEntry.SetBinding(Entry.TextProperty, static (CommonSettingPageViewModel vm) => vm.CommonSettingUiModel.Config.Value);
        configEntry.Behaviors.Add(configRange);
        configValidation.Content = configEntry;

        // Each validation or error view is placed directly above the control it belongs to.
        return new VerticalStackLayout
        {
            Children =
            {
                cycleDelayValidation,
                cycleDelayEntry,
                audibleAlertPicker,
                autoJumpSwitch,
                configErrors,
                configValidation
            }
        };
    }
}
