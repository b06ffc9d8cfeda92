/*
 * Runs delegates on the UI thread through MAUI's MainThread. A delegate runs inline when the
 * caller is already on that thread and is dispatched otherwise. Each overload rejects a null
 * delegate with ArgumentNullException before anything else.
 */
using InsightConnect.Interfaces.Services;
using Microsoft.Maui.ApplicationModel;

namespace InsightConnect.Services;

public class MainThreadService : IMainThreadService
{
    public bool IsMainThread => MainThread.IsMainThread;

    /// <summary>
    /// Off the main thread this only queues the action and returns at once, so the caller cannot
    /// tell when it has run or whether it threw.
    /// </summary>
    public void InvokeOnMainThread(Action action)
    {
        ArgumentNullException.ThrowIfNull(action, nameof(action));

        if (IsMainThread)
        {
            action();
            return;
        }

        MainThread.BeginInvokeOnMainThread(action);
    }

    /// <summary>
    /// configureAwait defaults to false, so code after the await may continue on a different thread
    /// than the one that called in.
    /// </summary>
    public async Task InvokeOnMainThreadAsync(Action action, bool configureAwait = false)
    {
        ArgumentNullException.ThrowIfNull(action, nameof(action));

        if (IsMainThread)
        {
            action();
        }
        else
        {
            await MainThread.InvokeOnMainThreadAsync(action).ConfigureAwait(configureAwait);
        }
    }

    public async Task<T> InvokeOnMainThreadAsync<T>(Func<T> func, bool configureAwait = false)
    {
        ArgumentNullException.ThrowIfNull(func, nameof(func));

        return IsMainThread
            ? func()
            : await MainThread.InvokeOnMainThreadAsync(func).ConfigureAwait(configureAwait);
    }

    public async Task InvokeOnMainThreadAsync(Func<Task> asyncFunc, bool configureAwait = false)
    {
        ArgumentNullException.ThrowIfNull(asyncFunc, nameof(asyncFunc));

        if (IsMainThread)
        {
            await asyncFunc().ConfigureAwait(configureAwait);
        }
        else
        {
            await MainThread.InvokeOnMainThreadAsync(asyncFunc).ConfigureAwait(configureAwait);
        }
    }

    public async Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> asyncFunc, bool configureAwait = false)
    {
        ArgumentNullException.ThrowIfNull(asyncFunc, nameof(asyncFunc));

        return IsMainThread
            ? await asyncFunc().ConfigureAwait(configureAwait)
            : await MainThread.InvokeOnMainThreadAsync(asyncFunc).ConfigureAwait(configureAwait);
    }
}
