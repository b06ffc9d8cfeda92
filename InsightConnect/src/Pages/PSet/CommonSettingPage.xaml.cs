/*
 * Builds the parameter-set common settings screen in code rather than from markup.
 * InitializeComponent attaches the view model through the locator, then stacks entries, dropdowns
 * and switches. Their values bind to CommonSettingUiModel paths, their limits bind to the matching
 * range objects, and their IsEnabled follows CanEdit. Labels come from Translate bindings, and
 * styles and templates come from FindResource, which checks the page's resources before the
 * application's.
 */
using InsightConnect.Localization;
using InsightConnect.Services;
using InsightConnect.ViewModels.PSet;
using InsightConnect.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace InsightConnect.Pages.PSet;

public partial class CommonSettingPage : BasePage
{
    /// <summary>
    /// Held as a field because the config entry's visibility binds to this switch's IsToggled, not
    /// to a view-model flag.
    /// </summary>
    private SwitchView autoJumpView;

    #region Constructors

    public CommonSettingPage()
    {
        InitializeComponent();
    }

    #endregion Constructors

    #region Methods

    private void InitializeComponent()
    {
        SetValue(ViewModelLocator.BindingContextProperty, typeof(CommonSettingPageViewModel));
        SetBinding(TitleProperty, Translate("PsetCommonPage_Title"));
        SetValue(ControlTemplateProperty, FindResource("EditIrPageTemplate"));

        var contentLayout = new VerticalStackLayout { Spacing = 15 };

        var tubenutSection = CreateSection("IsTubenutTool", "PsetCommonPage_TubenutMode_Parameters");

        var reverseTargetTorqueEntry = new RangeEntry();
        reverseTargetTorqueEntry.SetBinding(BaseControlView.TitleProperty, Translate("PsetCommonPage_Reverse_Target_Torque"));
        reverseTargetTorqueEntry.SetBinding(IREntryView.PlaceholderProperty, Translate("PsetCommonPage_Reverse_Target_Torque"));
        reverseTargetTorqueEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
        reverseTargetTorqueEntry.SetBinding(IREntryView.ValueProperty, new Binding("CommonSettingUiModel.ReverseTargetTorque.Value"));
        reverseTargetTorqueEntry.SetBinding(RangeEntry.ValidatableObjectProperty, new Binding("CommonSettingUiModel.ReverseTargetTorque"));
        reverseTargetTorqueEntry.SetBinding(RangeEntry.MinValueProperty, new Binding("ReverseTorqueRange.MinValue"));
        reverseTargetTorqueEntry.SetBinding(RangeEntry.MaxValueProperty, new Binding("ReverseTorqueRange.MaxValue"));
        tubenutSection.Children.Add(reverseTargetTorqueEntry);

        var reverseForwardSpeedEntry = new RangeEntry();
        reverseForwardSpeedEntry.SetBinding(BaseControlView.TitleProperty, Translate("PsetCommonPage_Reverse_Forward_Speed"));
        reverseForwardSpeedEntry.SetBinding(IREntryView.PlaceholderProperty, Translate("PsetCommonPage_Reverse_Forward_Speed"));
        reverseForwardSpeedEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
        reverseForwardSpeedEntry.SetBinding(IREntryView.ValueProperty, new Binding("CommonSettingUiModel.ReverseForwardSpeed.Value"));
        reverseForwardSpeedEntry.SetBinding(RangeEntry.ValidatableObjectProperty, new Binding("CommonSettingUiModel.ReverseForwardSpeed"));
        reverseForwardSpeedEntry.SetBinding(RangeEntry.MinValueProperty, new Binding("ReverseForwardSpeedRange.MinValue"));
        reverseForwardSpeedEntry.SetBinding(RangeEntry.MaxValueProperty, new Binding("ReverseForwardSpeedRange.MaxValue"));
        tubenutSection.Children.Add(reverseForwardSpeedEntry);

        contentLayout.Children.Add(tubenutSection);

        var tareCompensationDropdown = new DropdownView();
        tareCompensationDropdown.SetBinding(BaseControlView.TitleProperty, Translate("PsetCommonPage_Tare_Compensation"));
        tareCompensationDropdown.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPrevailingTorque"));
        tareCompensationDropdown.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
        tareCompensationDropdown.SetBinding(DropdownView.ItemsSourceProperty, new Binding("TareCompensations"));
        tareCompensationDropdown.SetBinding(DropdownView.SelectedItemProperty, new Binding("CommonSettingUiModel.TareCompensation"));
        contentLayout.Children.Add(tareCompensationDropdown);

        var etsModeDropdown = new DropdownView();
        etsModeDropdown.SetBinding(BaseControlView.TitleProperty, Translate("ToolUsagePage_EtsMode"));
        etsModeDropdown.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEtsTool"));
        etsModeDropdown.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
        etsModeDropdown.SetBinding(DropdownView.ItemsSourceProperty, new Binding("EtsModes"));
        etsModeDropdown.SetBinding(DropdownView.SelectedItemProperty, new Binding("CommonSettingUiModel.EtsMode"));
        contentLayout.Children.Add(etsModeDropdown);

        var torqueUnitDropdown = new DropdownView();
        torqueUnitDropdown.SetBinding(BaseControlView.TitleProperty, Translate("PsetCommonPage_Torque_Units"));
        torqueUnitDropdown.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
        torqueUnitDropdown.SetBinding(DropdownView.ItemsSourceProperty, new Binding("Units"));
        torqueUnitDropdown.SetBinding(DropdownView.SelectedItemProperty, new Binding("CommonSettingUiModel.TorqueUnit"));
        contentLayout.Children.Add(torqueUnitDropdown);

        var batchCountEntry = new RangeEntry();
        batchCountEntry.SetBinding(BaseControlView.TitleProperty, Translate("PsetCommonPage_Batch_Count"));
        batchCountEntry.SetBinding(IREntryView.PlaceholderProperty, Translate("PsetCommonPage_Batch_Count"));
        batchCountEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
        batchCountEntry.SetBinding(IREntryView.ValueProperty, new Binding("CommonSettingUiModel.BatchCount.Value"));
        batchCountEntry.SetBinding(RangeEntry.ValidatableObjectProperty, new Binding("CommonSettingUiModel.BatchCount"));
        batchCountEntry.SetBinding(RangeEntry.MinValueProperty, new Binding("BatchCountRange.MinValue"));
        batchCountEntry.SetBinding(RangeEntry.MaxValueProperty, new Binding("BatchCountRange.MaxValue"));
        contentLayout.Children.Add(batchCountEntry);

        var batchDecrementSwitch = new SwitchView();
        batchDecrementSwitch.SetBinding(BaseControlView.TitleProperty, Translate("PsetCommonPage_Batch_Decrement"));
        batchDecrementSwitch.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
        batchDecrementSwitch.SetBinding(SwitchView.IsToggledProperty, new Binding("CommonSettingUiModel.IsBatchDecrement"));
        contentLayout.Children.Add(batchDecrementSwitch);

        var cycleDelayEntry = new RangeEntry();
        cycleDelayEntry.SetBinding(BaseControlView.TitleProperty, Translate("PsetCommonPage_Cycle_Delay"));
        cycleDelayEntry.SetBinding(BaseControlView.SubTitleProperty, Translate("Unit_Second"));
        cycleDelayEntry.SetBinding(IREntryView.PlaceholderProperty, Translate("PsetCommonPage_Cycle_Delay"));
        cycleDelayEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
        cycleDelayEntry.SetBinding(RangeEntry.ValidatableObjectProperty, new Binding("CommonSettingUiModel.CycleDelay"));
        cycleDelayEntry.SetBinding(IREntryView.ValueProperty, new Binding("CommonSettingUiModel.CycleDelay.Value"));
        cycleDelayEntry.SetBinding(RangeEntry.MinValueProperty, new Binding("CycleDelayRange.MinValue"));
        cycleDelayEntry.SetBinding(RangeEntry.MaxValueProperty, new Binding("CycleDelayRange.MaxValue"));
        contentLayout.Children.Add(cycleDelayEntry);

        var audibleAlertDropdown = new DropdownView();
        audibleAlertDropdown.SetBinding(BaseControlView.TitleProperty, Translate("PsetCommonPage_Audible_Alert"));
        audibleAlertDropdown.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
        audibleAlertDropdown.SetBinding(DropdownView.ItemsSourceProperty, new Binding("AudibleAlerts"));
        audibleAlertDropdown.SetBinding(DropdownView.SelectedItemProperty, new Binding("CommonSettingUiModel.AudibleAlert"));
        contentLayout.Children.Add(audibleAlertDropdown);

        autoJumpView = new SwitchView();
        autoJumpView.SetBinding(BaseControlView.TitleProperty, Translate("PsetCommonPage_Auto_Jump_Pset"));
        autoJumpView.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
        autoJumpView.SetBinding(SwitchView.IsToggledProperty, new Binding("AutoJumpPset"));
        contentLayout.Children.Add(autoJumpView);

        var configEntry = new RangeEntry();
        configEntry.SetBinding(BaseControlView.TitleProperty, Translate("PsetCommonPage_Config"));
        configEntry.SetBinding(IREntryView.PlaceholderProperty, Translate("PsetCommonPage_Config"));
        configEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsToggled", source: autoJumpView));
        configEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
        configEntry.SetBinding(RangeEntry.ValidatableObjectProperty, new Binding("CommonSettingUiModel.Config"));
        configEntry.SetBinding(IREntryView.ValueProperty, new Binding("CommonSettingUiModel.Config.Value"));
        configEntry.SetBinding(RangeEntry.MinValueProperty, new Binding("ConfigRange.MinValue"));
        configEntry.SetBinding(RangeEntry.MaxValueProperty, new Binding("ConfigRange.MaxValue"));
        contentLayout.Children.Add(configEntry);

        var controllerSection = CreateSection("CanShowControllerParameters", "PsetCommonPage_Controller_Parameters");

        var assemblyCompleteSwitch = new SwitchView();
        assemblyCompleteSwitch.SetBinding(BaseControlView.TitleProperty, Translate("PsetCommonPage_Assembly_Complete"));
        assemblyCompleteSwitch.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
        assemblyCompleteSwitch.SetBinding(SwitchView.IsToggledProperty, new Binding("CommonSettingUiModel.IsAssemblyComplete"));
        controllerSection.Children.Add(assemblyCompleteSwitch);

        var resetConfigEntry = new RangeEntry();
        resetConfigEntry.SetBinding(BaseControlView.TitleProperty, Translate("PsetCommonPage_Reset_Config_To"));
        resetConfigEntry.SetBinding(IREntryView.PlaceholderProperty, Translate("PsetCommonPage_Reset_Config_To"));
        resetConfigEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
        resetConfigEntry.SetBinding(RangeEntry.ValidatableObjectProperty, new Binding("CommonSettingUiModel.ResetConfigTo"));
        resetConfigEntry.SetBinding(IREntryView.ValueProperty, new Binding("CommonSettingUiModel.ResetConfigTo.Value"));
        resetConfigEntry.SetBinding(RangeEntry.MinValueProperty, new Binding("ResetConfigRange.MinValue"));
        resetConfigEntry.SetBinding(RangeEntry.MaxValueProperty, new Binding("ResetConfigRange.MaxValue"));
        controllerSection.Children.Add(resetConfigEntry);

        var socketSelectionEntry = new RangeEntry();
        socketSelectionEntry.SetBinding(BaseControlView.TitleProperty, Translate("PsetCommonPage_Socket_Selection"));
        socketSelectionEntry.SetBinding(IREntryView.PlaceholderProperty, Translate("PsetCommonPage_Socket_Selection"));
        socketSelectionEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
        socketSelectionEntry.SetBinding(RangeEntry.ValidatableObjectProperty, new Binding("CommonSettingUiModel.SocketSelection"));
        socketSelectionEntry.SetBinding(IREntryView.ValueProperty, new Binding("CommonSettingUiModel.SocketSelection.Value"));
        socketSelectionEntry.SetBinding(RangeEntry.MinValueProperty, new Binding("SocketSelectionRange.MinValue"));
        socketSelectionEntry.SetBinding(RangeEntry.MaxValueProperty, new Binding("SocketSelectionRange.MaxValue"));
        controllerSection.Children.Add(socketSelectionEntry);

        contentLayout.Children.Add(controllerSection);

        var plausibilitySection = CreateSection("CanDisplayCurrentPlausibility", "PsetCommonPage_Current_Plausibility");

        var plausibilitySwitch = new SwitchView();
        plausibilitySwitch.SetBinding(BaseControlView.TitleProperty, Translate("PsetCommonPage_Current_Plausibility"));
        plausibilitySwitch.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
        plausibilitySwitch.SetBinding(SwitchView.IsToggledProperty, new Binding("CommonSettingUiModel.IsCPEnabled"));
        plausibilitySection.Children.Add(plausibilitySwitch);

        var highLimitEntry = new RangeEntry();
        highLimitEntry.SetBinding(BaseControlView.TitleProperty, Translate("PsetCommonPage_Current_Plausibility_High_Limit"));
        highLimitEntry.SetBinding(IREntryView.PlaceholderProperty, Translate("PsetCommonPage_Current_Plausibility_High_Limit"));
        highLimitEntry.SetValue(BaseControlView.SubTitleProperty, "%");
        highLimitEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
        highLimitEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("CommonSettingUiModel.IsCPEnabled"));
        highLimitEntry.SetBinding(RangeEntry.ValidatableObjectProperty, new Binding("CommonSettingUiModel.CPHighLimit"));
        highLimitEntry.SetBinding(IREntryView.ValueProperty, new Binding("CommonSettingUiModel.CPHighLimit.Value"));
        highLimitEntry.SetBinding(RangeEntry.MinValueProperty, new Binding("CurrentPlausibilityRange.MinValue"));
        highLimitEntry.SetBinding(RangeEntry.MaxValueProperty, new Binding("CurrentPlausibilityRange.MaxValue"));
        plausibilitySection.Children.Add(highLimitEntry);

