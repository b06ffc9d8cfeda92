/*
 * Lets callers start a Task without awaiting it and react through callbacks instead. Each short
 * overload forwards to the four-argument form, filling in null callbacks and configureAwait false.
 */
using System;
using System.Threading.Tasks;

namespace InsightConnect.Common.Extensions;

public static class TaskExtensions
{
    public static void Await(this Task task) => Await(task, completedCallback: null, errorCallback: null, configureAwait: false);
    public static void Await(this Task task, bool configureAwait) => Await(task, completedCallback: null, errorCallback: null, configureAwait: configureAwait);
    public static void Await(this Task task, Action completedCallback) => Await(task, completedCallback: completedCallback, errorCallback: null, configureAwait: false);
    public static void Await(this Task task, Action completedCallback, Action<Exception> errorCallback) => Await(task, completedCallback: completedCallback, errorCallback: errorCallback, configureAwait: false);
    public static void Await(this Task task, Action<Exception> errorCallback) => Await(task, completedCallback: null, errorCallback: errorCallback, configureAwait: false);
    /// <summary>
    /// Being async void, this returns to the caller at the first incomplete await; an exception
    /// from the task or from completedCallback goes to errorCallback, and is dropped if that is
    /// null.
    /// </summary>
    public static async void Await(this Task task, Action completedCallback, Action<Exception> errorCallback, bool configureAwait)
    {
        try
        {
            // With false, the callbacks may run on a thread pool thread rather than the caller's
            // context, so callbacks that touch UI state need true.
            await task.ConfigureAwait(configureAwait);
            completedCallback?.Invoke();
        }
        catch (Exception ex)
        {
            errorCallback?.Invoke(ex);
        }
    }
}
