/*
 * Shows alerts, action sheets, toasts, snack bars and a busy loader. The alert overload that takes
 * both accept and cancel texts answers with a bool. A loader started by either StartLoader
 * overload stays up until DismissLoader is called.
 */
using InsightConnect.Models.UiModels;

namespace InsightConnect.Interfaces.Services;

public interface IAlertService
{
    Task DisplayAlert(string title, string message, string cancel, bool defaultAlert = true, bool isDestructive = false);

    Task<bool> DisplayAlert(string title, string message, string accept, string cancel, bool defaultAlert = true, bool isDestructive = false);

    Task<string> DisplayActionSheet(string title, string cancel, params string[] buttons);

    Task DisplayToast(string message);

    Task DisplaySnackBar(string message, string actionText, Action? action = null, TimeSpan? duration = default);

    Task StartLoader(string? message = null);

    /// <summary>
    /// The shown message follows the loader's LoaderTitle through its PropertyChanged event.
    /// </summary>
    Task StartLoader(ILoader loader);

    Task DismissLoader();

    /// <summary>
    /// Returns null when the sheet is dismissed or Cancel is chosen.
    /// </summary>
    Task<TitleId?> DisplayMoreAction(IList<TitleId> items);
}
