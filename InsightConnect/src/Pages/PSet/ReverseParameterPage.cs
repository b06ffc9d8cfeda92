/*
 * Supplies typed, lambda-based bindings from the page's markup to ReverseParameterPageViewModel
 * for two numeric entries, the target value and the upper angle limit. Each entry gets the same
 * set of seven bindings: editable flag, visibility, value, validation object, minimum, maximum and
 * changed command. Values and validation objects come from StepUiModel, and bounds come from
 * separate range properties on the view model.
 */
using InsightConnect.ViewModels.PSet;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace InsightConnect.Pages.PSet;

public partial class ReverseParameterPage : global::InsightConnect.Pages.BasePage
{
    // Target value entry
    internal static BindingBase TargetEditableBinding(BindingExtension @extension)
        => BindingBase.Create(static (ReverseParameterPageViewModel source) => source.CanEdit);

    /// <summary>
    /// Both entries show or hide together, since their visibility reads the same
    /// CanShowReverseParameter flag, just as their editability shares CanEdit.
    /// </summary>
    internal static BindingBase TargetVisibleBinding(BindingExtension @extension)
        => BindingBase.Create(static (ReverseParameterPageViewModel source) => source.CanShowReverseParameter);

    internal static BindingBase TargetValueBinding(BindingExtension @extension)
        => BindingBase.Create(static (ReverseParameterPageViewModel source) => source.StepUiModel.Target.Value);

    /// <summary>
    /// Unlike the value binding, this passes on the whole Target object rather than only its
    /// number.
    /// </summary>
    internal static BindingBase TargetValidationBinding(BindingExtension @extension)
        => BindingBase.Create(static (ReverseParameterPageViewModel source) => source.StepUiModel.Target);

    /// <summary>
    /// The bounds are read from TargetRange rather than from the step model that holds the value.
    /// </summary>
    internal static BindingBase TargetMinimumBinding(BindingExtension @extension)
        => BindingBase.Create(static (ReverseParameterPageViewModel source) => source.TargetRange.MinValue);

    internal static BindingBase TargetMaximumBinding(BindingExtension @extension)
        => BindingBase.Create(static (ReverseParameterPageViewModel source) => source.TargetRange.MaxValue);

    internal static BindingBase TargetChangedBinding(BindingExtension @extension)
        => BindingBase.Create(static (ReverseParameterPageViewModel source) => source.TargetChangedCommand);

    // Upper angle limit entry
    internal static BindingBase AngleHighLimitEditableBinding(BindingExtension @extension)
        => BindingBase.Create(static (ReverseParameterPageViewModel source) => source.CanEdit);

    internal static BindingBase AngleHighLimitVisibleBinding(BindingExtension @extension)
        => BindingBase.Create(static (ReverseParameterPageViewModel source) => source.CanShowReverseParameter);

    internal static BindingBase AngleHighLimitValueBinding(BindingExtension @extension)
        => BindingBase.Create(static (ReverseParameterPageViewModel source) => source.StepUiModel.AngleHightLimit.Value);

    /// <summary>
    /// Mirrors the target validation binding by passing the AngleHightLimit object itself.
    /// </summary>
    internal static BindingBase AngleHighLimitValidationBinding(BindingExtension @extension)
        => BindingBase.Create(static (ReverseParameterPageViewModel source) => source.StepUiModel.AngleHightLimit);

    internal static BindingBase AngleHighLimitMinimumBinding(BindingExtension @extension)
        => BindingBase.Create(static (ReverseParameterPageViewModel source) => source.AngleHighRange.MinValue);

    internal static BindingBase AngleHighLimitMaximumBinding(BindingExtension @extension)
        => BindingBase.Create(static (ReverseParameterPageViewModel source) => source.AngleHighRange.MaxValue);

    /// <summary>
    /// Each entry has its own changed command, so angle limit edits are reported apart from target
    /// edits.
    /// </summary>
    internal static BindingBase AngleHighLimitChangedBinding(BindingExtension @extension)
        => BindingBase.Create(static (ReverseParameterPageViewModel source) => source.AngleHighLimitChangedCommand);
}
