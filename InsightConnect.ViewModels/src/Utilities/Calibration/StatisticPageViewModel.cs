/*
 * Shows process-capability figures for a set of calibration readings against the torque limits of
 * an Eor. Cp and Cpk are computed once from the tool values and once from the measured values.
 * Both inputs arrive together through query attributes, which then run InitialiseData to compute
 * averages, population standard deviations and the two indices, each rounded to two places. A
 * warning flag is raised when there are fewer than 30 readings.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using InsightConnect.Common.Logger;
using InsightConnect.DataServices.Converters;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.Services;

namespace InsightConnect.ViewModels.Utilities.Calibration
{

    public partial class StatisticPageViewModel : BasePageViewModel
    {
        #region Variables

        /// <summary>
        /// Both fields are set only together in OnApplyQueryAttributes; InitialiseData dereferences
        /// them without null checks.
        /// </summary>
        private IEnumerable<Models.UiModels.CalibrateCycle>? _calibrateCycles;
        private Models.PageParsers.QX.Eor? _eor;

        #endregion

        #region Properties

        [ObservableProperty]
        public partial int ReadingCount { get; set; }

        [ObservableProperty]
        public partial double CpTool { get; set; }

        [ObservableProperty]
        public partial double CpMeasured { get; set; }

        [ObservableProperty]
        public partial double CpkTool { get; set; }

        [ObservableProperty]
        public partial double CpkMeasured { get; set; }

        [ObservableProperty]
        public partial bool CanShowWarning { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="StatisticPageViewModel"/> class.
        /// </summary>
        /// <param name="navigationService">Service required for navigation between the pages.</param>
        /// <param name="communicator">Communicator instance to initialize sdk for communicator objects</param>
        /// <param name="alertService">Service required to show alert, progress loader, etc</param>
        /// <param name="appLogger">Service required for logging.</param>
        /// <param name="localizationService">Service required to get the localize string for the corresponding key.</param>
        public StatisticPageViewModel(INavigationService navigationService, ICommunicator communicator, IAlertService alertService, IAppLogger appLogger, ILocalizationService localizationService) : base(navigationService, communicator, alertService, appLogger, localizationService)
        {

        }

        #endregion

        #region Methods

        private void InitialiseData()
        {
            AppLogger.InformationLog("Initialise data started");

            // Average throws InvalidOperationException on an empty sequence, so at least one
            // reading is needed.
            var toolValueAverage = _calibrateCycles!.Average(e => e.ToolValue);
            var measuredValueAverage = _calibrateCycles!.Average(e => e.MeasuredValue);

            var toolStandardDeviation = GetStandardDeviation(_calibrateCycles!.Select(s => s.ToolValue));
            var measuredStandardDeviation = GetStandardDeviation(_calibrateCycles!.Select(s => s.MeasuredValue));

            var upperTolerance = _eor!.TorqueHighLimit;
            var lowerTolerance = _eor!.TorqueLowLimit;

            // Cp = (high - low) / 6σ. Example: tool values 9, 10, 11 give σ ≈ 0.816; with limits 8
            // and 12, Cp = 4 / 4.899 ≈ 0.82.
            var toolCp = (upperTolerance - lowerTolerance) / (6 * toolStandardDeviation);
            var measuredCp = (upperTolerance - lowerTolerance) / (6 * measuredStandardDeviation);

            // Cpk is the smaller of the mean's distance to each limit over 3σ; in the example both
            // sides are 2 / 2.449 ≈ 0.82, so a centred process has Cpk equal to Cp.
            var toolSkewedCpk = (toolValueAverage - lowerTolerance) / (3 * toolStandardDeviation);
            var toolSlopeCpk = (upperTolerance - toolValueAverage) / (3 * toolStandardDeviation);

            var measuredSkewedCpk = (measuredValueAverage - lowerTolerance) / (3 * measuredStandardDeviation);
            var measuredSlopeCpk = (upperTolerance - measuredValueAverage) / (3 * measuredStandardDeviation);

            ReadingCount = _calibrateCycles!.Count();

            CpTool = toolCp.RoundOff(2);
            CpMeasured = measuredCp.RoundOff(2);

            CpkTool = Math.Min(toolSkewedCpk, toolSlopeCpk).RoundOff(2);
            CpkMeasured = Math.Min(measuredSkewedCpk, measuredSlopeCpk).RoundOff(2);

            CanShowWarning = ReadingCount < 30;

            AppLogger.InformationLog("Initialise data ended");
        }

        /// <summary>
        /// Population deviation: it divides by the count, not count - 1. For 9, 10, 11 the squared
        /// deviations 1, 0, 1 average to 0.667, whose root is ≈ 0.816. When all readings are equal
        /// it returns 0, and the Cp and Cpk divisions then yield infinity or NaN instead of
        /// throwing.
        /// </summary>
        private double GetStandardDeviation(IEnumerable<float> values)
        {
            double avg = values.Average();
            return Math.Sqrt(values.Average(v => Math.Pow(v - avg, 2)));
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Query attributes received from the parent viewmodel.
        /// </summary>
        /// <param name="query">Dictionary object which contains the value for the declared key in corresponding viewmodel.</param>
        public override void OnApplyQueryAttributes(IDictionary<string, object> query)
        {
            AppLogger.InformationLog("Query attributes received");

            if (query.ContainsKey("CalibrateCycles") && query.ContainsKey("Eor"))
            {
                // as yields null for a value of another type, and InitialiseData then fails on it;
                // both keys must be present or nothing is recomputed.
                _calibrateCycles = query["CalibrateCycles"] as IEnumerable<Models.UiModels.CalibrateCycle>;
                _eor = query["Eor"] as Models.PageParsers.QX.Eor;

                InitialiseData();
            }
        }

        #endregion
    }

}
