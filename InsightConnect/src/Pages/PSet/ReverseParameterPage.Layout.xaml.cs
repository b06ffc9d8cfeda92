/*
 * Builds the reverse-parameter form in code, and every field except the switch hides when
 * CanShowReverseParameter is false.
 */
using InsightConnect.Converters;
using InsightConnect.Localization;
using InsightConnect.Services;
using InsightConnect.ViewModels.PSet;
using InsightConnect.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
namespace InsightConnect.Pages.PSet;

public partial class ReverseParameterPage : BasePage {

    private void InitializeComponent() {
        static BindingBase Translate(string key) =>
            ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);

        var speedPercentToRpmConverter = new SpeedPercentToRpmConverter();
        Resources = new ResourceDictionary();
        Resources["SpeedPercentToRpmConverter"] = speedPercentToRpmConverter;
        SetValue(ViewModelLocator.BindingContextProperty, typeof(ReverseParameterPageViewModel));

        SetBinding(Page.TitleProperty, Translate("ReverseParameterPage_Title"));
        SetValue(TemplatedPage.ControlTemplateProperty, Application.Current.Resources["EditIrPageTemplate"]);

        var layout = new VerticalStackLayout { Spacing = 15d };

        var reverseSwitch = new SwitchView();
        reverseSwitch.SetBinding(BaseControlView.TitleProperty, Translate("ReverseParameterPage_Reverse"));
        reverseSwitch.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
        reverseSwitch.SetBinding(SwitchView.IsToggledProperty, new Binding("CanShowReverseParameter"));
        layout.Children.Add(reverseSwitch);

        var reverseSpeedEntry = new RangeEntry();
        reverseSpeedEntry.SetBinding(BaseControlView.TitleProperty, Translate("ReverseParameterPage_Reverse_Speed"));
        reverseSpeedEntry.SetBinding(IREntryView.PlaceholderProperty, Translate("ReverseParameterPage_Reverse_Speed"));
        reverseSpeedEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
        reverseSpeedEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanShowReverseParameter"));
        reverseSpeedEntry.SetBinding(IREntryView.ValueProperty, new Binding("StepUiModel.FreeSpeed.Value"));
        reverseSpeedEntry.SetBinding(BaseControlView.SubTitleProperty, new Binding("StepUiModel.FreeSpeed.Value", converter: speedPercentToRpmConverter));
        reverseSpeedEntry.SetBinding(RangeEntry.ValidatableObjectProperty, new Binding("StepUiModel.FreeSpeed"));
        reverseSpeedEntry.SetBinding(RangeEntry.MinValueProperty, new Binding("FreeSpeedRange.MinValue"));
        reverseSpeedEntry.SetBinding(RangeEntry.MaxValueProperty, new Binding("FreeSpeedRange.MaxValue"));
        reverseSpeedEntry.SetBinding(RangeEntry.TextChangedCommandProperty, new Binding("FreeSpeedChangedCommand"));
        layout.Children.Add(reverseSpeedEntry);

        var directionDropdown = new DropdownView();
        directionDropdown.SetBinding(BaseControlView.TitleProperty, Translate("StepPage_Direction"));
        directionDropdown.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanShowReverseParameter"));
        directionDropdown.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
        directionDropdown.SetBinding(DropdownView.ItemsSourceProperty, new Binding("Directions"));
        directionDropdown.SetBinding(DropdownView.SelectedItemProperty, new Binding("StepUiModel.Direction"));
        layout.Children.Add(directionDropdown);

