/*
 * Builds the tool setup menu for the connected tool and sends a chosen entry to its setup page.
 * Each time the page is shown, OnNavigatedTo starts InitialiseData. Under a loader, that fetches
 * settings from the tool by ToolFamily, caches them in IAppToolState and in fields, and then fills
 * Sections. A failed fetch shows a toast and goes to the dashboard instead of filling the menu.
 * Menu entries carry fixed numeric ids, and OnSectionSelected maps each id, together with the tool
 * family stored while loading, to a page name and any settings that page is given.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.Common.Observable;
using InsightConnect.DataServices.Parsers.QX;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Models.UiModels;

namespace InsightConnect.ViewModels.ToolSetup;

public partial class ToolSetupLandingPageViewModel : BasePageViewModel
{
    private readonly IAppToolState _appToolState;
    /// <summary>
    /// Parsers are created once and reused on every load of this view model.
    /// </summary>
    private readonly GeneralSettingParser _generalSettingParser;
    private readonly RadioSettingParser _radioSettingParser;

    /// <summary>
    /// Kept after loading so the EOR and wireless pages can be handed the objects that were
    /// fetched.
    /// </summary>
    private GeneralSetting? _generalSetting;
    private RadioSetting? _radioSetting;
    private RtsToolSetting? _rtsToolSetting;
    /// <summary>
    /// Captured at the start of InitialiseData and read by OnSectionSelected, so it reflects the
    /// family at the last load.
    /// </summary>
    private ToolFamily _toolFamily;

    [ObservableProperty] private ObservableRangeCollection<TitleId> _sections;

    /// <summary>
    /// Section ids shared by SetSections and OnSectionSelected; a listed id that the switch does
    /// not handle makes selecting it do nothing.
    /// </summary>
    const int _generalSetupId = 1;
    const int _interfaceSetupId = 2;
    const int _eorSetupId = 3;
    const int _wirelessSetupId = 4;
    const int _passcodeSetupId = 5;
    const int _wifiSetupId = 6;

    public ToolSetupLandingPageViewModel(INavigationService navigationService, ICommunicator communicator, IAlertService alertService, IAppLogger appLogger,
        ILocalizationService localizationService, IAppToolState appToolState)
        : base(navigationService, communicator, alertService, appLogger, localizationService)
    {
        _appToolState = appToolState;

        _generalSettingParser = new();
        _radioSettingParser = new();

        // Starts empty and is filled only by a successful load.
        Sections = [];
    }

    [RelayCommand]
    private async Task SectionSelected(TitleId section)
    {
        AppLogger.InformationLog($"Section selected : {section.Title}");

        await OnSectionSelected(section).ConfigureAwait(false);
    }

    private async Task InitialiseData()
    {
        _toolFamily = _appToolState.ToolFamily;

        try
        {
            await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Title")).ConfigureAwait(false);

            // Only QX and Revolution have loaders; any other family leaves Sections untouched, and
            // the loader is just shown and dismissed.
            var actions = new Dictionary<ToolFamily, Func<Task>>
            {
                { ToolFamily.QX, InitialiseQxData },
                { ToolFamily.Revolution, InitialiseRtsData }
            };

            if (actions.ContainsKey(_toolFamily))
            {
                await actions[_toolFamily]().ConfigureAwait(false);
            }
        }
        finally
        {
            // Dismissed even when loading throws.
            await AlertService.DismissLoader().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// A QX tool with wireless present and Wi-Fi gets ids 1, 2, 3, 4, 5, 6, while a Revolution tool
    /// without Wi-Fi gets only 1 and 2. The new list replaces the whole collection.
    /// </summary>
    private void SetSections(ToolFamily toolFamily)
    {
        var sections = new List<TitleId>
        {
            new() { Id = _generalSetupId, Title = LocalizationService.GetValue("GeneralSetupPage_Title") },
            new() { Id = _interfaceSetupId, Title = LocalizationService.GetValue("InterfaceSetupPage_Title") },
        };

        if (toolFamily == ToolFamily.QX)
        {
            sections.Add(new TitleId { Id = _eorSetupId, Title = LocalizationService.GetValue("EorSetupPage_Title") });

            // A null CurrentStatus counts as no wireless.
            if (_appToolState.CurrentStatus?.WirelessPresentFlag == true)
            {
                sections.Add(new TitleId { Id = _wirelessSetupId, Title = LocalizationService.GetValue("WirelessSetupPage_Title") });
            }

            sections.Add(new TitleId { Id = _passcodeSetupId, Title = LocalizationService.GetValue("PasscodeSetupPage_Title") });
        }

        if (_appToolState.IsWifiTool)
        {
            sections.Add(new TitleId { Id = _wifiSetupId, Title = LocalizationService.GetValue("WifiSetupPage_Title") });
        }

        ClearAndAddObservableRangeCollection(Sections, sections);
    }

    private async Task InitialiseQxData()
    {
        AppLogger.InformationLog($"Initialise Qx tool data started");

        var flashMemory = _appToolState.FlashMemory;

        if (flashMemory is not null)
        {
            // Radio settings are requested only after general settings arrive, so a failed first
            // request skips the second.
            _generalSetting = await SetToolMessage(_generalSettingParser,
                new GeneralSetting(null) { PageId = flashMemory.GeneralSettingStartPage }).ConfigureAwait(false);

            if (_generalSetting is not null)
            {
                _radioSetting = await SetToolMessage(_radioSettingParser,
                    new RadioSetting(null) { PageId = flashMemory.RadioSettingStartPage }).ConfigureAwait(false);
            }
        }

        // Both settings are needed before the menu is built, because the EOR and wireless entries
        // pass them on.
        if (_generalSetting is null || _radioSetting is null)
        {
            AppLogger.InformationLog($"General setting or radio setting fetch failed");
            await OnInitialDataFetchFailed().ConfigureAwait(false);

            return;
        }

        // Only the general settings go into shared state; the radio settings stay in this view
        // model.
        _appToolState.SetGeneralSetting(_generalSetting);

        SetSections(ToolFamily.QX);

        AppLogger.InformationLog($"Initialise Qx tool data completed");
    }

    private async Task InitialiseRtsData()
    {
        AppLogger.InformationLog($"Initialise Rts tool data started");

        // The request object is null here, unlike the QX fetches, which name a flash page.
        _rtsToolSetting = await SetToolMessage<RtsToolSetting>(new RtsToolSettingParser(),
            null);

        if (_rtsToolSetting is null)
        {
            AppLogger.InformationLog($"Rts tool setting fetch failed");
            await OnInitialDataFetchFailed().ConfigureAwait(false);

            return;
        }

        _appToolState.SetRtsToolSetting(_rtsToolSetting);

        SetSections(ToolFamily.Revolution);

        AppLogger.InformationLog($"Initialise Rts tool data completed");
    }

    private async Task OnSectionSelected(TitleId section)
    {
        string? page = null;
        var navigationParameters = new Dictionary<string, object>();

        // The general and interface entries depend on the tool family, and every other id maps to
        // one page. An unmatched id, or ids 1 and 2 under a family other than QX or Revolution,
        // leaves page null.
        switch (section.Id)
        {
            case _generalSetupId when _toolFamily == ToolFamily.QX:
                page = "GeneralSetupPage";
                break;

            case _generalSetupId when _toolFamily == ToolFamily.Revolution:
                page = "RtsGeneralSetupPage";
                break;

            case _interfaceSetupId when _toolFamily == ToolFamily.QX:
                page = "InterfaceSetupPage";
                break;

            case _interfaceSetupId when _toolFamily == ToolFamily.Revolution:
                page = "RtsInterfaceSetupPage";
                break;

            case _eorSetupId:
                page = "EorSetupPage";
                // The null-forgiving operator relies on SetSections adding id 3 only after a QX
                // load in which both settings were fetched.
                navigationParameters.Add("GeneralSetting", _generalSetting!);
                break;

            case _wirelessSetupId:
                page = "WirelessSetupPage";
                // Same reliance as the EOR entry: id 4 is added only after a QX load that fetched
                // the radio settings.
                navigationParameters.Add("RadioSetting", _radioSetting!);
                break;

            case _passcodeSetupId:
                page = "PasscodeSetupPage";
                break;

            case _wifiSetupId:
                page = "WifiSetupPage";
                break;
        }

        if (page is null)
        {
            return;
        }

        await NavigationService.NavigateAsync(page, navigationParameters).ConfigureAwait(false);
    }

    protected override async Task OnInitialDataFetchFailed()
    {
        await AlertService.DisplayToast(LocalizationService.GetValue("Common_Fetch_Failed"));
        // Leaves this page for the dashboard after the toast.
        await NavigationService.NavigateAsync("DashboardPage", true, true).ConfigureAwait(false);
    }

    public override void OnNavigatedTo()
    {
        base.OnNavigatedTo();

        // Runs on every navigation to the page, so coming back from a setup page fetches the
        // settings again. The task is handed to the Await extension with a callback that rethrows
        // any exception passed to it.
        InitialiseData().Await(ex => { throw ex; });
    }
}
