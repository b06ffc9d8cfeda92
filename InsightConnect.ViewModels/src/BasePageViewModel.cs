/*
 * Base view model for tool pages. It tracks whether the tool is connected, listens to the
 * communicator's events while the page is shown, parses end-of-run (EOR) messages for each tool
 * family and sends an acknowledgement back, and wraps every tool message exchange in pairing,
 * passcode and retry checks. OnNavigatedTo attaches the event handlers and OnNavigatedFrom removes
 * them. Each exchange goes through SetToolMessage, which for set packs calls CanSetDataToTool,
 * then VerifyAuthentication, then DisplayAuthenticatePasscode. A disconnect cancels any open
 * passcode popup through the shared cancellation source and moves to the dashboard.
 */
using System.Collections.Specialized;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.Common.Observable;
using InsightConnect.Common.Utils;
using InsightConnect.DataServices.Parsers.ClutchTool;
using InsightConnect.DataServices.Parsers.QX;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Parsers;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Interfaces.ToolPage;
using InsightConnect.Models.Responses;
using InsightConnect.Models.PageParsers.ClutchTool;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Common.Exceptions;
using InsightConnect.Common;
using System.Runtime.CompilerServices;


namespace InsightConnect.ViewModels;

public partial class BasePageViewModel : ObservableObject
{
    protected readonly INavigationService NavigationService;
    protected readonly ICommunicator Communicator;
    protected readonly IAlertService AlertService;
    protected readonly ILocalizationService LocalizationService;
    protected readonly IAppLogger AppLogger;
    /// <summary>
    /// Holds the pairing flag, the per-family passcode settings and the cached write-authenticated
    /// flag that the write checks read and update.
    /// </summary>
    private readonly IAppToolState _appToolState;

    /// <summary>
    /// Each family's EOR parser is created on that family's first EOR and reused for later ones.
    /// </summary>
    private EorParser? _eorParser;
    private IToolMessageParser? _rtsEorParser;
    private IToolMessageParser? _clutchEorParser;
    /// <summary>
    /// A new source replaces this one each time the passcode popup opens. The disconnect handler
    /// cancels it so the open popup stops waiting.
    /// </summary>
    private CancellationTokenSource? _authPasscodePopupCancelCts;

    /// <summary>
    /// The toolkit generates public notifying properties from these fields, such as Title,
    /// IsToolConnected and Eor.
    /// </summary>
    [ObservableProperty] private string _title;
    [ObservableProperty] private bool _isToolConnected;
    [ObservableProperty] private bool _canShowEor;
    [ObservableProperty] private Eor _eor;
    [ObservableProperty] private RtsEor _rtsEor;
    [ObservableProperty] private bool _isRefresh;
    [ObservableProperty] private ClutchEor _clutchEor;

    public ToolFamily ToolFamily => Communicator.ToolFamily;

    public BasePageViewModel(INavigationService navigationService, ICommunicator communicator, IAlertService alertService, IAppLogger appLogger,
        ILocalizationService localizationService)
    {
        NavigationService = navigationService;
        Communicator = communicator;
        AlertService = alertService;
        AppLogger = appLogger;
        LocalizationService = localizationService;

        // Resolved from the service provider here rather than taken as a constructor argument.
        _appToolState = ServiceProviderHelper.GetService<IAppToolState>();
    }

    /// <summary>
    /// The toolkit generates a NavigateCommand from this method, with the Async suffix dropped. The
    /// route comes from the command parameter.
    /// </summary>
    [RelayCommand]
    private async Task NavigateAsync(string route)
    {
        await NavigationService.NavigateAsync(route).ConfigureAwait(false);
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        // The finally block clears the refresh indicator even when an override of OnRefresh
        // throws.
        try
        {
            await OnRefresh().ConfigureAwait(false);
        }
        finally
        {
            IsRefresh = false;
        }
    }

    protected virtual Task OnRefresh() => Task.CompletedTask;
    public virtual void OnAppearing() { }
    public virtual void OnDisappearing() { }

    public virtual void OnNavigatedFrom()
    {
        AppLogger.InformationLog("OnNavigatedFrom : " + GetCurrentClassName());

        // The connection status is read again when leaving so the property does not hold a stale
        // value.
        IsToolConnected = GetToolConnectedStatus();

        UnSubscribeEvents();
    }

    public virtual void OnNavigatedTo()
    {
        AppLogger.InformationLog("OnNavigatedTo : " + GetCurrentClassName());

        IsToolConnected = GetToolConnectedStatus();

        // Removing a handler that is not attached does nothing in C#. Removing both handlers first
        // means repeated navigations to this page attach each one only once.
        UnSubscribeEvents();

        Communicator.ToolStateChanged += Communicator_ToolStateChanged;
        Communicator.EorReceived += OnEorReceived;
    }