        var targetAngleEntry = new RangeEntry();
        targetAngleEntry.SetBinding(BaseControlView.TitleProperty, Translate("StepPage_Target_Angle"));
        targetAngleEntry.SetBinding(IREntryView.PlaceholderProperty, Translate("StepPage_Target_Angle"));
        targetAngleEntry.SetValue(BaseControlView.SubTitleProperty, "°");
        targetAngleEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
        targetAngleEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanShowReverseParameter"));
        targetAngleEntry.SetBinding(IREntryView.ValueProperty, new Binding("StepUiModel.Target.Value"));
        targetAngleEntry.SetBinding(RangeEntry.ValidatableObjectProperty, new Binding("StepUiModel.Target"));
        targetAngleEntry.SetBinding(RangeEntry.MinValueProperty, new Binding("TargetRange.MinValue"));
        targetAngleEntry.SetBinding(RangeEntry.MaxValueProperty, new Binding("TargetRange.MaxValue"));
        targetAngleEntry.SetBinding(RangeEntry.TextChangedCommandProperty, new Binding("TargetChangedCommand"));
        layout.Children.Add(targetAngleEntry);

        var angleHighEntry = new RangeEntry();
        angleHighEntry.SetBinding(BaseControlView.TitleProperty, Translate("StepPage_Angle_Hight"));
        angleHighEntry.SetBinding(IREntryView.PlaceholderProperty, Translate("StepPage_Angle_Hight"));
        angleHighEntry.SetValue(BaseControlView.SubTitleProperty, "°");
        angleHighEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
        angleHighEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanShowReverseParameter"));
        angleHighEntry.SetBinding(IREntryView.ValueProperty, new Binding("StepUiModel.AngleHightLimit.Value"));
        angleHighEntry.SetBinding(RangeEntry.ValidatableObjectProperty, new Binding("StepUiModel.AngleHightLimit"));
        angleHighEntry.SetBinding(RangeEntry.MinValueProperty, new Binding("AngleHighRange.MinValue"));
        angleHighEntry.SetBinding(RangeEntry.MaxValueProperty, new Binding("AngleHighRange.MaxValue"));
        angleHighEntry.SetBinding(RangeEntry.TextChangedCommandProperty, new Binding("AngleHighLimitChangedCommand"));
        layout.Children.Add(angleHighEntry);

        var angleLowEntry = new RangeEntry();
        angleLowEntry.SetBinding(BaseControlView.TitleProperty, Translate("StepPage_Angle_Low"));
        angleLowEntry.SetBinding(IREntryView.PlaceholderProperty, Translate("StepPage_Angle_Low"));
        angleLowEntry.SetValue(BaseControlView.SubTitleProperty, "°");
        angleLowEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
        angleLowEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanShowReverseParameter"));
        angleLowEntry.SetBinding(IREntryView.ValueProperty, new Binding("StepUiModel.AngleLowLimit.Value"));
        angleLowEntry.SetBinding(RangeEntry.ValidatableObjectProperty, new Binding("StepUiModel.AngleLowLimit"));
        angleLowEntry.SetBinding(RangeEntry.MinValueProperty, new Binding("AngleLowRange.MinValue"));
        angleLowEntry.SetBinding(RangeEntry.MaxValueProperty, new Binding("AngleLowRange.MaxValue"));
        angleLowEntry.SetBinding(RangeEntry.TextChangedCommandProperty, new Binding("AngleLowLimitChangedCommand"));
        layout.Children.Add(angleLowEntry);

        var torqueHighEntry = new RangeEntry();
        torqueHighEntry.SetBinding(BaseControlView.TitleProperty, Translate("StepPage_Torque_Hight"));
        torqueHighEntry.SetBinding(IREntryView.PlaceholderProperty, Translate("StepPage_Torque_Hight"));
        torqueHighEntry.SetBinding(BaseControlView.SubTitleProperty, new Binding("TorqueUnit"));
        torqueHighEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
        torqueHighEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanShowReverseParameter"));
        torqueHighEntry.SetBinding(IREntryView.ValueProperty, new Binding("StepUiModel.TorqueHightLimit.Value"));
        torqueHighEntry.SetBinding(RangeEntry.ValidatableObjectProperty, new Binding("StepUiModel.TorqueHightLimit"));
        torqueHighEntry.SetBinding(RangeEntry.MinValueProperty, new Binding("TorqueHighRange.MinValue"));
        torqueHighEntry.SetBinding(RangeEntry.MaxValueProperty, new Binding("TorqueHighRange.MaxValue"));
        torqueHighEntry.SetBinding(RangeEntry.TextChangedCommandProperty, new Binding("TorqueHighLimitChangedCommand"));
        layout.Children.Add(torqueHighEntry);

