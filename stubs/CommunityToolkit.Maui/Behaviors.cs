// Stand-in for CommunityToolkit.Maui behaviours: EventToCommandBehavior (runs a command when a named event of the
// attached view fires) and IconTintColorBehavior (the colour an image's icon is tinted with).
using System.Reflection;
using System.Windows.Input;

namespace CommunityToolkit.Maui.Behaviors;

public class EventToCommandBehavior : Behavior<VisualElement>
{
    public static readonly BindableProperty EventNameProperty =
        BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));

    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

    public static readonly BindableProperty CommandParameterProperty =
        BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

    private static readonly MethodInfo _handlerMethod =
        typeof(EventToCommandBehavior).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic)!;

    private Delegate? _handler;
    private EventInfo? _event;
    private VisualElement? _view;

    public string? EventName
    {
        get => (string?)GetValue(EventNameProperty);
        set => SetValue(EventNameProperty, value);
    }

    public ICommand? Command
    {
        get => (ICommand?)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object? CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    protected override void OnAttachedTo(VisualElement bindable)
    {
        base.OnAttachedTo(bindable);
        // EventName is read only here, and a blank name throws; the toolkit re-hooks the event
        // when EventName changes and skips a blank name.
        _event = bindable.GetType().GetRuntimeEvent(EventName ?? string.Empty)
            ?? throw new ArgumentException($"{nameof(EventToCommandBehavior)}: no event '{EventName}' on {bindable.GetType().Name}");
        _handler = _handlerMethod.CreateDelegate(_event.EventHandlerType!, this);
        _event.AddEventHandler(bindable, _handler);
        _view = bindable;
    }

    protected override void OnDetachingFrom(VisualElement bindable)
    {
        _event?.RemoveEventHandler(bindable, _handler);
        _event = null;
        _handler = null;
        _view = null;
        base.OnDetachingFrom(bindable);
    }

    /// <summary>Passes CommandParameter, or the event's arguments when no parameter is set.</summary>
    private void OnEvent(object? sender, object? eventArgs)
    {
        // The toolkit also offers EventArgsConverter, trying the converted arguments before the
        // raw ones; this stub has no such step.
        var parameter = CommandParameter ?? eventArgs;
        if (_view is not null && Command?.CanExecute(parameter) == true)
        {
            Command.Execute(parameter);
        }
    }
}

/// <summary>
/// TintColor is only stored here; the toolkit's behaviour tints the attached image with it.
/// </summary>
public class IconTintColorBehavior : Behavior<View>
{
    public static readonly BindableProperty TintColorProperty =
        BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(IconTintColorBehavior));

    public Color? TintColor
    {
        get => (Color?)GetValue(TintColorProperty);
        set => SetValue(TintColorProperty, value);
    }
}
