/*
 * Builds the list of log sections on each visit and opens the page of the tapped section. The
 * cycle log entry is always listed, and the tool log entry is added only while a tool is
 * connected. Rebuilding in OnNavigatedTo keeps the list in step with the connection.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Constants;
using InsightConnect.Common.Logger;
using InsightConnect.Common.Observable;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.UiModels;

namespace InsightConnect.ViewModels.ToolLog;

/// <summary>
/// Chooses between the cycle log and the tool log. The tool log is read from the tool, so it is
/// offered only while one is connected; saved cycle logs can be opened offline.
/// </summary>
public partial class ToolLogLandingPageViewModel : BasePageViewModel
{
    /// <summary>
    /// These ids only tell the sections apart in SectionSelected; they are not sent to the tool.
    /// </summary>
    private const int _cycleLogId = 1;
    private const int _toolLogId = 2;

    [ObservableProperty] private ObservableRangeCollection<TitleId> _sections;

    public ToolLogLandingPageViewModel(INavigationService navigationService, ICommunicator communicator, IAlertService alertService,
        IAppLogger appLogger, ILocalizationService localizationService)
        : base(navigationService, communicator, alertService, appLogger, localizationService)
    {
        Sections = [];
        Title = LocalizationService.GetValue(LocalizationKeys.ToolLogLandingPage_Title);
    }

    [RelayCommand]
    private async Task SectionSelected(TitleId section)
    {
        AppLogger.InformationLog($"Section selected : {section.Title}");
        // Any id other than the tool log's opens the cycle log page.
        await NavigationService.NavigateAsync(section.Id == _toolLogId ? PageRoutes.ToolLogPage : PageRoutes.CycleLogPage).ConfigureAwait(false);
    }

    public override void OnNavigatedTo()
    {
        base.OnNavigatedTo();

        // The cycle log comes first and is always present, since saved cycle logs need no
        // connection.
        List<TitleId> sections = [new TitleId { Id = _cycleLogId, Title = LocalizationService.GetValue(LocalizationKeys.CycleLogPage_Title) }];
        if (IsToolConnected)
            sections.Add(new TitleId { Id = _toolLogId, Title = LocalizationService.GetValue(LocalizationKeys.ToolLogPage_Title) });

        // The contents are replaced on each visit, so returning after a disconnect drops the tool
        // log entry.
        ClearAndAddObservableRangeCollection(Sections, sections);
    }
}
