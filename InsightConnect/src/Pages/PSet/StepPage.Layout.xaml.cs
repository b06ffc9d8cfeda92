/*
 * Builds the step editing page in code, with no XAML, binding each control to paths on the view
 * model. The page first stores a speed converter and a reusable angle-limit template in its own
 * resources, then builds a strategy dropdown, a target entry and a limits stack. The angle limits
 * are placed either before or after the torque limits, depending on CanShowTorqueLimitFirst.
 */
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using InsightConnect;
using InsightConnect.Common.Enums;
using InsightConnect.Converters;
using InsightConnect.Localization;
using InsightConnect.Services;
using InsightConnect.ViewModels.PSet;
using InsightConnect.Views;

namespace InsightConnect.Pages.PSet
{
    public partial class StepPage : BasePage
    {
        /// <summary>
        /// Resources are registered first because the later FindResource calls for the template
        /// would otherwise throw.
        /// </summary>
        private void InitializeComponent()
        {
            this.Resources ??= new ResourceDictionary();
            this.Resources["SpeedPercentToRpmConverter"] = new SpeedPercentToRpmConverter();
            this.Resources["AngleLimitControlTemplate"] = new ControlTemplate(() =>
            {
                var angleLimits = new VerticalStackLayout { Spacing = 15.0 };

                var angleHighInput = new RangeEntry();
                angleHighInput.SetBinding(BaseControlView.TitleProperty, Translate("StepPage_Angle_Hight"));
                angleHighInput.SetBinding(IREntryView.PlaceholderProperty, Translate("StepPage_Angle_Hight"));
                angleHighInput.SetValue(BaseControlView.SubTitleProperty, "°");
                BindRangeEntry(angleHighInput, "StepUiModel.AngleHightLimit", "AngleHighRange", "AngleHighLimitChangedCommand");
                angleLimits.Children.Add(angleHighInput);

                var angleLowInput = new RangeEntry();
                angleLowInput.SetBinding(BaseControlView.TitleProperty, Translate("StepPage_Angle_Low"));
                angleLowInput.SetBinding(IREntryView.PlaceholderProperty, Translate("StepPage_Angle_Low"));
                angleLowInput.SetValue(BaseControlView.SubTitleProperty, "°");
                BindRangeEntry(angleLowInput, "StepUiModel.AngleLowLimit", "AngleLowRange", "AngleLowLimitChangedCommand");
                angleLimits.Children.Add(angleLowInput);

                return angleLimits;
            });

            this.SetValue(ViewModelLocator.BindingContextProperty, typeof(StepPageViewModel));
            this.SetBinding(Page.TitleProperty, new Binding("Title"));
            this.SetValue(TemplatedPage.ControlTemplateProperty, FindResource("EditIrPageTemplate"));

            var scrollView = new ScrollView();
            var stepLayout = new VerticalStackLayout { Spacing = 15.0 };
            var limitsLayout = new VerticalStackLayout { Spacing = 15.0 };

            var strategies = new DropdownView();
            strategies.SetBinding(BaseControlView.TitleProperty, Translate("StepPage_Strategy"));
            strategies.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
            strategies.SetBinding(DropdownView.ItemsSourceProperty, new Binding("Strategies"));
            strategies.SetBinding(DropdownView.SelectedItemProperty, new Binding("StepUiModel.Strategy.Value"));
            strategies.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanShowStrategy"));
            strategies.SetBinding(DropdownView.SelectedItemChangedCommandProperty, new Binding("StrategyChangedCommand"));
            strategies.SetBinding(DropdownView.ErrorMessageProperty, new Binding("StepUiModel.Strategy.ErrorMessage"));
            strategies.SetBinding(DropdownView.IsValidProperty, new Binding("StepUiModel.Strategy.IsValid"));
            stepLayout.Children.Add(strategies);

            var targetRangeInput = new RangeEntry();
            targetRangeInput.SetBinding(BaseControlView.TitleProperty, new Binding("TargetTitle"));
            targetRangeInput.SetBinding(IREntryView.PlaceholderProperty, Translate("StepPage_Target"));
            BindRangeEntry(targetRangeInput, "StepUiModel.Target", "TargetRange", "TargetChangedCommand");
            stepLayout.Children.Add(targetRangeInput);

            var hideForAngleTrigger = new DataTrigger(typeof(VerticalStackLayout)) { Binding = new Binding("StepStrategy"), Value = Strategy.Angle };
            hideForAngleTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            limitsLayout.Triggers.Add(hideForAngleTrigger);

            var angleLimitsBeforeTorque = new ContentView();
            angleLimitsBeforeTorque.SetValue(TemplatedView.ControlTemplateProperty, FindResource("AngleLimitControlTemplate"));
            angleLimitsBeforeTorque.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanShowTorqueLimitFirst", converter: (IValueConverter)FindResource("InvertedBoolConverter")));
            limitsLayout.Children.Add(angleLimitsBeforeTorque);

            var torqueHighInput = new RangeEntry();
            torqueHighInput.SetBinding(BaseControlView.TitleProperty, Translate("StepPage_Torque_Hight"));
            torqueHighInput.SetBinding(IREntryView.PlaceholderProperty, Translate("StepPage_Torque_Hight"));
            torqueHighInput.SetBinding(BaseControlView.SubTitleProperty, new Binding("TorqueUnit"));
            BindRangeEntry(torqueHighInput, "StepUiModel.TorqueHightLimit", "TorqueHighRange", "TorqueHighLimitChangedCommand");
            limitsLayout.Children.Add(torqueHighInput);

            var torqueLowInput = new RangeEntry();
            torqueLowInput.SetBinding(BaseControlView.TitleProperty, Translate("StepPage_Torque_Low"));
            torqueLowInput.SetBinding(IREntryView.PlaceholderProperty, Translate("StepPage_Torque_Low"));
            torqueLowInput.SetBinding(BaseControlView.SubTitleProperty, new Binding("TorqueUnit"));
            BindRangeEntry(torqueLowInput, "StepUiModel.TorqueLowLimit", "TorqueLowRange", "TorqueLowLimitChangedCommand");
            limitsLayout.Children.Add(torqueLowInput);

            var angleLimitsAfterTorque = new ContentView();
            angleLimitsAfterTorque.SetValue(TemplatedView.ControlTemplateProperty, FindResource("AngleLimitControlTemplate"));
            angleLimitsAfterTorque.SetValue(VisualElement.IsVisibleProperty, false);
            var showAngleLimitsAfterTorqueTrigger = new MultiTrigger(typeof(ContentView));
            showAngleLimitsAfterTorqueTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("CanShowAngleLimit"), Value = "True" });
            showAngleLimitsAfterTorqueTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("CanShowTorqueLimitFirst"), Value = "True" });
            showAngleLimitsAfterTorqueTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            angleLimitsAfterTorque.Triggers.Add(showAngleLimitsAfterTorqueTrigger);
            limitsLayout.Children.Add(angleLimitsAfterTorque);

            var freeSpeedInput = new RangeEntry();
            freeSpeedInput.SetBinding(BaseControlView.TitleProperty, Translate("StepPage_Free_Speed"));
            freeSpeedInput.SetBinding(IREntryView.PlaceholderProperty, Translate("StepPage_Free_Speed"));
            freeSpeedInput.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
            freeSpeedInput.SetBinding(IREntryView.ValueProperty, new Binding("StepUiModel.FreeSpeed.Value"));
            freeSpeedInput.SetBinding(BaseControlView.SubTitleProperty, new Binding("StepUiModel.FreeSpeed.Value", converter: (IValueConverter)FindResource("SpeedPercentToRpmConverter")));
            freeSpeedInput.SetBinding(RangeEntry.ValidatableObjectProperty, new Binding("StepUiModel.FreeSpeed"));
            freeSpeedInput.SetBinding(RangeEntry.MinValueProperty, new Binding("FreeSpeedRange.MinValue"));
            freeSpeedInput.SetBinding(RangeEntry.MaxValueProperty, new Binding("FreeSpeedRange.MaxValue"));
            freeSpeedInput.SetBinding(RangeEntry.TextChangedCommandProperty, new Binding("FreeSpeedChangedCommand"));
            var disableForPrevailingStep2Trigger = new DataTrigger(typeof(RangeEntry)) { Binding = new Binding("IsPrevailingStep2"), Value = "True" };
            disableForPrevailingStep2Trigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
            freeSpeedInput.Triggers.Add(disableForPrevailingStep2Trigger);
            limitsLayout.Children.Add(freeSpeedInput);

            var shiftDownSpeedInput = new RangeEntry();
            shiftDownSpeedInput.SetBinding(BaseControlView.TitleProperty, Translate("StepPage_Shift_Down_Speed"));
            shiftDownSpeedInput.SetBinding(IREntryView.PlaceholderProperty, Translate("StepPage_Shift_Down_Speed"));
            shiftDownSpeedInput.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
            shiftDownSpeedInput.SetBinding(IREntryView.ValueProperty, new Binding("StepUiModel.ShiftDownSpeed.Value"));
            shiftDownSpeedInput.SetBinding(BaseControlView.SubTitleProperty, new Binding("StepUiModel.ShiftDownSpeed.Value", converter: (IValueConverter)FindResource("SpeedPercentToRpmConverter")));
            shiftDownSpeedInput.SetBinding(RangeEntry.ValidatableObjectProperty, new Binding("StepUiModel.ShiftDownSpeed"));
            shiftDownSpeedInput.SetBinding(RangeEntry.MinValueProperty, new Binding("SdSpeedRange.MinValue"));
            shiftDownSpeedInput.SetBinding(RangeEntry.MaxValueProperty, new Binding("SdSpeedRange.MaxValue"));
            limitsLayout.Children.Add(shiftDownSpeedInput);

            var shiftDownPointInput = new RangeEntry();
            shiftDownPointInput.SetBinding(BaseControlView.TitleProperty, Translate("StepPage_Shift_Down_Point"));
            shiftDownPointInput.SetBinding(IREntryView.PlaceholderProperty, Translate("StepPage_Shift_Down_Point"));
            shiftDownPointInput.SetBinding(BaseControlView.SubTitleProperty, new Binding("TorqueUnit"));
            BindRangeEntry(shiftDownPointInput, "StepUiModel.ShiftDownPoint", "SdPointRange", "ShiftDownPointChangedCommand");
            limitsLayout.Children.Add(shiftDownPointInput);

            var torqueThresholdInput = new RangeEntry();
            torqueThresholdInput.SetBinding(BaseControlView.TitleProperty, Translate("StepPage_Torque_Threshold"));
            torqueThresholdInput.SetBinding(IREntryView.PlaceholderProperty, Translate("StepPage_Torque_Threshold"));
            torqueThresholdInput.SetBinding(BaseControlView.SubTitleProperty, new Binding("TorqueUnit"));
            BindRangeEntry(torqueThresholdInput, "StepUiModel.TorqueThreshold", "ThresholdRange", "ThresholdChangedCommand");
            var prevailingSnugTitleTrigger = new DataTrigger(typeof(RangeEntry)) { Binding = new Binding("IsPrevailingStep1"), Value = "True" };
            prevailingSnugTitleTrigger.Setters.Add(new Setter { Property = BaseControlView.TitleProperty, Value = Translate("StepPage_Prevailing_Snug_Torque") });
            torqueThresholdInput.Triggers.Add(prevailingSnugTitleTrigger);
            limitsLayout.Children.Add(torqueThresholdInput);

            var timeoutInput = new RangeEntry();
            timeoutInput.SetBinding(BaseControlView.TitleProperty, Translate("StepPage_Step_Timeout"));
            timeoutInput.SetBinding(IREntryView.PlaceholderProperty, Translate("StepPage_Step_Timeout"));
            timeoutInput.SetBinding(BaseControlView.SubTitleProperty, Translate("Unit_Second"));
            BindRangeEntry(timeoutInput, "StepUiModel.StepTimeOut", "TimeoutRange", null);
            limitsLayout.Children.Add(timeoutInput);

            var accelerationInput = new RangeEntry();
            accelerationInput.SetBinding(BaseControlView.TitleProperty, Translate("StepPage_Acceleration"));
            accelerationInput.SetBinding(IREntryView.PlaceholderProperty, Translate("StepPage_Acceleration"));
            accelerationInput.SetValue(BaseControlView.SubTitleProperty, "%");
            BindRangeEntry(accelerationInput, "StepUiModel.Acceleration", "AccelerationRange", null);
            limitsLayout.Children.Add(accelerationInput);

            var direction = new DropdownView();
            direction.SetBinding(BaseControlView.TitleProperty, Translate("StepPage_Direction"));
            direction.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
            direction.SetBinding(DropdownView.ItemsSourceProperty, new Binding("Directions"));
            direction.SetBinding(DropdownView.SelectedItemProperty, new Binding("StepUiModel.Direction"));
            limitsLayout.Children.Add(direction);

            stepLayout.Children.Add(limitsLayout);
            scrollView.Content = stepLayout;
            this.SetValue(ContentPage.ContentProperty, scrollView);
        }

        private static BindingBase Translate(string key)
        {
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        /// <summary>
        /// For example, "StepUiModel.Target" with "TargetRange" binds "StepUiModel.Target.Value"
        /// and "TargetRange.MinValue"; a null command leaves text changes unbound.
        /// </summary>
        private static void BindRangeEntry(RangeEntry entry, string fieldPath, string rangeName, string changedCommand)
        {
            entry.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
            entry.SetBinding(IREntryView.ValueProperty, new Binding(fieldPath + ".Value"));
            entry.SetBinding(RangeEntry.ValidatableObjectProperty, new Binding(fieldPath));
            entry.SetBinding(RangeEntry.MinValueProperty, new Binding(rangeName + ".MinValue"));
            entry.SetBinding(RangeEntry.MaxValueProperty, new Binding(rangeName + ".MaxValue"));
            if (changedCommand != null)
            {
                entry.SetBinding(RangeEntry.TextChangedCommandProperty, new Binding(changedCommand));
            }
        }

        /// <summary>
        /// Page resources win over application resources; a key missing from both throws.
        /// </summary>
        private object FindResource(string key)
        {
            if (this.Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            var applicationResources = Microsoft.Maui.Controls.Application.Current?.Resources;
            if (applicationResources != null && applicationResources.TryGetValue(key, out value))
            {
                return value;
            }

            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
