// Stands in for the MAUI platform's application start (what MauiWinUIApplication does on Windows: build the MauiApp,
// create the application's window and show its first page) and for the user's hands: the typed lines
// go <route>, run <CommandName> [argument], set <Property> <value>, tap <text>, show, menu and quit.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Controls.Overlays;
using Microsoft.Maui.Dispatching;

namespace HeadlessHost;

static class Host
{
    const string Help = "lines: go <route> | run <CommandName> [argument] | set <Property> <value> | tap <text> | show | menu | quit";

    /// <summary>Puts the platform in place, starts the app and shows its first page; returns the shell.</summary>
    public static Shell Start(string dataRoot, Assembly appAssembly, Func<MauiApp> createMauiApp, UiThread ui)
    {
        DispatcherProvider.SetCurrent(ui);
        Essentials.Install(dataRoot, ui, appAssembly);
        return ui.Run(() =>
        {
            var platform = new HeadlessPlatformApplication();
            IPlatformApplication.Current = platform;
            var mauiApp = createMauiApp();
            platform.Services = mauiApp.Services;
            var context = new MauiContext(new PlatformServices(mauiApp.Services));
            var window = (Window)platform.Application.CreateWindow(new ActivationState(context));
            window.Handler = new StandInHandler(context);
            // With a handler the shell counts as on screen: MAUI's alert manager then takes its alerts, prompts and
            // action sheets (it holds them back until then).
            window.Page!.Handler = new StandInHandler(context);
            var app = (Application)platform.Application;
            app.ModalPushed += (_, e) => Screen.ShowPopup(e.Modal, ui);
            var shell = (Shell)window.Page!;
            // A page on screen has its handler, whose MauiContext its views animate with (the result banner closing).
            var visible = Current(shell);
            visible.Handler = new StandInHandler(context);
            Show(shell);
            shell.Navigated += (_, _) =>
            {
                if (shell.Navigation.ModalStack.Count > 0) return;
                // A page left behind on another flyout item is no longer on screen either.
                if (visible != Current(shell)) visible.SendDisappearing();
                visible = Current(shell);
                visible.Handler ??= new StandInHandler(context);
                ShowWhenLoaded(shell);
            };
            shell.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(Shell.CurrentState)) ui.Dispatch(() => Current(shell));
            };
            return shell;
        });
    }

    /// <summary>
    /// Without a platform, Shell does not create a flyout item's page when it goes there: it is created here and told
    /// that it appears, upon which Shell reports the navigation. Pushed pages Shell creates itself.
    /// </summary>
    static Page Current(Shell shell)
    {
        if (shell.CurrentPage is { } page) return page;
        page = ((IShellContentController)shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
        page.SendAppearing();
        return page;
    }

    static void Show(Shell shell) => Screen.Say(Screen.Describe(Current(shell)));

    /// <summary>
    /// Shell reports a navigation before it tells the page (whose view model then starts loading, behind the app's
    /// loader overlay): the page is shown once that has run and the loader is gone, as the user would first see it.
    /// </summary>
    static async void ShowWhenLoaded(Shell shell)
    {
        await Task.Yield();
        while (PopupOverlayService.IsVisible) await Task.Delay(50);
        Show(shell);
    }

    /// <summary>Reads typed lines until quit or the end of input. A line answers the open question if there is one.</summary>
    public static void Loop(Shell shell, UiThread ui)
    {
        Screen.Say(Help);
        Task busy = Task.CompletedTask;
        while (true)
        {
            // Waits while a command or navigation is still running, unless it asks something meanwhile.
            if (Task.WaitAny([busy, Screen.Asked()], TimeSpan.FromSeconds(30)) < 0)
            {
                Screen.Say("[still running]");
                busy = Task.CompletedTask;
            }
            if (Console.ReadLine() is not { } line) return;
            if (Screen.TryAnswer(line)) continue;
            var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            switch (words.FirstOrDefault()?.ToLowerInvariant())
            {
                case null: break;
                case "quit": return;
                case "show": ui.Run(() => Show(shell)); break;
                // The flyout menu (locked open on Windows): the shell's view model; "menu run <CommandName> [arg]" taps it.
                case "menu" when words.Length == 1: ui.Run(() => Screen.Say(Screen.Describe(shell))); break;
                case "menu" when words[1] == "run" && words.Length > 2:
                    var menu = words[2].Split(' ', 2);
                    busy = OnUi(ui, () => RunCommand(shell.BindingContext, menu[0], menu.ElementAtOrDefault(1)));
                    break;
                case "go" when words.Length > 1:
                    busy = OnUi(ui, () => shell.GoToAsync(string.Join(' ', words[1..])));
                    break;
                case "run" when words.Length > 1:
                    busy = OnUi(ui, () => RunCommand(Current(shell).BindingContext, words[1], words.ElementAtOrDefault(2)));
                    break;
                case "tap" when words.Length > 1:
                    busy = OnUi(ui, () => { Screen.Tap(Current(shell), string.Join(' ', words[1..])); return Task.CompletedTask; });
                    break;
                case "set" when words.Length > 2:
                    busy = OnUi(ui, () => { Set(Current(shell).BindingContext, words[1], words[2]); return Task.CompletedTask; });
                    break;
                default: Screen.Say(Help); break;
            }
        }
    }

    /// <summary>Runs the work on the UI thread; the task ends when the work does. Errors are shown, not thrown.</summary>
    static Task OnUi(UiThread ui, Func<Task> work)
    {
        var done = new TaskCompletionSource();
        ui.Dispatch(async () =>
        {
            try { await work(); }
            catch (Exception ex) { Screen.Error(ex); }
            done.SetResult();
        });
        return done.Task;
    }

    /// <summary>Runs a bound command of the view model ("Connection" or "ConnectionCommand"), as a tap would.</summary>
    static async Task RunCommand(object? vm, string name, string? argument)
    {
        var property = vm?.GetType().GetProperty(name.EndsWith("Command") ? name : name + "Command");
        if (property?.GetValue(vm) is not ICommand command)
        {
            Screen.Say($"  no command {name}");
            return;
        }
        var type = command.GetType().IsGenericType ? command.GetType().GetGenericArguments()[0] : typeof(object);
        var parameter = argument is null ? null : Convert(argument, type, vm!);
        if (!command.CanExecute(parameter)) Screen.Say($"  {name} cannot run now");
        else if (command is IAsyncRelayCommand async) await async.ExecuteAsync(parameter);
        else command.Execute(parameter);
    }

    /// <summary>
    /// Sets a property of the view model, or of an object it holds ("Passcode.Value 1234") or a row of its list
    /// ("Psets.2.SwitchValue true"), as typing or ticking would.
    /// </summary>
    static void Set(object? vm, string path, string text)
    {
        var target = vm;
        var names = path.Split('.');
        foreach (var name in names[..^1])
            target = int.TryParse(name, out var row) ? (target as IEnumerable)?.Cast<object>().ElementAtOrDefault(row)
                : target?.GetType().GetProperty(name)?.GetValue(target);
        var property = target?.GetType().GetProperty(names[^1]);
        if (property is not { CanWrite: true })
        {
            Screen.Say($"  no settable property {path}");
            return;
        }
        property.SetValue(target, Convert(text, property.PropertyType, vm!));
        Screen.Say($"  {path} = {Screen.Format(property.GetValue(target), 1)}");
    }

    /// <summary>
    /// Text to the needed type. An object the page lists (a row, a picker item) is picked from the view model's
    /// lists by its position or by one of its texts.
    /// </summary>
    static object? Convert(string text, Type type, object vm)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        if (type == typeof(string) || type == typeof(object)) return text;
        if (type.IsEnum) return Enum.Parse(type, text, true);
        if (typeof(IConvertible).IsAssignableFrom(type)) return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        var items = vm.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0 && typeof(IEnumerable).IsAssignableFrom(p.PropertyType))
            .SelectMany(p => (p.GetValue(vm) as IEnumerable)?.Cast<object>() ?? [])
            // Rows of a grouped list are picked inside their group.
            .SelectMany(i => i is IEnumerable group and not string ? group.Cast<object>().Prepend(i) : [i]).Where(type.IsInstanceOfType).ToList();
        return (int.TryParse(text, out var index) ? items.ElementAtOrDefault(index) : null)
            ?? items.FirstOrDefault(item => item.ToString() == text || item.GetType().GetProperties()
                .Any(p => p.PropertyType == typeof(string) && p.GetIndexParameters().Length == 0 &&
                          string.Equals(p.GetValue(item) as string, text, StringComparison.OrdinalIgnoreCase)))
            ?? throw new ArgumentException($"no {type.Name} '{text}' on this page");
    }
}
