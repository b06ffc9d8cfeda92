/*
 * Wraps a templated inner Switch (and its Grid) so the outer IsToggled property and the inner
 * switch stay in step in both directions. Setting IsToggled pushes the value into the inner switch
 * and runs ToggleChangedCommand, while the inner switch's Toggled event writes back into
 * IsToggled. Each side compares values before writing, which stops the loop after one round.
 * Template parts are found by name in OnApplyTemplate, then the current state is pushed to them.
 */
using CommunityToolkit.Maui.Behaviors;
using Microsoft.Maui.Controls;
using System.Windows.Input;

namespace InsightConnect.Views;

public partial class SwitchView : BaseControlView
{
    private const string _elementGrid = "PART_Grid";
    private const string _elementSwitch = "PART_Switch";

    // Template parts
    private Grid? _grid;
    private Microsoft.Maui.Controls.Switch? _switch;

    public static readonly BindableProperty IsToggledProperty =
        BindableProperty.Create(
            nameof(IsToggled),
            typeof(bool),
            typeof(SwitchView),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (b, o, n) =>
            {
                // This callback can fire before the template is applied; the inner switch is then
                // null and only the command runs, and OnApplyTemplate pushes the state later.
                if (b is SwitchView view)
                {
                    view.UpdateSwitchState((bool)n);
                    // The command runs on every change, whether it came from code, a binding or
                    // the user, and gets the new value.
                    view.ExecuteToggleCommand((bool)n);
                }
            });

    public static readonly BindableProperty ToggleChangedCommandProperty =
        BindableProperty.Create(
            nameof(ToggleChangedCommand),
            typeof(ICommand),
            typeof(SwitchView),
            defaultBindingMode: BindingMode.OneWay,
            defaultValue: null);


    public bool IsToggled
    {
        get { return (bool)GetValue(IsToggledProperty); }
        set { SetValue(IsToggledProperty, value); }
    }

    public ICommand ToggleChangedCommand
    {
        get { return (ICommand)GetValue(ToggleChangedCommandProperty); }
        set { SetValue(ToggleChangedCommandProperty, value); }
    }

    public SwitchView()
    {
        InitializeComponent();
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // Detaching first keeps a reapplied template from leaving the handler on the old switch or
        // attaching it twice.
        UnsubscribeEvents();
        _grid = GetTemplateChild(_elementGrid) as Grid;
        _switch = GetTemplateChild(_elementSwitch) as Microsoft.Maui.Controls.Switch;
        SubscribeEvents();

        // This runs after subscribing, so a state pushed here raises Toggled; OnSwitchToggled then
        // finds equal values and stops.
        InitializeControls();
    }

    private void SubscribeEvents()
    {
        if (_switch != null)
        {
            _switch.Toggled += OnSwitchToggled;
        }
    }

    private void UnsubscribeEvents()
    {
        if (_switch != null)
        {
            _switch.Toggled -= OnSwitchToggled;
        }
    }


    private void InitializeControls()
    {
        UpdateIsEnabled();
        UpdateSwitchState(IsToggled);
    }


    protected override void OnPropertyChanged(string? propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        if (propertyName == nameof(IsEnabled))
        {
            UpdateIsEnabled();
        }
    }

    private void UpdateIsEnabled()
    {
        // The value is read here, before the work is queued for the main thread.
        var isEnabled = IsEnabled;

        UpdateOnMainThread(() =>
        {
            if (_grid != null)
            {
                _grid.IsEnabled = isEnabled;
            }

            if (_switch != null)
            {
                _switch.IsEnabled = isEnabled;
            }
        });
    }

    private void UpdateSwitchState(bool isToggled)
    {
        // The comparison is made now, but the switch is only set when the queued work runs.
        if (_switch != null && _switch.IsToggled != isToggled)
        {
            UpdateOnMainThread(() =>
            {
                _switch.IsToggled = isToggled;
            });
        }
    }


    private void ExecuteToggleCommand(bool isToggled)
    {
        if (ToggleChangedCommand?.CanExecute(isToggled) == true)
        {
            ToggleChangedCommand.Execute(isToggled);
        }
    }

    private void OnSwitchToggled(object? sender, ToggledEventArgs e)
    {
        if (IsToggled != e.Value)
        {
            IsToggled = e.Value;
        }
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        if (TitleLabel != null)
        {
            UpdateOnMainThread(() =>
            {
                // The title may take up to three quarters of the width, so 400 gives 300.
                TitleLabel.MaximumWidthRequest = (width * 0.75);
            });
        }
    }
}
