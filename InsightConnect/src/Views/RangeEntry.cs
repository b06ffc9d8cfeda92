using System.Windows.Input;
using InsightConnect.Localization.Strings;
using InsightConnect.Models.UiModels;

namespace InsightConnect.Views;

/// <summary>
/// Entry for a value with an allowed range. The range shows in the template's PART_HintLabel while
/// the value is valid; the bound validatable object supplies the valid state and its error message,
/// and every new value the user types runs TextChangedCommand with that value: a value set while the entry
/// can't be typed in (the page filling in) runs nothing.
/// </summary>
public class RangeEntry : IREntryView
{
    private const string _elementHintLabel = "PART_HintLabel";
    private Label? _hintLabel;

    public static readonly BindableProperty MinValueProperty = BindableProperty.Create(
        nameof(MinValue), typeof(double), typeof(RangeEntry), 0d,
        propertyChanged: (b, o, n) => (b as RangeEntry)?.UpdateHint());

    public static readonly BindableProperty MaxValueProperty = BindableProperty.Create(
        nameof(MaxValue), typeof(double), typeof(RangeEntry), 0d,
        propertyChanged: (b, o, n) => (b as RangeEntry)?.UpdateHint());

    public static readonly BindableProperty ValidatableObjectProperty = BindableProperty.Create(
        nameof(ValidatableObject), typeof(ValidatableObject<string>), typeof(RangeEntry),
        propertyChanged: (b, o, n) => (b as RangeEntry)?.UpdateValidatableObject((ValidatableObject<string>?)n));

    public static readonly BindableProperty TextChangedCommandProperty = BindableProperty.Create(
        nameof(TextChangedCommand), typeof(ICommand), typeof(RangeEntry));

    public double MinValue
    {
        get => (double)GetValue(MinValueProperty);
        set => SetValue(MinValueProperty, value);
    }

    public double MaxValue
    {
        get => (double)GetValue(MaxValueProperty);
        set => SetValue(MaxValueProperty, value);
    }

    public ValidatableObject<string>? ValidatableObject
    {
        get => (ValidatableObject<string>?)GetValue(ValidatableObjectProperty);
        set => SetValue(ValidatableObjectProperty, value);
    }

    public ICommand? TextChangedCommand
    {
        get => (ICommand?)GetValue(TextChangedCommandProperty);
        set => SetValue(TextChangedCommandProperty, value);
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        _hintLabel = GetTemplateChild(_elementHintLabel) as Label;
        UpdateHint();
    }

    protected override void OnPropertyChanged(string? propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        if (propertyName == nameof(Value))
        {
            if (IsEnabled && TextChangedCommand?.CanExecute(Value) == true)
            {
                TextChangedCommand.Execute(Value);
            }
        }
        else if (propertyName == nameof(IsValid))
        {
            UpdateHint();
        }
    }

    /// <summary>
    /// Follows the object's valid state and error message; without an object the entry is valid.
    /// </summary>
    private void UpdateValidatableObject(ValidatableObject<string>? validatableObject)
    {
        if (validatableObject is null)
        {
            RemoveBinding(IsValidProperty);
            RemoveBinding(ErrorMessageProperty);
            IsValid = true;
            return;
        }

        SetBinding(IsValidProperty, new Binding(nameof(validatableObject.IsValid), source: validatableObject));
        SetBinding(ErrorMessageProperty, new Binding(nameof(validatableObject.ErrorMessage), source: validatableObject));
    }

    /// <summary>
    /// The hint is hidden while the error takes its place, and when no range is set.
    /// </summary>
    private void UpdateHint()
    {
        var hintLabel = _hintLabel;
        if (hintLabel is null)
        {
            return;
        }

        var text = $"{AppResource.Common_Range_Input} : {MinValue} - {MaxValue}";
        var isVisible = IsValid && MaxValue > MinValue;
        UpdateOnMainThread(() =>
        {
            hintLabel.Text = text;
            hintLabel.IsVisible = isVisible;
        });
    }
}
