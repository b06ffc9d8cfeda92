/*
 * Shows a searchable list of error codes for two tool families, with one tab per family. On
 * navigation both lists are loaded through ErrorCodeHelper and the first tab is selected. The
 * tab-change handler then points _selectedErrorCodes at the matching list and refreshes the bound
 * ErrorCodes collection, which the search command filters by code. Loading must happen before a
 * tab is selected, because Search reads _selectedErrorCodes.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Logger;
using InsightConnect.Common.Observable;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Database;
using InsightConnect.ViewModels.Helpers;

namespace InsightConnect.ViewModels.Utilities;

public partial class ErrorCodePageViewModel : BasePageViewModel
{
    #region Constants
    /// <summary>
    /// Tab indices as the view uses them; any other SelectedTab value leaves _selectedErrorCodes
    /// unchanged.
    /// </summary>
    private const int RtsCodeTabIndex = 0;
    private const int QxCodeTabIndex = 1;
    #endregion

    #region Private Data Members
    private IEnumerable<ErrorCode>? _qxErrorCodes;
    private IEnumerable<ErrorCode>? _rtsErrorCodes;

    /// <summary>
    /// Holds the list for the active tab; Search always filters this source, not the bound
    /// collection, so clearing a search can restore every entry.
    /// </summary>
    private IEnumerable<ErrorCode>? _selectedErrorCodes;
    #endregion
    
    public ErrorCodePageViewModel(INavigationService navigationService, ICommunicator communicator, IAlertService alertService, IAppLogger appLogger, ILocalizationService localizationService) : base(navigationService, communicator, alertService, appLogger, localizationService)
    {
        ErrorCodes = new ObservableRangeCollection<ErrorCode>();
    }

    #region Private Properties
    [ObservableProperty] private ObservableRangeCollection<ErrorCode> _errorCodes;

    [ObservableProperty] private string _searchText = string.Empty;

    /// <summary>
    /// Starts at -1 so that setting it to 0 on navigation counts as a change and runs
    /// OnSelectedTabChanged.
    /// </summary>
    [ObservableProperty] private int _selectedTab = -1;
    #endregion

    #region Relay Commands
    [RelayCommand]
    private void Search()
    {
        var input = SearchText;

        // Blank or whitespace-only input restores the whole list for the active tab.
        if (string.IsNullOrWhiteSpace(input))
        {
            SetItemSource(_selectedErrorCodes);
            return;
        }

        input = input.Trim();

        AppLogger.InformationLog($"Error code searched | Input : {input}");

        // Case-insensitive substring match on the code, so input "e12" keeps a code "E123". The
        // null-forgiving operator relies on a tab having been selected first.
        var errorCodes = _selectedErrorCodes!.Where(e => e.Code.Contains(input, System.StringComparison.OrdinalIgnoreCase));
        SetItemSource(errorCodes);
    }
    #endregion

    #region Helpers
    private void SetItemSource(IEnumerable<ErrorCode>? errorCodes)
    {
        ClearAndAddObservableRangeCollection(ErrorCodes, errorCodes);
    }

    private void GetErrorCodes()
    {
        var faultsHelper = new ErrorCodeHelper(LocalizationService);

        _qxErrorCodes = faultsHelper.GetErrorCodes(ToolFamily.QX);
        _rtsErrorCodes = faultsHelper.GetErrorCodes(ToolFamily.Revolution);
    }
    #endregion

    #region Event Handlers

    partial void OnSelectedTabChanged(int value)
    {
        switch (value)
        {
            case RtsCodeTabIndex:
                AppLogger.InformationLog("Changed to Rts tab");
                _selectedErrorCodes = _rtsErrorCodes;
                break;

            case QxCodeTabIndex:
                AppLogger.InformationLog("Changed to QX tab");
                _selectedErrorCodes = _qxErrorCodes;
                break;
        }

        // With no search text the full list is shown by running Search. Otherwise the search text
        // is cleared, so the new tab's list is not filtered with the old tab's input.
        if (string.IsNullOrEmpty(SearchText))
        {
            if (SearchCommand.CanExecute(null))
            {
                SearchCommand.Execute(null);
            }
        }
        else
        {
            SearchText = string.Empty;
        }
    }
    #endregion

    #region Overrides

    public override void OnNavigatedTo()
    {
        base.OnNavigatedTo();
        GetErrorCodes();

        SelectedTab = RtsCodeTabIndex;
    }
    #endregion
}
