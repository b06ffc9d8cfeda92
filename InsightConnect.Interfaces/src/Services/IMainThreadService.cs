/*
 * Runs work on the main thread; IsMainThread tells whether the caller is already there. The async
 * overloads cover actions and functions, plain or async, with or without a result.
 */
namespace InsightConnect.Interfaces.Services;

public interface IMainThreadService
{
    bool IsMainThread { get; }

    void InvokeOnMainThread(Action action);

    Task InvokeOnMainThreadAsync(Action action, bool configureAwait = false);

    Task<T> InvokeOnMainThreadAsync<T>(Func<T> func, bool configureAwait = false);

    Task InvokeOnMainThreadAsync(Func<Task> asyncFunc, bool configureAwait = false);

    Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> asyncFunc, bool configureAwait = false);
}
