/*
 * Applies the same fire-and-forget pattern to Task<T> and passes the task's result to
 * completedCallback. Each short overload forwards to the four-argument form with null callbacks
 * and configureAwait false.
 */
using System;
using System.Threading.Tasks;

namespace InsightConnect.Common.Extensions;

public static class TaskExtensionsT
{
    public static void Await<T>(this Task<T> task) => Await<T>(task, completedCallback: null, errorCallback: null, configureAwait: false);
    public static void Await<T>(this Task<T> task, bool configureAwait) => Await<T>(task, completedCallback: null, errorCallback: null, configureAwait: configureAwait);
    public static void Await<T>(this Task<T> task, Action<T> completedCallback) => Await<T>(task, completedCallback: completedCallback, errorCallback: null, configureAwait: false);
    public static void Await<T>(this Task<T> task, Action<T> completedCallback, Action<Exception> errorCallback) => Await<T>(task, completedCallback: completedCallback, errorCallback: errorCallback, configureAwait: false);
    public static void Await<T>(this Task<T> task, Action<Exception> errorCallback) => Await<T>(task, completedCallback: null, errorCallback: errorCallback, configureAwait: false);

    /// <summary>
    /// Faults and cancellations of the task, plus anything completedCallback throws, reach
    /// errorCallback or are swallowed when it is null; an exception thrown by errorCallback itself
    /// escapes this async void method instead of reaching the caller.
    /// </summary>
    public static async void Await<T>(this Task<T> task, Action<T> completedCallback, Action<Exception> errorCallback, bool configureAwait)
    {
        try
        {
            // Passing true resumes on the captured context, which matters when completedCallback
            // updates UI state with the result.
            T result = await task.ConfigureAwait(configureAwait);
            completedCallback?.Invoke(result);
        }
        catch (Exception ex)
        {
            errorCallback?.Invoke(ex);
        }
    }
}