    public virtual void OnNavigatingFrom()
    {
    }

    private void UnSubscribeEvents()
    {
        Communicator.ToolStateChanged -= Communicator_ToolStateChanged;
        Communicator.EorReceived -= OnEorReceived;
    }

    public virtual bool OnBackButtonPressed() => false;

    /// <summary>
    /// The override receives the parameters first. Clearing the dictionary afterwards means a later
    /// pass over the same dictionary finds nothing left to apply.
    /// </summary>
    public virtual void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        OnApplyQueryAttributes(query);
        query.Clear();
    }

    public virtual void OnApplyQueryAttributes(IDictionary<string, object> query)
    {
    }

    protected virtual void Communicator_ToolStateChanged(object? sender, bool isConnected)
    {
        AppLogger.InformationLog("Tool State Changed | " + (isConnected ? "Tool Connected" : "Tool Disconnected"));
        IsToolConnected = isConnected;

        if(!isConnected)
        {
            // Cancelling closes a passcode prompt that may still be open.
            // DisplayAuthenticatePasscode also checks IsToolConnected after the popup returns.
            _authPasscodePopupCancelCts?.Cancel();

            // Navigation runs after a 100 ms delay without being awaited here. Errors from the
            // delay or the navigation are rethrown inside the Await callbacks. The dashboard page
            // itself is not redirected.
            Task.Delay(100)
                .Await(() =>
                {
                    if(CanNavigateToDashboardPage())
                    {
                        NavigationService.NavigateAsync("DashboardPage", true, true)
                            .Await(ex => throw ex);
                    }
                },
                ex => throw ex);
        }
    }

    /// <summary>
    /// Sets CanShowEor and parses the payload with the parser for the current family. It stores the
    /// result in that family's property and sends the parsed object back with isSetPack true, a 0
    /// timeout and a retry count of 0. For any other family only CanShowEor changes.
    /// </summary>
    protected virtual void OnEorReceived(object? sender, byte[] e)
    {
        AppLogger.InformationLog("EOR received from tool");

        CanShowEor = true;

        // End-of-run acks use ForceWrite and IgnoreControllerPaired, so they skip the pairing
        // block and the passcode prompt. Without CanDoRetry or ForceRetry, a failed ack is not
        // retried.
        ToolMessageOption toolMessageOption = ToolMessageOption.ForceWrite | ToolMessageOption.CanLogPacket | ToolMessageOption.IgnoreControllerPaired;

        if(Communicator.ToolFamily == ToolFamily.QX)
        {
            _eorParser ??= new EorParser(false);
            Eor = (Eor)_eorParser.Parse(e, false);

            // Because the call is a set pack, CanSetDataToTool runs. IgnoreControllerPaired skips
            // its pairing block and ForceWrite returns before the passcode check.
            SetToolMessage<QXBasePage>(_eorParser, Eor, true, 0, 0, toolMessageOption)
                .Await(() =>
                {
                    AppLogger.InformationLog("EOR ack sent to QX tool");
                },
                ex => throw ex);
        }
        else if(Communicator.ToolFamily == ToolFamily.Revolution)
        {
            _rtsEorParser ??= new RtsEorParser();
            RtsEor = (RtsEor)_rtsEorParser.Parse(e, true);

            SetToolMessage<BaseRtsMessage>(_rtsEorParser, RtsEor, true, 0, 0, toolMessageOption)
                .Await(() => {
                    AppLogger.InformationLog("EOR ack sent to RTS tool");
                },
                ex => throw ex);
        }
        else if(Communicator.ToolFamily == ToolFamily.ClutchTool)
        {
            _clutchEorParser ??= new ClutchEorParser();
            ClutchEor = (ClutchEor)_clutchEorParser.Parse(e, true);

            SetToolMessage<BaseRtsMessage>(_clutchEorParser, ClutchEor, true, 0, 0, toolMessageOption)
                .Await(() => {
                    AppLogger.InformationLog("EOR ack sent to Clutch tool");
                },
                ex => throw ex);
        }
    }

    /// <summary>
    /// Empties the collection and then adds the values in one AddRange call. The call passes the
    /// Reset action as the notification kind for the batch.
    /// </summary>
    protected void ClearAndAddObservableRangeCollection<T>(
        ObservableRangeCollection<T> collection, IEnumerable<T> values)
    {
        collection.Clear();
        collection.AddRange(values, NotifyCollectionChangedAction.Reset);
    }

    /// <summary>
    /// Default handling when a page's first data load fails: a localized toast, then back
    /// navigation. Pages can override it.
    /// </summary>
    protected virtual async Task OnInitialDataFetchFailed()
    {
        AppLogger.InformationLog("Data initialization fetch failed");

        await AlertService.DisplayToast(LocalizationService.GetValue("Common_Fetch_Failed"));

        await NavigationService.GoBackAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Returns default when the tool is disconnected, when a set pack is blocked by pairing or by
    /// the passcode check, or when a failure is not retried. Otherwise it returns the
    /// communicator's value. timeOutMs and retryCount go to the communicator unchanged. Example
    /// with the default options: a failed exchange shows Retry and Cancel, and choosing Retry calls
    /// this method again with the same arguments.
    /// </summary>
    internal async Task<TOut?> SetToolMessage<TOut>(IToolMessageParser parser, IToolPage? page = null, bool isSetPack = false,
        int timeOutMs = 1000, int retryCount = 3, ToolMessageOption options = ToolMessageOption.CanLogPacket | ToolMessageOption.CanDoRetry)
    {
        bool ignoreControllerPaired = options.HasFlag(ToolMessageOption.IgnoreControllerPaired);
        bool canDoRetry = options.HasFlag(ToolMessageOption.CanDoRetry);
        bool forceRetry = options.HasFlag(ToolMessageOption.ForceRetry);
        bool canLogPacket = options.HasFlag(ToolMessageOption.CanLogPacket);
        bool forceWrite = options.HasFlag(ToolMessageOption.ForceWrite);

        if(!GetToolConnectedStatus())
            return default;

        if(isSetPack)
        {
            if(!await CanSetDataToTool(forceWrite, canDoRetry, ignoreControllerPaired))
                return default;
        }

        // The null-forgiving operator does not change the value, so a null page is passed on as
        // null.
        Response<TOut> response = await Communicator
            .SetToolMessage<TOut>(parser, page!, isSetPack, timeOutMs, retryCount, canLogPacket)
            .ConfigureAwait(false);

        if(response.IsSuccess)
        {
            return response.Value!;
        }

        // Retrying is decided per failure. With ForceRetry the user gets only a Retry button, and
        // with CanDoRetry the user chooses Retry or Cancel. Without either flag, the failure
        // returns default straight away.
        bool retry = await CanRetry(AlertService, forceRetry, canDoRetry, response.ErrorMessage!).ConfigureAwait(false);

        if(!retry)
            return default;

        // The retry reruns every check, including the connection check and the passcode check.
        // Only the user's answer or a disconnect ends the loop.
        return await SetToolMessage<TOut>(parser, page, isSetPack, timeOutMs, retryCount, options);
    }

    /// <summary>
    /// The same exchange, with the result type taken from the parser.
    /// </summary>
    internal Task<TOut?> SetToolMessage<TOut>(IToolMessageParser<TOut> parser, IToolPage? page = null, bool isSetPack = false,
        int timeOutMs = 1000, int retryCount = 3, ToolMessageOption options = ToolMessageOption.CanLogPacket | ToolMessageOption.CanDoRetry)
        => SetToolMessage<TOut>((IToolMessageParser)parser, page, isSetPack, timeOutMs, retryCount, options);

    /// <summary>
    /// When the tool is disconnected, a disconnect alert is shown. ForceRetry then throws
    /// ToolInterruptException; otherwise the method returns false.
    /// </summary>
    private async Task<bool> CanRetry(IAlertService alertService, bool forceRetry, bool canDoRetry, string errorMessage)
    {
        if(!GetToolConnectedStatus())
        {
            await alertService
                .DisplayAlert(LocalizationService.GetValue("Common_Alert_Title_Error"),
                    LocalizationService.GetValue("Common_Tool_Disconnected"),
                    LocalizationService.GetValue("Common_Alert_OK")).ConfigureAwait(false);

            if(forceRetry)
                throw new ToolInterruptException();

            return false;
        }

        // With ForceRetry the alert has only a Retry button, and the method returns true once the
        // alert is closed.
        if(forceRetry)
        {
            await alertService.DisplayAlert(LocalizationService.GetValue("Common_Alert_Title_Error"), errorMessage,
                LocalizationService.GetValue("Common_Alert_Retry")).ConfigureAwait(false);
            return true;
        }

        // Without CanDoRetry the && short-circuits, so no alert appears and the method returns
        // false. Otherwise it returns the answer from the two-button alert.
        return canDoRetry && await alertService
            .DisplayAlert(LocalizationService.GetValue("Common_Alert_Title_Error"), errorMessage,
                LocalizationService.GetValue("Common_Alert_Retry"), LocalizationService.GetValue("Common_Cancel")).ConfigureAwait(false);
    }

    /// <summary>
    /// Only the dashboard's own view model is excluded, so a disconnect there does not navigate to
    /// itself.
    /// </summary>
    private bool CanNavigateToDashboardPage()
    {
        if(this is DashboardPageViewModel)
            return false;
        return true;
    }

    private bool GetToolConnectedStatus() => Communicator.IsToolConnected;

    private string GetCurrentClassName() => GetType().Name;

    private async Task<bool> CanSetDataToTool(bool forceWrite, bool canDoRetry, bool ignoreControllerPaired)
    {
        // A paired controller blocks writes unless IgnoreControllerPaired was given. The user sees
        // an error alert and nothing is sent.
        if(!ignoreControllerPaired && _appToolState.IsControllerPaired)
        {
            await AlertService.DisplayAlert(
                        LocalizationService.GetValue("Common_Alert_Title_Error"),
                        LocalizationService.GetValue("Error_Pair_To_Controller"),
                        LocalizationService.GetValue("Common_Alert_OK")).ConfigureAwait(false);

            return false;
        }

        return await VerifyAuthentication(forceWrite, canDoRetry).ConfigureAwait(false);
    }

    private async Task<bool> VerifyAuthentication(bool forceWrite, bool canDoRetry)
    {
        // ForceWrite skips the passcode check entirely.
        if(forceWrite)
            return true;

        // For QX a passcode is needed when the stored password is nonzero and this session has not
        // yet authenticated a write. A null GeneralSetting compares as not equal to 0, so it also
        // needs one. For Revolution a passcode is needed only when the setting is present and
        // enabled. Other families never need one.
        bool isPasscodeNeeded = _appToolState.ToolFamily switch
        {
            ToolFamily.QX => _appToolState.GeneralSetting?.Password != 0 &&
                        !_appToolState.IsWriteAuthenticated,

            ToolFamily.Revolution => (_appToolState.RtsToolSetting?.IsPasscodeEnabled ?? false) &&
                        !_appToolState.IsWriteAuthenticated,

            _ => false
        };

        if(!isPasscodeNeeded)
            return true;

        bool isAuthenticated = await DisplayAuthenticatePasscode(canDoRetry).ConfigureAwait(false);
        if(isAuthenticated)
        {
            // The success is cached in the shared state, so later writes skip the prompt.
            _appToolState.SetWriteAuthenticated(true);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Opens the passcode popup and upper-cases the entered text. It compares that text against the
    /// stored passcode of the current family. Families other than QX and Revolution always fail.
    /// </summary>
    private async Task<bool> DisplayAuthenticatePasscode(bool canDoRetry)
    {
        if(!IsToolConnected)
            return false;

        _authPasscodePopupCancelCts = new CancellationTokenSource();

        var passcode = (await NavigationService.NavigatePopupAsync<string>(
            "AuthPasscodePopup", null, _authPasscodePopupCancelCts.Token))
            ?.ToUpper()
            ?.ToCharArray();

        // A null popup result, or a tool that disconnected while the popup was open, ends the
        // check as not authenticated.
        if(passcode == null || !IsToolConnected) return false;

        try
        {
            bool isAuthenticated = false;

            switch (_appToolState.ToolFamily)
            {
                case ToolFamily.QX:
                    // The entry is read as hexadecimal. For example, "1a2b" becomes "1A2B" and
                    // parses to 0x1A2B, which is 6699. A failed parse leaves 0.
                    ushort.TryParse(passcode, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out ushort enteredPasscode);

                    isAuthenticated = _appToolState.GeneralSetting?.Password == enteredPasscode;
                    break;

                case ToolFamily.Revolution:
                    var rtsToolSetting = _appToolState.RtsToolSetting;

                    if(rtsToolSetting is not null)
                    {
                        // Revolution passcodes are compared character by character against the
                        // upper-cased entry.
                        isAuthenticated = rtsToolSetting.Passcode.SequenceEqual(passcode);
                    }
                    break;
            }

            // When the check fails and CanDoRetry is set, choosing Retry reopens the popup
            // recursively. Choosing Cancel returns false.
            if(!isAuthenticated && canDoRetry)
            {
                if(await AlertService.DisplayAlert(LocalizationService.GetValue("Common_Alert_Title_Error"), LocalizationService.GetValue("Error_Passcode_Auth_Failed"),
                        LocalizationService.GetValue("Common_Alert_Retry"), LocalizationService.GetValue("Common_Cancel")).ConfigureAwait(false))
                {
                    return await DisplayAuthenticatePasscode(canDoRetry).ConfigureAwait(false);
                }
            }

            return isAuthenticated;
        }
        finally
        {
            // The entered characters are cleared after each attempt, including after a recursive
            // retry returns.
            Array.Clear(passcode);
        }
    }
}