        var lowLimitEntry = new RangeEntry();
        lowLimitEntry.SetBinding(BaseControlView.TitleProperty, Translate("PsetCommonPage_Current_Plausibility_Low_Limit"));
        lowLimitEntry.SetBinding(IREntryView.PlaceholderProperty, Translate("PsetCommonPage_Current_Plausibility_Low_Limit"));
        lowLimitEntry.SetValue(BaseControlView.SubTitleProperty, "%");
        lowLimitEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
        lowLimitEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("CommonSettingUiModel.IsCPEnabled"));
        lowLimitEntry.SetBinding(RangeEntry.ValidatableObjectProperty, new Binding("CommonSettingUiModel.CPLowLimit"));
        lowLimitEntry.SetBinding(IREntryView.ValueProperty, new Binding("CommonSettingUiModel.CPLowLimit.Value"));
        lowLimitEntry.SetBinding(RangeEntry.MinValueProperty, new Binding("CurrentPlausibilityRange.MinValue"));
        lowLimitEntry.SetBinding(RangeEntry.MaxValueProperty, new Binding("CurrentPlausibilityRange.MaxValue"));
        plausibilitySection.Children.Add(lowLimitEntry);

        contentLayout.Children.Add(plausibilitySection);

        Content = new ScrollView { Content = contentLayout };
    }

    /// <summary>
    /// The whole section hides when the view-model property at visibilityPath is false, and callers
    /// add their rows after the title label.
    /// </summary>
    private VerticalStackLayout CreateSection(string visibilityPath, string titleKey)
    {
        var section = new VerticalStackLayout
        {
            Spacing = 15,
            Padding = new Thickness(30, 0, 10, 10)
        };
        section.SetBinding(VisualElement.IsVisibleProperty, new Binding(visibilityPath));
        section.SetValue(VisualElement.BackgroundColorProperty, FindResource("SubHeaderBackground"));

        var titleLabel = new Label();
        titleLabel.SetBinding(Label.TextProperty, Translate(titleKey));
        titleLabel.SetValue(VisualElement.StyleProperty, FindResource("RegularTitleLabelStyle"));
        // The negative left margin pulls the title back across the section's 30-unit left padding,
        // so child rows appear indented under it.
        titleLabel.Margin = new Thickness(-20, 10, 0, 0);
        section.Children.Add(titleLabel);

        return section;
    }

    private object FindResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;

        // Falls back to the application-wide dictionary when the page has no entry for the key.
        // Indexing that dictionary with a missing key throws, and with no current application the
        // result is null.
        return Application.Current?.Resources[key];
    }

    private static BindingBase Translate(string key)
    {
        // ProvideValue is given no service provider, so the extension has to build its binding
        // from Text alone.
        return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);
    }

    #endregion Methods
}
