/*
 * View model for a page that applies one torque level to chosen psets on a connected tool. When
 * navigation passes a "Torque" value, it stores the level and reads each pset from 1 up to the
 * tool's max pset count through the shared parser. It then builds one switch row per pset, titled
 * with that pset's current torque level. Apply writes the stored level to each switched-on pset in
 * turn and stops at the first failed response. It then shows a success or failure toast and
 * returns to the dashboard only on success.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.Common.Observable;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Models.UiModels;

namespace InsightConnect.ViewModels.Revolution.TorqueEstimator;

public partial class EstimatorPsetPageViewModel : BasePageViewModel
{
    #region Constructor

    public EstimatorPsetPageViewModel(INavigationService navigationService
        , ICommunicator communicator
        , IAlertService alertService
        , IAppLogger appLogger
        , ILocalizationService localizationService
        , IAppToolState appToolState) : base(
        navigationService, communicator, alertService, appLogger, localizationService)
    {
        _appToolState = appToolState;
        _parser = new RtsPsetParser();
    }

    #endregion

    #region Command

    [RelayCommand]
    private async Task Apply()
    {
        AppLogger.InformationLog("Apply button clicked");

        await OnTorqueApplyToPset().ConfigureAwait(false);
    }

    #endregion

    #region Method

    private async Task OnTorqueApplyToPset()
    {
        // With no row switched on, nothing is written and no toast or navigation happens.
        if (!Psets.Any(p => p.SwitchValue))
        {
            return;
        }

        AppLogger.InformationLog($"Applying the torque to selected psets | Torque level : {_torqueLevel}");

        bool isSuccess = false;
        IEnumerable<TitleValueSwitch> selectedPsetsSwitchValue = Psets.Where(p => p.SwitchValue);

        // The query is deferred, so rows are mapped back to fetched psets by pset number only when
        // the loop runs, after the loader has started.
        IEnumerable<RtsPset> selectedPsets = selectedPsetsSwitchValue.Select(psetValue => _rtsPsets.First(r => r.PsetNumber == ((TitleId)psetValue).Id));

        try
        {
            await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Saving"))
                .ConfigureAwait(false);
            foreach (RtsPset pset in selectedPsets)
            {
                // The byte cast keeps only the low 8 bits, so a level of 300 would be sent as 44.
                pset.TorqueLevel = (byte)_torqueLevel;
                BaseRtsSetResponse? response = await this.SetToolMessage<BaseRtsSetResponse>(_parser, pset, true)
                    .ConfigureAwait(false);
                // A null response or IsSuccess false ends the loop. Psets written before it keep
                // their new level.
                if (response is not { IsSuccess: true })
                {
                    isSuccess = false;
                    break;
                }

                // isSuccess finishes true only when every selected pset returned success.
                isSuccess = response.IsSuccess;
            }
        }
        finally
        {
            await AlertService.DismissLoader().ConfigureAwait(false);
        }

        string message = isSuccess ? LocalizationService.GetValue("Common_SaveToolData_Success") :
            LocalizationService.GetValue("Common_SaveToolData_Failed");
        await AlertService.DisplayToast(message).ConfigureAwait(false);

        AppLogger.InformationLog($"Applying torque to psets toast message : {message}");

        if (isSuccess)
        {
            // On failure the user stays on this page with the current selections.
            await NavigationService.NavigateAsync("DashboardPage", true, true).ConfigureAwait(false);
        }
    }

    private async Task InitialiseData()
    {
        AppLogger.InformationLog("Initialise data started");

        int maxPset = _appToolState.MaxPset;
        _rtsPsets = new List<RtsPset>();
        // Both collections are replaced on each initialise, so an earlier query's data does not
        // carry over.
        Psets = new ObservableRangeCollection<TitleValueSwitch>();

        try
        {
            await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Title")).ConfigureAwait(false);

            // Pset numbers start at 1. A max of 0 sends no requests and leaves an empty list.
            for (byte currentPset = 1; currentPset <= maxPset; currentPset++)
            {
                var fetchRtsPset = new RtsPset { PsetNumber = currentPset };
                RtsPset? rtsPset = await this.SetToolMessage<RtsPset>(_parser, fetchRtsPset, false).ConfigureAwait(false);
                if (rtsPset == null)
                {
                    AppLogger.InformationLog("Rts pset fetch failed");
                    // One failed read abandons the whole load, and Psets stays empty. The finally
                    // block still dismisses the loader.
                    await OnInitialDataFetchFailed();
                    return;
                }

                _rtsPsets.Add(rtsPset);
            }

            IEnumerable<TitleValueSwitch> psetCollections = _rtsPsets.Select(p => new TitleValueSwitch
            {
                Id = p.PsetNumber,
                Title = $"T{p.TorqueLevel}",
                SwitchValue = false
            });

            ClearAndAddObservableRangeCollection(Psets, psetCollections);

            AppLogger.InformationLog("Initialise data completed");
        }
        finally
        {
            await AlertService.DismissLoader().ConfigureAwait(false);
        }
    }

    #endregion

    #region Query Attribute Override

    public override void OnApplyQueryAttributes(IDictionary<string, object> query)
    {
        AppLogger.InformationLog("Query attributes received");

        if (query.ContainsKey("Torque"))
        {
            // The value must be a boxed int, or the cast throws. Without the key, the previous
            // level and data stay as they were.
            _torqueLevel = (int)query["Torque"];
            // Loading starts without blocking this method, and the handler rethrows any exception
            // it receives.
            InitialiseData().Await(ex => throw ex);
        }
    }

    #endregion

    #region Members

    /// <summary>
    /// The toolkit generates a public Psets property that raises change notification when the
    /// collection is replaced.
    /// </summary>
    [ObservableProperty]
    private ObservableRangeCollection<TitleValueSwitch> _psets;

    private int _torqueLevel;
    /// <summary>
    /// Holds the fetched psets in the same order as Psets. Apply looks them up here and writes to
    /// them.
    /// </summary>
    private List<RtsPset> _rtsPsets;
    private RtsPsetParser _parser;
    private readonly IAppToolState _appToolState;

    #endregion
}
