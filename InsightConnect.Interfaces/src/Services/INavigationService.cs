/*
 * Moves between pages named by key. NavigateAsync opens a page, optionally animated, as the root,
 * or with parameters. GoBackAsync returns, optionally passing parameters back. NavigatePopupAsync
 * shows a popup and awaits its TOut result, and the token can cancel that wait.
 */
namespace InsightConnect.Interfaces.Services;

public interface INavigationService
{
    Task GoBackAsync();

    Task GoBackAsync(bool animate);

    Task GoBackAsync(IDictionary<string, object> parameters);

    Task GoBackAsync(IDictionary<string, object> parameters, bool animate);

    Task NavigateAsync(string pageKey);

    Task NavigateAsync(string pageKey, IDictionary<string, object> parameters);

    Task NavigateAsync(string pageKey, bool animate);

    Task NavigateAsync(string pageKey, bool animate, IDictionary<string, object> parameters);

    Task NavigateAsync(string pageKey, bool animate, bool isRootNavigation);

    Task NavigateAsync(string pageKey, bool animate, bool isRootNavigation, IDictionary<string, object> parameters);

    Task<TOut> NavigatePopupAsync<TOut>(string popupKey, IDictionary<string, object>? parameters = null, CancellationToken cancellationToken = default);
}
