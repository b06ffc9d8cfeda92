/*
 * Drives the Rts pset page: each time the page is navigated to, it shows a loader, reads psets 1
 * up to the tool's maximum one at a time through the parser, and then asks the tool which pset is
 * active. The overview tab lists the psets. Tapping one, or pressing the toolbar, opens an action
 * sheet, and the chosen item's id is routed through OnMoreActionSelected to navigation, pset
 * activation or the setup tab. The setup tab works on SelectedPset, which SetPsetData sets and
 * then rebuilds the inherited setup data for. A failed read shows a toast and returns to the
 * dashboard, and a successful save puts the saved pset back into the list.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Common.Logger;
using InsightConnect.Common.Observable;
using static InsightConnect.ViewModels.Helpers.ViewModelHelper;
using InsightConnect.Common.Extensions;
using InsightConnect.Models.UiModels;
using System.Collections.Generic;
using InsightConnect.Common.Constants;

namespace InsightConnect.ViewModels.Revolution;

/// <summary>
///     This is a view model class for the Revolution Rts pset page.
/// </summary>
public partial class RtsPsetPageViewModel : PsetSetupViewModel
{
    #region Private

    /// <summary>
    /// Used only for GetToolDynamicInfo; FetchAllPsets reads MaxPset through the base class's
    /// AppToolState property instead.
    /// </summary>
    private readonly IAppToolState _appToolState;

    #endregion


    #region constants

    /// <summary>
    /// Tab indices are compared with SelectedTab, so they must match the order of the page's tabs.
    /// </summary>
    private const int _overviewTabIndex = 0;
    private const int _psetSetupTabIndex = 1;
    /// <summary>
    /// The action ids 2 to 7 share one id space in the switch in OnMoreActionSelected, so they must
    /// stay distinct from each other.
    /// </summary>
    private const int _toolbarId_LoadPset = 2;
    private const int _toolbarId_SavePset = 3;
    private const int _toolbarId_SetActive = 4;
    private const int _toolbarId_Result = 5;
    private const int _pset_View = 6;
    private const int _pset_Edit = 7;

    #endregion

    #region Properties

    /// <summary>
    ///     Rts psets.
    /// </summary>
    [ObservableProperty]
    private ObservableRangeCollection<RtsPset> _psets;

    /// <summary>
    ///     Gets or sets the selected tab.
    /// </summary>
    [ObservableProperty] private int _selectedTab;

    #endregion

    #region Class Variables

    /// <summary>
    /// One parser instance is reused for every pset request made in FetchAllPsets.
    /// </summary>
    private RtsPsetParser _parser;

    #endregion

    #region Constructor

    /// <summary>
    ///     Initializes a new instance of the <see cref="RtsPsetPageViewModel"/> class.
    /// </summary>
    /// <param name="navigationService">Navigation service.</param>
    /// <param name="communicator">Communicator object.</param>
    /// <param name="alertService">Alert service.</param>
    /// <param name="appLogger">The application logger.</param>
    /// <param name="localizationService">Localization service.</param>
    public RtsPsetPageViewModel(INavigationService navigationService, ICommunicator communicator,
        IAlertService alertService, IAppLogger appLogger, ILocalizationService localizationService, IAppToolState appToolState)
        : base(navigationService, communicator, alertService, appLogger, localizationService, appToolState)
    {
        _appToolState = appToolState;
        _parser = new RtsPsetParser();
        Psets = new ObservableRangeCollection<RtsPset>();
        // Any property change on the localization service runs OnLanguageChanged, not only a
        // change of language.
        LocalizationService.PropertyChanged += (_, _) => OnLanguageChanged();
    }

    #endregion

    #region Commands

    [RelayCommand]
    private async Task PsetSelected(RtsPset pset)
    {
        AppLogger.InformationLog($"Rts pset selected : Pset {pset.PsetNumber}");

        var actionItems = new List<TitleId>
        {
            new() {Id = _pset_View, Title = LocalizationService.GetValue(LocalizationKeys.ModifyStepPage_View_Pset)},
            new() {Id = _pset_Edit, Title = LocalizationService.GetValue(LocalizationKeys.Common_Edit_Pset)}
        };

        // Set active is offered only for a pset other than the one the tool reports as active. For
        // example, with pset 3 active, tapping pset 3 gives four items and tapping pset 5 gives
        // five.
        if (ActivePsetNumber != pset.PsetNumber)
            actionItems
                .Add(new TitleId
                {
                    Id = _toolbarId_SetActive,
                    Title = LocalizationService.GetValue(LocalizationKeys.Title_Set_Active)
                });

        actionItems.Add(new TitleId {Id = _toolbarId_LoadPset, Title = LocalizationService.GetValue(LocalizationKeys.Title_Load_Pset)});
        actionItems.Add(new TitleId {Id = _toolbarId_SavePset, Title = LocalizationService.GetValue(LocalizationKeys.Title_Save_Pset)});

        var action = await AlertService.DisplayMoreAction(actionItems);
        AppLogger.InformationLog("Pset action selected from action sheet : " + (action?.Title ?? "Not Selected"));
        // A null result means the sheet was closed without a choice, so nothing happens.
        if (action is null)
            return;

        await OnMoreActionSelected(action, pset);
    }

    [RelayCommand]
    private async Task ToolbarAsync()
    {
        AppLogger.InformationLog("Tool bar button clicked");

        var actionItems = new List<TitleId>();

        // Load, save and set active act on SelectedPset, so they are offered only on the setup
        // tab; Result is offered on either tab.
        if (SelectedTab == _psetSetupTabIndex)
        {
            actionItems.Add(new TitleId
                {Id = _toolbarId_LoadPset, Title = LocalizationService.GetValue(LocalizationKeys.Title_Load_Pset)});
            actionItems.Add(new TitleId
                {Id = _toolbarId_SavePset, Title = LocalizationService.GetValue(LocalizationKeys.Title_Save_Pset)});
            if (ActivePsetNumber != SelectedPset.PsetNumber)
                actionItems
                    .Add(new TitleId
                    {
                        Id = _toolbarId_SetActive,
                        Title = LocalizationService.GetValue(LocalizationKeys.Title_Set_Active)
                    });
        }

        actionItems.Add(new TitleId
        {
            Id = _toolbarId_Result,
            Title = LocalizationService.GetValue(LocalizationKeys.ResultPage_Title)
        });


        var action = await AlertService.DisplayMoreAction(actionItems);
        AppLogger.InformationLog("Tool bar action selected from action sheet : " + (action?.Title ?? "Not Selected"));

        if (action is null)
            return;

        // On the overview tab only Result can be chosen, and that case ignores the pset argument.
        await OnMoreActionSelected(action, SelectedPset);
    }

    #endregion

    #region Private function

    /// <summary>
    /// Reads the psets in number order and stops at the first failed read, returning false. The
    /// visible list is replaced only after every read has succeeded, so a partial result is never
    /// shown.
    /// </summary>
    private async Task<bool> FetchAllPsets()
    {
        AppLogger.InformationLog("Fetching the Rts psets started");
        // With a maximum of 8, the loop requests psets 1 to 8; psets are numbered from 1, not from
        // 0.
        var maxPset = AppToolState.MaxPset;
        SelectedTab = _overviewTabIndex;
        var rtsPsets = new List<RtsPset>();

        for (byte i = 1; i <= maxPset; i++)
        {
            var rtsPset = new RtsPset {PsetNumber = i};
            // A null result from SetToolMessage is treated as a failed read for the whole page.
            var parsedRtsPset = await SetToolMessage(_parser, rtsPset).ConfigureAwait(false);

            if (parsedRtsPset is null)
            {
                AppLogger.InformationLog("Rts pset fetch failed");
                await OnInitialDataFetchFailed().ConfigureAwait(false);
                return false;
            }

            rtsPsets.Add(parsedRtsPset);
        }

        ClearAndAddObservableRangeCollection(Psets, rtsPsets);

        AppLogger.InformationLog("Fetching the Rts psets completed");

        // The list is empty only when the maximum is below 1 and the loop never ran, which is also
        // reported as a failed fetch.
        if (!Psets.Any())
        {
            await OnInitialDataFetchFailed().ConfigureAwait(false);
            return false;
        }

        SetPsetData(Psets[0]); //Default the first pset in the parameter tab
        return true;
    }

    /// <summary>
    /// If no dynamic info comes back, ActivePsetNumber keeps its previous value.
    /// </summary>
    private async Task KnowActivePset()
    {
        AppLogger.InformationLog("Fetching the tool dynamic info");
        var toolDynamicInfo = await GetToolDynamicInfo(this, _appToolState, AppLogger).ConfigureAwait(false);
        if (toolDynamicInfo is not null)
        {
            ActivePsetNumber = toolDynamicInfo.ActivePset;
            AppLogger.InformationLog($"Active pset number : {ActivePsetNumber}");
        }
    }

    /// <summary>
    /// Load, save and result map to a route and navigate. Set active, view and edit act in place
    /// and leave route null. An unknown id falls through and does nothing.
    /// </summary>
    private async Task OnMoreActionSelected(TitleId actionItem, RtsPset rtsPset)
    {
        string? route = null;
        var data = new Dictionary<string, object>();

        switch (actionItem.Id)
        {
            case _toolbarId_LoadPset:
                route = "LoadPsetPage";
                // Load and save pages receive the pset under the key "RtsPset".
                data.Add("RtsPset", rtsPset);
                break;
            case _toolbarId_SavePset:
                route = "SavePsetPage";
                data.Add("RtsPset", rtsPset);
                break;
            case _toolbarId_SetActive:
                await SetPsetActive(rtsPset.PsetNumber).ConfigureAwait(false);
                break;
            case _toolbarId_Result:
                route = "ResultPage";
                break;
            case _pset_View:
                // View and edit both switch to the setup tab and load the pset; edit also calls
                // the inherited OnEdit.
                SelectedTab = _psetSetupTabIndex;
                SetPsetData(rtsPset);
                break;
            case _pset_Edit:
                SelectedTab = _psetSetupTabIndex;
                SetPsetData(rtsPset);
                OnEdit();
                break;
        }

        if (route is null)
            return;

        await NavigationService.NavigateAsync(route, data).ConfigureAwait(false);
    }

    /// <summary>
    /// Every change of the shown pset in this class goes through here, so the setup tab data is
    /// always rebuilt for the new selection.
    /// </summary>
    private void SetPsetData(RtsPset pset)
    {
        SelectedPset = pset;
        InitialisePsetSetupData();
    }

    #endregion

    #region Override function

    /// <summary>
    ///     Function to intialise data.
    /// </summary>
    private async Task IntialiseData()
    {
        // The finally block dismisses the loader even when fetching throws or has already sent the
        // user to the dashboard.
        try
        {
            AppLogger.InformationLog("Initialise data started");
            await AlertService.StartLoader(LocalizationService.GetValue(LocalizationKeys.Common_Loader_Title)).ConfigureAwait(false);

            if (await FetchAllPsets().ConfigureAwait(false))
            {
                // The active pset is queried only after all psets were read successfully.
                await KnowActivePset().ConfigureAwait(false);
                AppLogger.InformationLog("Initialise data completed");
            }
        }
        finally
        {
            await AlertService.DismissLoader().ConfigureAwait(false);
        }
    }

    protected override async Task OnInitialDataFetchFailed()
    {
        await AlertService.DisplayToast(LocalizationService.GetValue(LocalizationKeys.Common_Fetch_Failed))
            .ConfigureAwait(false);
        await NavigationService.NavigateAsync("DashboardPage", false, true).ConfigureAwait(false);
    }

    /// <summary>
    /// After a save the page returns to the overview. The entry equal to SelectedPset is replaced
    /// by the saved pset; if no entry matches, the whole list is reloaded through OnNavigatedTo.
    /// </summary>
    protected override void OnPsetSavedSuccess(RtsPset rtsPset)
    {
        base.OnPsetSavedSuccess(rtsPset);
        SelectedTab = _overviewTabIndex;
        var pSetIndex = Psets.IndexOf(SelectedPset);
        
        if(pSetIndex != -1)
            Psets[pSetIndex] = rtsPset;
        else
            OnNavigatedTo();
    }
    
    /// <summary>
    /// Refresh reuses the full initialisation, loader included.
    /// </summary>
    protected override async Task OnRefresh()
    {
        AppLogger.InformationLog("Refresh initialise data started");
        await IntialiseData().ConfigureAwait(false);
        AppLogger.InformationLog("Refresh initialise data completed");
    }
    
    /// <summary>
    ///     This method is called each time when this page is navigated.
    /// </summary>
    public override void OnNavigatedTo()
    {
        base.OnNavigatedTo();
        // Starts loading without blocking the navigation callback; the handler passed to Await
        // rethrows any exception.
        IntialiseData().Await(ex => throw ex);
    }


    #endregion
}
