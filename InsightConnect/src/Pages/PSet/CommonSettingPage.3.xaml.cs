/*
 * Sets up the common settings page. The constructor loads the XAML tree and assigns a new
 * CommonSettingPageViewModel, and CreateEtsAndBatchSection builds a further section in code whose
 * controls bind by string path to that view model. Most controls bind IsEnabled to CanEdit, so the
 * view model switches editing on and off.
 */
using CommunityToolkit.Maui.Behaviors;
using InsightConnect.Communications;
using InsightConnect.Communications.Commands;
using InsightConnect.Models;
using InsightConnect.Resources;
using InsightConnect.ViewModels.CommonEditor;
using InsightConnect.ViewModels.PSet;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics.Converters;

namespace InsightConnect.Pages.PSet;

public partial class CommonSettingPage : BasePage
{
    #region Public Constructors

    public CommonSettingPage()
    {
        // Runs first so the XAML-created elements exist and inherit the binding context set next.
        InitializeComponent();
        // The view model is created and set as BindingContext in one step.
        BindingContext = new CommonSettingPageViewModel();
    }

    #endregion Public Constructors

    #region Private Methods

    /// <summary>
    /// Returns a new, unparented view whose path bindings resolve only once it sits under an
    /// element bound to the view model.
    /// </summary>
    private View CreateEtsAndBatchSection()
    {
        var etsModePicker = new Picker();
        // The ETS mode picker is hidden, not just disabled, when IsEtsTool is false.
        etsModePicker.SetBinding(VisualElement.IsVisibleProperty, "IsEtsTool");
        etsModePicker.SetBinding(VisualElement.IsEnabledProperty, "CanEdit");
        etsModePicker.SetBinding(Picker.ItemsSourceProperty, "EtsModes");
        etsModePicker.SetBinding(Picker.SelectedItemProperty, "CommonSettingUiModel.EtsMode");

        var unitPicker = new Picker();
        unitPicker.SetBinding(VisualElement.IsEnabledProperty, "CanEdit");
        unitPicker.SetBinding(Picker.ItemsSourceProperty, "Units");
        unitPicker.SetBinding(Picker.SelectedItemProperty, "CommonSettingUiModel.TorqueUnit");

        var batchCountEntry = new Entry { Keyboard = Keyboard.Numeric };
        batchCountEntry.SetBinding(VisualElement.IsEnabledProperty, "CanEdit");
        // Binds to the Value member of the BatchCount object, not to BatchCount itself.
        batchCountEntry.SetBinding(Entry.TextProperty, "CommonSettingUiModel.BatchCount.Value");

        var batchCountValidation = new Label();
        // Switches this label's context to the BatchCount object, so its bindings resolve against
        // that object.
        batchCountValidation.SetBinding(BindableObject.BindingContextProperty, "CommonSettingUiModel.BatchCount");

        var batchCountRangeBehavior = new NumericValidationBehavior();
        // The limits come from the view model, so the allowed batch count can change without
        // rebuilding the entry.
        batchCountRangeBehavior.SetBinding(NumericValidationBehavior.MinimumValueProperty, "BatchCountRange.MinValue");
        batchCountRangeBehavior.SetBinding(NumericValidationBehavior.MaximumValueProperty, "BatchCountRange.MaxValue");
        batchCountEntry.Behaviors.Add(batchCountRangeBehavior);

        var batchDecrementCheckBox = new CheckBox();
        batchDecrementCheckBox.SetBinding(VisualElement.IsEnabledProperty, "CanEdit");
        batchDecrementCheckBox.SetBinding(CheckBox.IsCheckedProperty, "CommonSettingUiModel.IsBatchDecrement");

        var batchDecrementLabel = new Label();
        batchDecrementLabel.SetBinding(VisualElement.IsEnabledProperty, "CanEdit");

        // Children stack top to bottom in this order, with the check box and its label side by
        // side.
        return new VerticalStackLayout
        {
            Children =
            {
                etsModePicker,
                unitPicker,
                batchCountEntry,
                batchCountValidation,
                new HorizontalStackLayout
                {
                    Children =
                    {
                        batchDecrementCheckBox,
                        batchDecrementLabel
                    }
                }
            }
        };
    }

    #endregion Private Methods
}
