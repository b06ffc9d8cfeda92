/*
 * Builds the torque-estimator step page, which edits the upper and lower angle limits. The
 * constructor gets the view model from the app's service container and hands it to the base page
 * with a header. It then adds a stack of two range entries. Every entry property is set by a
 * binding path rather than a fixed value, except the title and placeholder, which come from
 * translation bindings.
 */
using CommunityToolkit.Maui.Views;
using InsightConnect.Localization;
using InsightConnect.ViewModels;
using InsightConnect.ViewModels.Revolution;
using InsightConnect.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace InsightConnect.Pages.PSet
{
    public partial class StepPage : BasePage
    {
        public StepPage()
        {
            // GetService returns null when the type is not registered, so the page depends on that
            // registration.
            var viewModel = IPlatformApplication.Current.Services.GetService<TorqueEstimatorPsetViewModel>();
            AddView(viewModel, AddHeaderView());

            var vs = CreateStepContent();

            AddContent(vs);
        }

        private static VerticalStackLayout CreateStepContent()
        {
            // The title and placeholder share one translation key. The value binding targets the
            // limit's Value, while the validatable binding targets the limit object itself.
            var angleHighEntry = new RangeEntry()
            {
                SubTitle = "°",
            };
            angleHighEntry.SetBinding(BaseControlView.TitleProperty, Translate("StepPage_Angle_Hight"));
            angleHighEntry.SetBinding(IREntryView.PlaceholderProperty, Translate("StepPage_Angle_Hight"));
            // The entry is editable only while CanEdit is true.
            angleHighEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
            angleHighEntry.SetBinding(IREntryView.ValueProperty, new Binding("StepUiModel.AngleHightLimit.Value"));
            angleHighEntry.SetBinding(RangeEntry.ValidatableObjectProperty, new Binding("StepUiModel.AngleHightLimit"));
            // Min and max come from a range object separate from the limit, so the allowed bounds
            // can change apart from the value.
            angleHighEntry.SetBinding(RangeEntry.MinValueProperty, new Binding("AngleHighRange.MinValue"));
            angleHighEntry.SetBinding(RangeEntry.MaxValueProperty, new Binding("AngleHighRange.MaxValue"));
            angleHighEntry.SetBinding(RangeEntry.TextChangedCommandProperty, new Binding("AngleHighLimitChangedCommand"));

            // Mirrors the high entry but uses the low-limit paths and command.
            var angleLowEntry = new RangeEntry()
            {
                SubTitle = "°",
            };
            angleLowEntry.SetBinding(BaseControlView.TitleProperty, Translate("StepPage_Angle_Low"));
            angleLowEntry.SetBinding(IREntryView.PlaceholderProperty, Translate("StepPage_Angle_Low"));
            angleLowEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanEdit"));
            angleLowEntry.SetBinding(IREntryView.ValueProperty, new Binding("StepUiModel.AngleLowLimit.Value"));
            angleLowEntry.SetBinding(RangeEntry.ValidatableObjectProperty, new Binding("StepUiModel.AngleLowLimit"));
            angleLowEntry.SetBinding(RangeEntry.MinValueProperty, new Binding("AngleLowRange.MinValue"));
            angleLowEntry.SetBinding(RangeEntry.MaxValueProperty, new Binding("AngleLowRange.MaxValue"));
            angleLowEntry.SetBinding(RangeEntry.TextChangedCommandProperty, new Binding("AngleLowLimitChangedCommand"));

            // Places the high limit above the low limit, 15 units apart.
            var vs = new VerticalStackLayout()
            {
                Spacing = 15,
                Children =
                {
                    angleHighEntry,
                    angleLowEntry,
                }
            };

            return vs;
        }

        private static BindingBase Translate(string key)
        {
            var translate = new TranslateExtension() { Text = key };
            // Casts to the generic markup interface to get a BindingBase in code, passing a null
            // service provider.
            return ((IMarkupExtension<BindingBase>)translate).ProvideValue(null);
        }
    }
}
