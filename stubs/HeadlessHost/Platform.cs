// Stands in for the MAUI platform layer that plain net10.0 lacks: the UI thread with its dispatcher and
// synchronization context (and Essentials MainThread on top of it), IPlatformApplication, the handlers of the window and
// its shell, and the platform's alert, prompt and action-sheet dialogs (the keyed delegates MAUI's AlertManager looks up).
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;

namespace HeadlessHost;

/// <summary>The one UI thread: runs posted work in order, with itself as the synchronization context.</summary>
sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    readonly BlockingCollection<Action> _queue = new();
    readonly Thread _thread;

    public UiThread()
    {
        _thread = new Thread(Loop) { Name = "UI", IsBackground = true };
        _thread.Start();
    }

    void Loop()
    {
        SetSynchronizationContext(this);
        foreach (var work in _queue.GetConsumingEnumerable())
        {
            try { work(); }
            catch (Exception ex) { Screen.Error(ex); }
        }
    }

    public bool IsCurrent => Thread.CurrentThread == _thread;

    /// <summary>Runs work on the UI thread and waits for it.</summary>
    public T Run<T>(Func<T> work)
    {
        if (IsCurrent) return work();
        var done = new TaskCompletionSource<T>();
        Dispatch(() => { try { done.SetResult(work()); } catch (Exception ex) { done.SetException(ex); } });
        return done.Task.GetAwaiter().GetResult();
    }

    public void Run(Action work) => Run(() => { work(); return 0; });

    public override void Post(SendOrPostCallback d, object? state) => _queue.Add(() => d(state));
    public override void Send(SendOrPostCallback d, object? state) => Run(() => d(state));
    public override SynchronizationContext CreateCopy() => this;

    public bool IsDispatchRequired => !IsCurrent;
    public bool Dispatch(Action action) { _queue.Add(action); return true; }
    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }
    public IDispatcherTimer CreateTimer() => new UiTimer(this);

    /// <summary>Like a real platform, only the UI thread has a dispatcher.</summary>
    public IDispatcher? GetForCurrentThread() => IsCurrent ? this : null;

    sealed class UiTimer(UiThread ui) : IDispatcherTimer
    {
        Timer? _timer;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer is not null;
        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            _timer = new Timer(_ => ui.Dispatch(() =>
            {
                if (!IsRunning) return;
                if (!IsRepeating) Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}

/// <summary>The running app. As on Windows, it is current before the MauiApp is built; its services come after.</summary>
sealed class HeadlessPlatformApplication : IPlatformApplication
{
    public IServiceProvider Services { get; set; } = null!;
    public IApplication Application => Services.GetRequiredService<IApplication>();
}

/// <summary>
/// The handler of the window, its shell and the pages shown: it only carries the MauiContext that Shell needs to create
/// pages and that views animate with.
/// </summary>
sealed class StandInHandler(IMauiContext context) : IViewHandler
{
    public IMauiContext? MauiContext { get; private set; } = context;
    public IElement? VirtualView { get; private set; }
    IView? IViewHandler.VirtualView => VirtualView as IView;
    public object? PlatformView => null;
    public object? ContainerView => null;
    public bool HasContainer { get; set; }
    public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
    public void SetVirtualView(IElement view) => VirtualView = view;
    public void UpdateValue(string property) { }
    public void Invoke(string command, object? args) { }
    public void DisconnectHandler() => VirtualView = null;
    public Size GetDesiredSize(double widthConstraint, double heightConstraint) => Size.Zero;
    public void PlatformArrange(Rect frame) { }
}

/// <summary>
/// The app's services, plus the platform dialogs: MAUI's AlertManager takes DisplayAlert, DisplayActionSheet and
/// DisplayPrompt from these keyed delegates; here the screen asks them at the console.
/// </summary>
sealed class PlatformServices(IServiceProvider services) : IServiceProvider, IKeyedServiceProvider
{
    public object? GetService(Type serviceType) => services.GetService(serviceType);

    public object? GetKeyedService(Type serviceType, object? serviceKey) => serviceKey switch
    {
        "Microsoft.Maui.Controls.DisplayAlert" => new Func<Page, AlertArguments, Task<bool>>((_, a) => Screen.Alert(a)),
        "Microsoft.Maui.Controls.DisplayActionSheet" => new Func<Page, ActionSheetArguments, Task<string>>((_, a) => Screen.ActionSheet(a)),
        "Microsoft.Maui.Controls.DisplayPrompt" => new Func<Page, PromptArguments, Task<string>>((_, a) => Screen.Prompt(a)),
        _ => (services as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey)
    };

    public object GetRequiredKeyedService(Type serviceType, object? serviceKey)
        => GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} keyed {serviceKey}.");
}
