/*
 * Wraps .NET MAUI Shell routing and CommunityToolkit popups, running each navigation and popup
 * call on the main thread through IMainThreadService. The public GoBackAsync and NavigateAsync
 * overloads only fill in defaults (animation on, non-root route). They funnel into two private
 * helpers that choose between the GoToAsync calls with and without parameters. NavigatePopupAsync
 * builds popups by key through GetPopup and turns their outcome, a failure or a cancellation into
 * a typed result.
 */
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Views;
using InsightConnect.Interfaces.Services;
using InsightConnect.Localization.Strings;
using InsightConnect.Models.UiModels;
using InsightConnect.Views.Popups;

namespace InsightConnect.Services;

internal class NavigationService : INavigationService
{
    private readonly IMainThreadService _mainThreadService;

    public NavigationService(IMainThreadService mainThreadService)
    {
        _mainThreadService = mainThreadService;
    }

    public Task GoBackAsync() => GoBackAsyncInternal(null, true);

    public Task GoBackAsync(bool animate) => GoBackAsyncInternal(null, animate);

    public Task GoBackAsync(IDictionary<string, object> parameters) => GoBackAsyncInternal(parameters, true);

    public Task GoBackAsync(IDictionary<string, object> parameters, bool animate) => GoBackAsyncInternal(parameters, animate);

    public Task NavigateAsync(string pageKey) => NavigateAsyncInternal(pageKey, true, false, null);

    public Task NavigateAsync(string pageKey, IDictionary<string, object> parameters) => NavigateAsyncInternal(pageKey, true, false, parameters);

    public Task NavigateAsync(string pageKey, bool animate) => NavigateAsyncInternal(pageKey, animate, false, null);

    public Task NavigateAsync(string pageKey, bool animate, IDictionary<string, object> parameters) => NavigateAsyncInternal(pageKey, animate, false, parameters);

    public Task NavigateAsync(string pageKey, bool animate, bool isRootNavigation) => NavigateAsyncInternal(pageKey, animate, isRootNavigation, null);

    public Task NavigateAsync(string pageKey, bool animate, bool isRootNavigation, IDictionary<string, object> parameters) => NavigateAsyncInternal(pageKey, animate, isRootNavigation, parameters);

    public async Task<TOut> NavigatePopupAsync<TOut>(string popupKey, IDictionary<string, object>? parameters = null,
        CancellationToken cancellationToken = default)
    {
        return await _mainThreadService.InvokeOnMainThreadAsync(async () =>
        {
            // GetPopup runs before the try block, so an unknown key's NotImplementedException
            // reaches the caller instead of becoming default.
            var popup = GetPopup(popupKey, parameters);

            try
            {
                // This key shows a Shell text prompt limited to 4 characters with an empty initial
                // value. The popup instance built above for it is never shown.
                if (popupKey == "AuthPasscodePopup")
                {
                    var result = await Shell.Current.DisplayPromptAsync(AppResource.DefaultPasscode_Passcode_Title,
                        $"{AppResource.PasscodeSetupPage_Allowed_Characters}{Environment.NewLine}",
                        "OK", "Cancel", null, 4, null, string.Empty);
                    // A cancelled prompt returns null, which maps to default. Other text is
                    // converted to TOut: with TOut int, the entry 1234 becomes 1234, while
                    // non-numeric text throws FormatException, which the catch below turns into
                    // default.
                    return result == null ? default : (TOut)Convert.ChangeType(result, typeof(TOut));
                }
                var popupResult = await Shell.Current.ShowPopupAsync<TOut>(popup, cancellationToken: cancellationToken);
                return popupResult.Result;
            }
            catch (TaskCanceledException)
            {
                // On cancellation through the token, the open popup is closed before default is
                // returned.
                await popup?.CloseAsync();
                return default;
            }
            catch (Exception)
            {
                return default;
            }
        });
    } 

    /// <summary>
    /// ".." is Shell's relative route one level up. Parameters are passed only when given, so a
    /// null dictionary uses the overload without them.
    /// </summary>
    private Task GoBackAsyncInternal(IDictionary<string, object> parameters, bool animate)
        => _mainThreadService.InvokeOnMainThreadAsync(() => parameters is not null
            ? Shell.Current.GoToAsync("..", animate, parameters)
            : Shell.Current.GoToAsync("..", animate));

    private Task NavigateAsyncInternal(string pageKey, bool animate, bool isRootNavigation,
        IDictionary<string, object> parameters)
    {
        var route = pageKey;

        // A leading // makes the route absolute in Shell, replacing the navigation stack rather
        // than pushing onto it; for example, Home becomes //Home.
        if (isRootNavigation)
        {
            route = $"//{pageKey}";
        }

        return _mainThreadService.InvokeOnMainThreadAsync(async () =>
        {
            if (parameters == null)
            {
                await Shell.Current.GoToAsync(route, animate);
            }
            else
            {
                await Shell.Current.GoToAsync(route, animate, parameters);
            }
        });
    }

    /// <summary>
    /// AlertPopup reads only the AlertDialogConfiguration entry and passes null when it is missing
    /// or of another type. CalibrateMeasurePopup receives the whole dictionary.
    /// </summary>
    private Popup GetPopup(string popupKey, IDictionary<string, object>? parameters)
    {
        return popupKey switch
        {
            "DefaultPasscodePopup" => new DefaultPasscodePopup(),
            "AuthPasscodePopup" => new PasscodeAuthPopup(),
            "AlertPopup" => new AlertPopup((parameters.TryGetValue("AlertDialogConfiguration", out var configuration) ? configuration : null) as AlertDialogConfiguration),
            "CalibrateMeasurePopup" => new CalibrateMeasurePopup(parameters),
            _ => throw new NotImplementedException(popupKey)
        };
    }
}