        var torqueLowEntry = new RangeEntry();
        torqueLowEntry.SetBinding(BaseControlView.TitleProperty, Translate("StepPage_Torque_Low"));
        torqueLowEntry.SetBinding(IREntryView.PlaceholderProperty, Translate("StepPage_Torque_Low"));
        torqueLowEntry.SetBinding(BaseControlView.SubTitleProperty, new Binding("TorqueUnit"));
        torqueLowEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
        torqueLowEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanShowReverseParameter"));
        torqueLowEntry.SetBinding(IREntryView.ValueProperty, new Binding("StepUiModel.TorqueLowLimit.Value"));
        torqueLowEntry.SetBinding(RangeEntry.ValidatableObjectProperty, new Binding("StepUiModel.TorqueLowLimit"));
        torqueLowEntry.SetBinding(RangeEntry.MinValueProperty, new Binding("TorqueLowRange.MinValue"));
        torqueLowEntry.SetBinding(RangeEntry.MaxValueProperty, new Binding("TorqueLowRange.MaxValue"));
        torqueLowEntry.SetBinding(RangeEntry.TextChangedCommandProperty, new Binding("TorqueLowLimitChangedCommand"));
        layout.Children.Add(torqueLowEntry);

        var torqueThresholdEntry = new RangeEntry();
        torqueThresholdEntry.SetBinding(BaseControlView.TitleProperty, Translate("StepPage_Torque_Threshold"));
        torqueThresholdEntry.SetBinding(IREntryView.PlaceholderProperty, Translate("StepPage_Torque_Threshold"));
        torqueThresholdEntry.SetBinding(BaseControlView.SubTitleProperty, new Binding("TorqueUnit"));
        torqueThresholdEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
        torqueThresholdEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanShowReverseParameter"));
        torqueThresholdEntry.SetBinding(IREntryView.ValueProperty, new Binding("StepUiModel.TorqueThreshold.Value"));
        torqueThresholdEntry.SetBinding(RangeEntry.ValidatableObjectProperty, new Binding("StepUiModel.TorqueThreshold"));
        torqueThresholdEntry.SetBinding(RangeEntry.MinValueProperty, new Binding("ThresholdRange.MinValue"));
        torqueThresholdEntry.SetBinding(RangeEntry.MaxValueProperty, new Binding("ThresholdRange.MaxValue"));
        torqueThresholdEntry.SetBinding(RangeEntry.TextChangedCommandProperty, new Binding("ThresholdChangedCommand"));
        layout.Children.Add(torqueThresholdEntry);

        var accelerationEntry = new RangeEntry();
        accelerationEntry.SetBinding(BaseControlView.TitleProperty, Translate("StepPage_Acceleration"));
        accelerationEntry.SetBinding(IREntryView.PlaceholderProperty, Translate("StepPage_Acceleration"));
        accelerationEntry.SetValue(BaseControlView.SubTitleProperty, "%");
        accelerationEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
        accelerationEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanShowReverseParameter"));
        accelerationEntry.SetBinding(IREntryView.ValueProperty, new Binding("StepUiModel.Acceleration.Value"));
        accelerationEntry.SetBinding(RangeEntry.ValidatableObjectProperty, new Binding("StepUiModel.Acceleration"));
        accelerationEntry.SetBinding(RangeEntry.MinValueProperty, new Binding("AccelerationRange.MinValue"));
        accelerationEntry.SetBinding(RangeEntry.MaxValueProperty, new Binding("AccelerationRange.MaxValue"));
        layout.Children.Add(accelerationEntry);

