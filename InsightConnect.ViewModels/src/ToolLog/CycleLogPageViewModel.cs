/*
 * Backs a page that lists the cycle log files in the tool log folder and lets the user open, share
 * or delete each one. While a tool is connected, the user can also go to log retrieval or clear
 * the logs held on the tool. The list is loaded from the file service at construction and loaded
 * again when navigation passes a "CanRefresh" query key. The toolbar and the per-file actions both
 * show an action sheet and map the chosen entry to a handler. Clearing sends a command chosen by
 * tool family through the base class's SetToolMessage and reports the result in a toast.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Logger;
using InsightConnect.Common.Observable;
using InsightConnect.DataServices.Parsers.Base;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Files;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Models.UiModels;

namespace InsightConnect.ViewModels.ToolLog;

public partial class CycleLogPageViewModel : BasePageViewModel
{
    // Services

    private readonly IFileService _fileService;
    /// <summary>
    /// Read only in ClearCycleLogs, to choose which command type and parser are sent.
    /// </summary>
    private readonly IAppToolState _appToolState;

    // Toolbar item ids

    private const int _toolbarId_RetrieveCycleLog = 1;

    /// <summary>
    /// These ids are the case labels in OnToolbarAction, so an id without a case there would do
    /// nothing when chosen.
    /// </summary>
    private const int _toolbarId_ClearCycleLog = 2;

    // Observable properties

    [ObservableProperty]
    private ObservableRangeCollection<FileDetail> _cycleLogs;

    // Constructor
    public CycleLogPageViewModel(INavigationService navigationService, ICommunicator communicator,
        IAlertService alertService, IAppLogger appLogger, ILocalizationService localizationService,
        IFileService fileService, IAppToolState appToolState
    ) : base(navigationService, communicator, alertService, appLogger, localizationService)
    {
        _fileService = fileService;
        _appToolState = appToolState;

        // Created before InitialiseData runs, because that call fills this collection instead of
        // replacing it.
        CycleLogs = new ObservableRangeCollection<FileDetail>();

        InitialiseData();
    }

    // Commands

    [RelayCommand(CanExecute = nameof(CanExecuteToolbar))]
    private async Task ToolbarAsync()
    {
        AppLogger.InformationLog("Toolbar clicked");
        var actionItems = new List<TitleId>();

        // Only allow toolbar actions when tool is connected
        if (!IsToolConnected)
        {
            // Repeats the CanExecuteToolbar test when the command runs, so a click that arrives
            // while disconnected ends here without showing a sheet.
            return;
        }

        actionItems.Add(new TitleId
            { Id = _toolbarId_RetrieveCycleLog, Title = LocalizationService.GetValue("RetrieveCycleLogPage_Title") });
        actionItems.Add(new TitleId
            { Id = _toolbarId_ClearCycleLog, Title = LocalizationService.GetValue("CycleLogPage_ClearCycleLog") });

        var actionAlert = await AlertService.DisplayMoreAction(actionItems);
        AppLogger.InformationLog("Toolbar action selected from action sheet : " + (actionAlert?.Title ?? "Not Selected"));
        // A null result means the sheet was dismissed without a choice.
        if (actionAlert == null)
        {
            return;
        }

        await OnToolbarAction(actionAlert);
    }

    [RelayCommand]
    private async Task LogSelectedAsync(FileDetail fileDetail)
    {
        AppLogger.InformationLog("Log file selected");
        // The localized labels are the keys, so the text the sheet returns can index straight into
        // this dictionary. If two labels localized to the same text, the collection initializer's
        // Add would throw on the duplicate key.
        var logSelectedMappings = new Dictionary<string, Func<FileDetail, Task>>
        {
            {
                LocalizationService.GetValue("Common_Open"),
                OpenLogFile
            },
            {
                LocalizationService.GetValue("Common_Share"),
                ShareLogFile
            },
            {
                LocalizationService.GetValue("Common_Delete"),
                DeleteLogFile
            }
        };

        var actionSelected = await AlertService.DisplayActionSheet(fileDetail.Name,
            LocalizationService.GetValue("Common_Cancel"), [..logSelectedMappings.Keys]).ConfigureAwait(false);
        AppLogger.InformationLog("Log file action selected from action sheet : " + (actionSelected ?? "Not Selected"));

        // Cancel is recognised by its localized text, the same way the action labels are matched.
        if (actionSelected == null || actionSelected == LocalizationService.GetValue("Common_Cancel"))
        {
            return;
        }

        // Any other returned text must be one of the dictionary keys, or the indexer throws
        // KeyNotFoundException.
        await logSelectedMappings[actionSelected](fileDetail).ConfigureAwait(false);
    }

    // Private methods

    private async Task OnToolbarAction(TitleId actionItem)
    {
        // Ids that match neither constant fall through the switch with no action.
        switch (actionItem.Id)
        {
            case _toolbarId_RetrieveCycleLog:
                await NavigationService.NavigateAsync("RetrieveCycleLogPage").ConfigureAwait(false);
                break;
            case _toolbarId_ClearCycleLog:
                await ClearCycleLogs().ConfigureAwait(false);
                break;
        }
    }

    private Task OpenLogFile(FileDetail fileDetail)
    {
        return _fileService.OpenFile(fileDetail.Name, fileDetail.FilePath);
    }

    private Task ShareLogFile(FileDetail fileDetail)
    {
        return _fileService.ShareFile(LocalizationService.GetValue("CycleLogPage_Title"), fileDetail.FilePath);
    }

    private async Task DeleteLogFile(FileDetail fileDetail)
    {
        if (!await AlertService.DisplayAlert(
                LocalizationService.GetValue("Common_Alert_Title"),
                string.Format(LocalizationService.GetValue("Common_Delete_Message"), fileDetail.Name),
                LocalizationService.GetValue("Common_Yes"),
                LocalizationService.GetValue("Common_No")).ConfigureAwait(false))
        {
            AppLogger.InformationLog("Delete action cancelled");
            return;
        }

        AppLogger.InformationLog("Delete action confirmed");
        // The entry leaves the list only when DeleteFile returns true. On false the file stays
        // listed and the user sees no message.
        if (_fileService.DeleteFile(fileDetail.FilePath))
        {
            AppLogger.InformationLog("File deleted successfully");
            CycleLogs.Remove(fileDetail);
        }
    }

    private async Task ClearCycleLogs()
    {
        if (!await AlertService.DisplayAlert(
                LocalizationService.GetValue("Common_Alert_Title"),
                LocalizationService.GetValue("CycleLogPage_ClearCycleLog_Confirmation"),
                LocalizationService.GetValue("Common_Yes"),
                LocalizationService.GetValue("Common_No")).ConfigureAwait(false))
        {
            AppLogger.InformationLog("Clear tool cycle logs action cancelled");
            return;
        }

        try
        {
            AppLogger.InformationLog("Clear tool cycle logs action confirmed");
            // The loader starts inside the try, so the finally block dismisses it even if the send
            // throws.
            await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Title")).ConfigureAwait(false);

            // Stays false for any tool family other than QX and Revolution, so those families
            // always get the failure toast.
            var isSuccess = false;
            if (_appToolState.ToolFamily == ToolFamily.QX)
            {
                AppLogger.InformationLog("Clearing QX tool cycle logs");

                var cmdRequest = new QXBaseCommandPage { Command = (byte)SpecificCommand.ClearCycleLog };

                var cycleLogsResponse = await SetToolMessage(new QxBaseCommandParser(), cmdRequest, isSetPack: true)
                    .ConfigureAwait(false);
                // For QX, any non-null response counts as success.
                isSuccess = cycleLogsResponse != null;
            }
            else if (_appToolState.ToolFamily == ToolFamily.Revolution)
            {
                AppLogger.InformationLog("Clearing Rts tool cycle logs");

                var cmdRequest = new McCommand { Command = SpecificCommand.ClearCycleLog };

                var getResponse = await SetToolMessage(new McCommandParser(ToolFamily.Revolution), cmdRequest, isSetPack: true)
                    .ConfigureAwait(false);
                // For Revolution, the response must be non-null and also report IsSuccess.
                if (getResponse != null)
                {
                    isSuccess = getResponse.IsSuccess;
                }
            }


            var toastMessage = isSuccess
                ? LocalizationService.GetValue("CycleLogPage_ClearCycleLog_Success")
                : LocalizationService.GetValue("CycleLogPage_ClearCycleLog_Failure");
            AppLogger.InformationLog("Clearing cycle logs toast message : " + toastMessage);
            await AlertService.DisplayToast(toastMessage).ConfigureAwait(false);
        }
        finally
        {
            await AlertService.DismissLoader().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Drives the toolbar command's enabled state. It is evaluated again when
    /// NotifyCanExecuteChanged is raised in OnNavigatedTo.
    /// </summary>
    private bool CanExecuteToolbar()
    {
        return IsToolConnected;
    }

    private void InitialiseData()
    {
        AppLogger.InformationLog("Initialise data started");
        // Replaces the displayed items with the file details read from the tool log folder.
        ClearAndAddObservableRangeCollection(CycleLogs, _fileService.GetFileDetails(FileConstants.ToolLogFolder));
        AppLogger.InformationLog("Initialise data ended");
    }

    public override void OnApplyQueryAttributes(IDictionary<string, object> query)
    {
        // Only the presence of the key matters here; its value is never read.
        if (query.ContainsKey("CanRefresh"))
        {
            InitialiseData();
        }
    }

    public override void OnNavigatedTo()
    {
        // The base navigation handling runs first, and the command's status is refreshed after it.
        base.OnNavigatedTo();

        // Check whether the command can execute, once the view is visible and parent communicator is connected,
        // This will ensure that the toolbar item once tool is connected will sync with the tool connection status 
        ToolbarCommand.NotifyCanExecuteChanged();
    }
}
