/*
 * Backs the Rts virtual mode page. It shows the title of the configured tool type and offers three
 * ways on: the tool configurator, the virtual pset setup page and the save page. Both pset pages
 * receive RtsVirtualMode.RtsPset from the shared tool state, read at the moment the command runs.
 * The title is re-read from that state on each navigation to the page.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.UiModels;
using InsightConnect.Common.Logger;
using InsightConnect.Common.Constants;

namespace InsightConnect.ViewModels.Revolution.VirtualMode;

/// <summary>
///     This is a view model class for the Revolution Rts virtual mode page.
/// </summary>
public partial class RtsVirtualModePageViewModel : BasePageViewModel
{
    #region Private

    /// <summary>
    /// Shared tool state that holds the virtual mode's tool type and pset.
    /// </summary>
    private readonly IAppToolState _appToolState;

    #endregion

    #region Constants

    /// <summary>
    /// The only action this page offers; NavigateFromToolbarAction checks for this id.
    /// </summary>
    private const int _toolbarId_SavePset = 3;

    #endregion

    #region Properties

    /// <summary>
    ///     Gets or sets the tool configurator title.
    /// </summary>
    [ObservableProperty] private string? _toolConfiguratorTitle;

    #endregion

    #region Constructor

    /// <summary>
    ///     Initializes a new instance of the <see cref="RtsVirtualModePageViewModel" /> class.
    /// </summary>
    /// <param name="navigationService">Navigation service.</param>
    /// <param name="communicator">Communicator object.</param>
    /// <param name="alertService">Alert service.</param>
    /// <param name="appLogger">The application logger.</param>
    /// <param name="localizationService">Localization service.</param>
    public RtsVirtualModePageViewModel(INavigationService navigationService, ICommunicator communicator,
        IAlertService alertService, IAppLogger appLogger, ILocalizationService localizationService, IAppToolState appToolState)
        : base(navigationService, communicator, alertService, appLogger, localizationService)
    {
        _appToolState = appToolState;
    }

    #endregion

    #region Commands

    [RelayCommand]
    private async Task ToolConfiguratorSelected()
    {
        await NavigationService.NavigateAsync("ToolConfiguratorPage").ConfigureAwait(false);
    }

    [RelayCommand]
    private async Task PsetSetupSelected()
    {
        // The null-forgiving operators assume virtual mode and its pset are set before this
        // command runs; if either is null, a NullReferenceException is thrown.
        var data = new Dictionary<string, object> {{"RtsPset", _appToolState.RtsVirtualMode!.RtsPset!}};
        await NavigationService.NavigateAsync("RtsVirtualPsetPage", data).ConfigureAwait(false);
    }

    [RelayCommand]
    private async Task ToolbarAsync()
    {
        AppLogger.InformationLog("Tool bar button clicked");

        // The sheet always holds exactly one item, save.
        var actionItems = new List<TitleId>
        {
            new() {Id = _toolbarId_SavePset, Title = LocalizationService.GetValue(LocalizationKeys.Title_Save_Pset)}
        };

        var action = await AlertService.DisplayMoreAction(actionItems);
        AppLogger.InformationLog("Tool bar action selected from action sheet : " + (action?.Title ?? "Not Selected"));

        if (action is null)
            return;

        await NavigateFromToolbarAction(action);
    }

    #endregion

    #region Private function

    /// <summary>
    /// Only the save id leads to a route; any other id returns without navigating.
    /// </summary>
    private async Task NavigateFromToolbarAction(TitleId actionItem)
    {
        string? route = null;
        var data = new Dictionary<string, object>();

        if (actionItem.Id == _toolbarId_SavePset)
        {
            route = "SavePsetPage";
            // Has the same precondition as PsetSetupSelected: the virtual mode pset must be set.
            data.Add("RtsPset", _appToolState.RtsVirtualMode!.RtsPset!);
        }

        if (route is null)
            return;

        await NavigationService.NavigateAsync(route, data).ConfigureAwait(false);
    }

    private void InitialiseData()
    {
        // The null-conditional chain leaves the title null, instead of throwing, when virtual mode
        // or its tool type is unset. The log line then shows an empty title.
        ToolConfiguratorTitle = _appToolState.RtsVirtualMode?.ToolType?.Title;
        AppLogger.InformationLog("Tool configurator title : " + ToolConfiguratorTitle);
    }

    #endregion

    /// <summary>
    ///     This method is called each time when this page is navigated.
    /// </summary>
    public override void OnNavigatedTo()
    {
        base.OnNavigatedTo();
        // Re-reading on every navigation keeps the title in line with the current shared state.
        InitialiseData();
    }
}