        var shiftDownPointEntry = new RangeEntry();
        shiftDownPointEntry.SetBinding(BaseControlView.TitleProperty, Translate("StepPage_Shift_Down_Point"));
        shiftDownPointEntry.SetBinding(IREntryView.PlaceholderProperty, Translate("StepPage_Shift_Down_Point"));
        shiftDownPointEntry.SetBinding(BaseControlView.SubTitleProperty, new Binding("TorqueUnit"));
        shiftDownPointEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
        shiftDownPointEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanShowReverseParameter"));
        shiftDownPointEntry.SetBinding(IREntryView.ValueProperty, new Binding("StepUiModel.ShiftDownPoint.Value"));
        shiftDownPointEntry.SetBinding(RangeEntry.ValidatableObjectProperty, new Binding("StepUiModel.ShiftDownPoint"));
        shiftDownPointEntry.SetBinding(RangeEntry.MinValueProperty, new Binding("SdPointRange.MinValue"));
        shiftDownPointEntry.SetBinding(RangeEntry.MaxValueProperty, new Binding("SdPointRange.MaxValue"));
        shiftDownPointEntry.SetBinding(RangeEntry.TextChangedCommandProperty, new Binding("ShiftDownPointChangedCommand"));
        layout.Children.Add(shiftDownPointEntry);

        var stepTimeoutEntry = new RangeEntry();
        stepTimeoutEntry.SetBinding(BaseControlView.TitleProperty, Translate("StepPage_Step_Timeout"));
        stepTimeoutEntry.SetBinding(IREntryView.PlaceholderProperty, Translate("StepPage_Step_Timeout"));
        stepTimeoutEntry.SetBinding(BaseControlView.SubTitleProperty, Translate("Unit_Second"));
        stepTimeoutEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
        stepTimeoutEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanShowReverseParameter"));
        stepTimeoutEntry.SetBinding(IREntryView.ValueProperty, new Binding("StepUiModel.StepTimeOut.Value"));
        stepTimeoutEntry.SetBinding(RangeEntry.ValidatableObjectProperty, new Binding("StepUiModel.StepTimeOut"));
        stepTimeoutEntry.SetBinding(RangeEntry.MinValueProperty, new Binding("TimeoutRange.MinValue"));
        stepTimeoutEntry.SetBinding(RangeEntry.MaxValueProperty, new Binding("TimeoutRange.MaxValue"));
        layout.Children.Add(stepTimeoutEntry);

        var shiftDownSpeedEntry = new RangeEntry();
        shiftDownSpeedEntry.SetBinding(BaseControlView.TitleProperty, Translate("StepPage_Shift_Down_Speed"));
        shiftDownSpeedEntry.SetBinding(IREntryView.PlaceholderProperty, Translate("StepPage_Shift_Down_Speed"));
        shiftDownSpeedEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
        shiftDownSpeedEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanShowReverseParameter"));
        shiftDownSpeedEntry.SetBinding(IREntryView.ValueProperty, new Binding("StepUiModel.ShiftDownSpeed.Value"));
        shiftDownSpeedEntry.SetBinding(BaseControlView.SubTitleProperty, new Binding("StepUiModel.ShiftDownSpeed.Value", converter: speedPercentToRpmConverter));
        shiftDownSpeedEntry.SetBinding(RangeEntry.ValidatableObjectProperty, new Binding("StepUiModel.ShiftDownSpeed"));
        shiftDownSpeedEntry.SetBinding(RangeEntry.MinValueProperty, new Binding("SdSpeedRange.MinValue"));
        shiftDownSpeedEntry.SetBinding(RangeEntry.MaxValueProperty, new Binding("SdSpeedRange.MaxValue"));
        layout.Children.Add(shiftDownSpeedEntry);

        var scrollView = new ScrollView { Content = layout };
        SetValue(ContentPage.ContentProperty, scrollView);
    }
}
