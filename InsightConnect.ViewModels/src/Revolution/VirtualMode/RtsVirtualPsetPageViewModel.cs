/*
 * Edits a single pset passed in through navigation rather than read from the tool, reusing the
 * inherited setup logic. The pset arrives in the "RtsPset" query entry and is loaded into the
 * setup data. A successful save returns to the previous page.
 */
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Extensions;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Common.Logger;

namespace InsightConnect.ViewModels.Revolution.VirtualMode;

public class RtsVirtualPsetPageViewModel : PsetSetupViewModel
{
    #region Constructor

    /// <summary>
    ///     Initializes a new instance of the <see cref="RtsVirtualPsetPageViewModel" /> class.
    /// </summary>
    /// <param name="navigationService">Navigation service.</param>
    /// <param name="communicator">Communicator object.</param>
    /// <param name="alertService">Alert service.</param>
    /// <param name="appLogger">The application logger.</param>
    /// <param name="localizationService">Localization service.</param>
    public RtsVirtualPsetPageViewModel(INavigationService navigationService, ICommunicator communicator,
        IAlertService alertService, IAppLogger appLogger, ILocalizationService localizationService, IAppToolState appToolState)
        : base(navigationService, communicator, alertService, appLogger, localizationService, appToolState)
    {
    }

    #endregion

    #region Class Functions

    protected override void OnPsetSavedSuccess(RtsPset rtsPset)
    {
        base.OnPsetSavedSuccess(rtsPset);
        // Goes back without awaiting; the handler passed to Await rethrows any exception.
        NavigationService.GoBackAsync().Await(ex => throw ex);
    }

    public override void OnApplyQueryAttributes(IDictionary<string, object> query)
    {
        AppLogger.InformationLog("Query attributes received");
        // Without the key, the selection and setup data stay as they were.
        if (query.ContainsKey("RtsPset"))
        {
            // The cast throws InvalidCastException if the entry holds anything other than an
            // RtsPset.
            SelectedPset = (RtsPset) query["RtsPset"];
            InitialisePsetSetupData();
        }
    }

    #endregion
}
