/*
 * Hosts the step editing page and supplies typed bindings from its controls to a
 * StepPageViewModel. The constructor loads the page's XAML and makes the injected view model the
 * binding context, so the factory bindings, which set no source of their own, resolve against that
 * view model. Timeout and acceleration each get five bindings: the entered text, the whole
 * validatable object, the range minimum and maximum, and the shared CanEdit flag.
 */
namespace InsightConnect.Pages.PSet;

using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;
using Models.UiModels;
using ViewModels.PSet;

public partial class StepPage : BasePage
{
    public StepPage(StepPageViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }

    internal static BindingBase TimeoutValueBinding() =>
        BindingBase.Create<StepPageViewModel, string>(static source => source.StepUiModel.StepTimeOut.Value);

    /// <summary>
    /// Binds the ValidatableObject itself rather than its Value, so the control receives the
    /// wrapper and not only its text.
    /// </summary>
    internal static BindingBase TimeoutValidationBinding() =>
        BindingBase.Create<StepPageViewModel, ValidatableObject<string>>(static source => source.StepUiModel.StepTimeOut);

    internal static BindingBase TimeoutMinBinding() =>
        BindingBase.Create<StepPageViewModel, double>(static source => source.TimeoutRange.MinValue);

    internal static BindingBase TimeoutMaxBinding() =>
        BindingBase.Create<StepPageViewModel, double>(static source => source.TimeoutRange.MaxValue);

    /// <summary>
    /// Reads the same CanEdit as AccelerationCanEditBinding, so one flag governs both fields.
    /// </summary>
    internal static BindingBase TimeoutCanEditBinding() =>
        BindingBase.Create<StepPageViewModel, bool>(static source => source.CanEdit);

    internal static BindingBase AccelerationValueBinding() =>
        BindingBase.Create<StepPageViewModel, string>(static source => source.StepUiModel.Acceleration.Value);

    internal static BindingBase AccelerationValidationBinding() =>
        BindingBase.Create<StepPageViewModel, ValidatableObject<string>>(static source => source.StepUiModel.Acceleration);

    internal static BindingBase AccelerationMinBinding() =>
        BindingBase.Create<StepPageViewModel, double>(static source => source.AccelerationRange.MinValue);

    internal static BindingBase AccelerationMaxBinding() =>
        BindingBase.Create<StepPageViewModel, double>(static source => source.AccelerationRange.MaxValue);

    internal static BindingBase AccelerationCanEditBinding() =>
        BindingBase.Create<StepPageViewModel, bool>(static source => source.CanEdit);

    /// <summary>
    /// Supplies the list of choices, while DirectionBinding carries the selected TitleId stored on
    /// the step model.
    /// </summary>
    internal static BindingBase DirectionsBinding() =>
        BindingBase.Create<StepPageViewModel, ObservableCollection<TitleId>>(static source => source.Directions);

    internal static BindingBase DirectionBinding() =>
        BindingBase.Create<StepPageViewModel, TitleId>(static source => source.StepUiModel.Direction);
}
