/*
 * Connects the page's bindable properties to ReverseParameterPageViewModel through typed bindings.
 * The angle low limit and the high torque limit each get a current value, a validation source, and
 * a minimum and maximum from their view-model range, while both share the edit and visibility
 * flags.
 */
using InsightConnect.ViewModels.PSet;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace InsightConnect.Pages.PSet;

/// <summary>
/// Reverse parameter page.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ReverseParameterPage : BasePage
{
    private void InitializeBindings()
    {
        // Static typed lambdas resolve the binding path without reflection, so the page's binding
        // context must be a ReverseParameterPageViewModel for values to flow.
        this.SetBinding(CanEditProperty, static (ReverseParameterPageViewModel source) => source.CanEdit);
        this.SetBinding(CanShowReverseParameterProperty, static (ReverseParameterPageViewModel source) => source.CanShowReverseParameter);
        this.SetBinding(AngleLowLimitProperty, static (ReverseParameterPageViewModel source) => source.StepUiModel.AngleLowLimit.Value);
        // Binds the whole AngleLowLimit object rather than its Value, so the validation property
        // receives the full model.
        this.SetBinding(AngleLowLimitValidationProperty, static (ReverseParameterPageViewModel source) => source.StepUiModel.AngleLowLimit);
        this.SetBinding(AngleLowLimitRangeProperty, static (ReverseParameterPageViewModel source) => source.AngleLowRange.MinValue);
        this.SetBinding(AngleLowLimitMaxProperty, static (ReverseParameterPageViewModel source) => source.AngleLowRange.MaxValue);
        // Only the angle low limit has a change command bound; no torque counterpart is set here.
        this.SetBinding(ValueChangedProperty, static (ReverseParameterPageViewModel source) => source.AngleLowLimitChangedCommand);
        this.SetBinding(TorqueUnitProperty, static (ReverseParameterPageViewModel source) => source.TorqueUnit);
        // These reuse CanEdit and CanShowReverseParameter, so both editors enable and show
        // together.
        this.SetBinding(HighTorqueCanEditProperty, static (ReverseParameterPageViewModel source) => source.CanEdit);
        this.SetBinding(HighTorqueCanShowProperty, static (ReverseParameterPageViewModel source) => source.CanShowReverseParameter);
        this.SetBinding(HighTorqueLimitProperty, static (ReverseParameterPageViewModel source) => source.StepUiModel.TorqueHightLimit.Value);
        this.SetBinding(HighTorqueLimitValidationProperty, static (ReverseParameterPageViewModel source) => source.StepUiModel.TorqueHightLimit);
        this.SetBinding(HighTorqueLimitRangeProperty, static (ReverseParameterPageViewModel source) => source.TorqueHighRange.MinValue);
        this.SetBinding(HighTorqueLimitMaxProperty, static (ReverseParameterPageViewModel source) => source.TorqueHighRange.MaxValue);
    }
}
