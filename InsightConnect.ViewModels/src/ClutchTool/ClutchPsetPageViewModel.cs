/*
 * Loads a clutch tool's pset from the tool, shows it as an editable UI model, validates edits and
 * sends the result back. On navigation, InitialiseData reads tool information from shared app
 * state, fetches the pset through ClutchPsetParser, maps it into ClutchPsetUiModel, then builds
 * speed ranges and validation rules; if either is missing, it shows a toast and returns to the
 * dashboard. SelectedShiftDownType drives the shift down value's bounds, its rules and its unit
 * conversion. SelectedShiftDownType must be set before the pset is mapped, and the ranges must
 * exist before the rules are built. Saving validates, copies UI values onto a deep copy of the
 * fetched pset, sends it, and locks editing on success.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Constants;
using InsightConnect.Common;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Enums.ClutchTool;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.DataServices.Converters;
using InsightConnect.DataServices.Parsers.ClutchTool;
using InsightConnect.DataServices.Validators;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Interfaces;
using InsightConnect.Models.PageParsers.ClutchTool;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Models.UiModels;
using InsightConnect.Models.UiModels.PSet;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace InsightConnect.ViewModels.ClutchTool
{
    public partial class ClutchPsetPageViewModel : BaseEditPageViewModel
    {
        private readonly IAppToolState _appToolState;

        /// <summary>
        /// Id of the "Off" entry in RestartCycleDelays; the numeric entries set no Id, and mapping
        /// back treats this Id as "restart delay disabled".
        /// </summary>
        private const int _offId = 1;
        private const string _defaultShiftDownValue = "0";
        /// <summary>
        /// Tool max torque that selects the 45 Nm speed interval in AddValidationRules; it is
        /// compared by exact equality.
        /// </summary>
        private const float _45NmClutchToolMaxTorque = 45;

        /// <summary>
        /// Shift down bounds set by UpdateShiftDownRange and read by UpdateShiftDownValidations; a
        /// type that is neither Angle nor Time leaves the previous values in place.
        /// </summary>
        private double _shiftDownMinValue;
        private double _shiftDownMaxValue;

        private ClutchPsetParser _clutchPsetParser;

        [ObservableProperty]
        private ObservableCollection<TitleId> _directions;

        [ObservableProperty]
        private ObservableCollection<TitleId> _shiftDownTypes;

        [ObservableProperty]
        private ObservableCollection<TitleValue<double>> _restartCycleDelays;

        [ObservableProperty]
        private RangeModel _speedRange;

        [ObservableProperty]
        private ClutchPsetUiModel _clutchPsetUiModel;

        [ObservableProperty]
        private ShiftDownType _selectedShiftDownType;

        /// <summary>
        /// Last pset read from the tool; saving edits a deep copy of it, so fields not shown on
        /// this page are sent back unchanged.
        /// </summary>
        private ClutchPset? _clutchPset;
        private ClutchToolInformation? _clutchToolInformation;

        public ClutchPsetPageViewModel(INavigationService navigationService,
            ICommunicator communicator,
            IAlertService alertService,
            IAppLogger appLogger,
            ILocalizationService localizationService,
            IAppToolState appToolState)
            : base(navigationService, communicator, alertService, appLogger, localizationService)
        {
            _appToolState = appToolState;

            _clutchPsetParser = new ClutchPsetParser();
            InitialiseItemsSource();

            LocalizationService.PropertyChanged -= (_, _) => OnLanguageChanged();
            // Rebuilds the localised dropdown lists and the save button title whenever the
            // language changes.
            LocalizationService.PropertyChanged += (_, _) => OnLanguageChanged();
        }

        /// <summary>
        /// Resetting the value to "0" avoids keeping a number in the old unit (angle versus
        /// seconds); the range must be updated before the validations, because the new rules read
        /// the bounds.
        /// </summary>
        [RelayCommand]
        private void ShiftDownTypeChanged(TitleId shiftDown)
        {
            if (!CanEdit || shiftDown == null)
            {
                return;
            }

            AppLogger.InformationLog("Shift down type selected : " + shiftDown.Title);

            // The Ids in ShiftDownTypes are cast straight to the enum, so they must line up with
            // ShiftDownType's values.
            SelectedShiftDownType = (ShiftDownType)shiftDown.Id;

            ClutchPsetUiModel.ShiftDownValue.Value = _defaultShiftDownValue;
            UpdateShiftDownRange();
            UpdateShiftDownValidations();
        }

        private void OnLanguageChanged()
        {
            AppLogger.InformationLog("Updating the strings on language change started");

            InitialiseItemsSource();
            SetSaveButtonTitle();

            AppLogger.InformationLog("Updating the strings on language change completed");
        }

        private void InitialiseItemsSource()
        {
            // Ids 1 and 0 are cast to and from Direction when mapping the pset, so they must match
            // that enum's values.
            Directions = new ObservableCollection<TitleId>
            {
                new TitleId { Id = 1, Title = LocalizationService.GetValue("Common_Direction_Clockwise") },
                new TitleId { Id = 0, Title = LocalizationService.GetValue("Common_Direction_Counter_Clockwise") }
            };

            ShiftDownTypes = new ObservableCollection<TitleId>
            {
                new TitleId { Id = 0, Title = LocalizationService.GetValue("Common_Strategy_Angle") },
                new TitleId { Id = 1, Title = LocalizationService.GetValue("Common_Time") }
            };

            var delayDropdown = new List<TitleValue<double>>()
            {
                new TitleValue<double>
                {
                    Id = _offId,
                    Title = LocalizationService.GetValue("Common_Off"),
                    Value = 0
                },
            };

            // A decimal counter keeps the 0.1 steps exact, so the entries read 0.1, 0.2, 0.3 and
            // so on up to and including ClutchRestartDelayMaxValue, without float drift skipping
            // or altering the last step.
            for (decimal i = (decimal)0.1; i <= ToolConstants.ClutchRestartDelayMaxValue; i += (decimal)0.1)
            {
                delayDropdown.Add(new TitleValue<double>
                {
                    Title = i.ToString("0.0"),
                    Value = (double)i
                });
            }

            // Stored delays are later matched to these Values by exact equality, so the list's
            // step size limits which stored delays can be shown.
            RestartCycleDelays = new ObservableCollection<TitleValue<double>>(delayDropdown);
        }

        private void AddRanges()
        {
            // Needs _clutchToolInformation to be non-null; it is only called after InitialiseData
            // has checked that.
            SpeedRange = new RangeModel
            {
                MinValue = _clutchToolInformation.ToolMinSpeed,
                MaxValue = _clutchToolInformation.ToolMaxSpeed
            };

            UpdateShiftDownRange();
        }

        private void UpdateShiftDownRange()
        {
            // Angle allows 0 to 18000 (180 * 100); Time allows 0 to 3 seconds.
            if (SelectedShiftDownType == ShiftDownType.Angle)
            {
                _shiftDownMinValue = (double)0;
                _shiftDownMaxValue = (double)180 * 100;
            }
            else if (SelectedShiftDownType == ShiftDownType.Time)
            {
                _shiftDownMinValue = (double)0;
                _shiftDownMaxValue = (double)3;
            }
        }

        private void AddValidationRules()
        {
            AppLogger.InformationLog("Adding the validation rules started");

            // Default interval value is 10
            var interval = _clutchToolInformation.ToolMaxTorque.Equals(_45NmClutchToolMaxTorque) ? ToolConstants.ClutchSpeedInterval_45Nm : ToolConstants.ClutchSpeedInterval;

            // RundownSpeed and TighteningSpeed share these rule instances: a whole number within
            // the tool's speed range, plus an interval check that uses the 45 Nm constant only
            // when ToolMaxTorque equals 45 exactly.
            IList<IValidationRule<string>> commonRules = new List<IValidationRule<string>>
            {
                new RangeValidator(LocalizationService)
                {
                    MinimumValue = SpeedRange.MinValue,
                    MaximumValue = SpeedRange.MaxValue,
                    NoDecimal = true
                },
                new IntervalValidator
                {
                    Interval = interval,
                    ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_Interval"), interval)
                }
            };

            ClutchPsetUiModel.RundownSpeed.Validations.AddRange(commonRules, NotifyCollectionChangedAction.Add);
            ClutchPsetUiModel.TighteningSpeed.Validations.AddRange(commonRules, NotifyCollectionChangedAction.Add);
            // Shift down rules are built separately because they are rebuilt each time the shift
            // down type changes.
            UpdateShiftDownValidations();

            AppLogger.InformationLog("Adding the validation rules completed");
        }

        private void UpdateShiftDownValidations()
        {
            // Clear existing validations for shift down value.
            ClutchPsetUiModel.ShiftDownValue.Validations.Clear();

            // Angle values must be whole numbers and also pass the interval rule, while Time
            // values may have decimals; for example, Angle gets 0 to 18000 with no decimals, and
            // Time gets 0 to 3 with decimals and no interval check.
            IList<IValidationRule<string>> shiftDownValidations = new List<IValidationRule<string>>
            {
                new RangeValidator(LocalizationService)
                {
                    MinimumValue = _shiftDownMinValue,
                    MaximumValue = _shiftDownMaxValue,
                    NoDecimal = SelectedShiftDownType == ShiftDownType.Angle
                }
            };

            // Only add the interval validation for Angle type.
            if (SelectedShiftDownType == ShiftDownType.Angle)
            {
                var interval = ToolConstants.ClutchShiftDownAngleInterval;
                shiftDownValidations.Add(new IntervalValidator
                {
                    Interval = interval,
                    ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_Interval"), interval)
                });
            }
            ClutchPsetUiModel.ShiftDownValue.Validations.AddRange(shiftDownValidations, NotifyCollectionChangedAction.Add);
        }

        /// <summary>
        /// Requires _clutchPset and SelectedShiftDownType to be set first. Dropdown selections are
        /// found by matching Ids, so an unknown stored value leaves that field null, and
        /// AreFieldsValid then rejects it.
        /// </summary>
        private ClutchPsetUiModel GetClutchPsetUiModel()
        {
            AppLogger.InformationLog("Get clutch pset ui model started");

            var clutchPsetUiModel = new ClutchPsetUiModel
            {
                RundownDirection = Directions.FirstOrDefault(a => a.Id == (int)_clutchPset.RundownDirection),
                RundownSpeed =
                {
                    Value = $"{_clutchPset.RundownSpeed}"
                },
                ShiftDownType = ShiftDownTypes.FirstOrDefault(a => a.Id == (int)_clutchPset.ShiftDownType),
                ShiftDownValue =
                {
                    Value = GetShiftDownValueToUiModel(_clutchPset.ShiftDownValue),
                },
                TighteningSpeed =
                {
                    Value = $"{_clutchPset.TighteningSpeed}"
                },
                IsReverseDisabled = _clutchPset.ReverseDisabled,
                IsSoftStart = _clutchPset.SoftStart,
            };

            // Stored delays are in milliseconds; after conversion to seconds they must equal a
            // dropdown Value exactly, or FirstOrDefault yields null. When the delay flag is off,
            // "Off" is chosen whatever time is stored; First cannot throw here because
            // InitialiseItemsSource always adds the Off entry.
            var restartDelayPassCycleTime = TimeConverter.ConvertMillisecondToSeconds(_clutchPset.RestartDelayPassCycle);
            clutchPsetUiModel.RestartDelayPassCycleTime = _clutchPset.IsRestartDelayPassCycle ?
                RestartCycleDelays.FirstOrDefault(a => a.Value == restartDelayPassCycleTime) :
                RestartCycleDelays.First(r => r.Id == _offId);

            var restartDelayFailCycleTime = TimeConverter.ConvertMillisecondToSeconds(_clutchPset.RestartDelayFailCycle);
            clutchPsetUiModel.RestartDelayFailCycleTime = _clutchPset.IsRestartDelayFailCycle ?
                RestartCycleDelays.FirstOrDefault(a => a.Value == restartDelayFailCycleTime) :
                RestartCycleDelays.First(r => r.Id == _offId);

            AppLogger.InformationLog("Get clutch pset ui model completed");

            return clutchPsetUiModel;
        }

        /// <summary>
        /// Assumes AreFieldsValid has passed, so the dropdown selections are non-null; a speed that
        /// fails to parse as ushort would be sent as 0.
        /// </summary>
        private ClutchPset GetClutchPsetFromUiModel()
        {
            AppLogger.InformationLog("Get clutch pset from ui model started");

            var clutchPset = _clutchPset.DeepCopy();
            clutchPset.RundownDirection = (Direction)ClutchPsetUiModel.RundownDirection.Id;
            ushort.TryParse(ClutchPsetUiModel.RundownSpeed.Value, out ushort _rundownSpeed);
            clutchPset.RundownSpeed = _rundownSpeed;
            clutchPset.ShiftDownType = (ShiftDownType)ClutchPsetUiModel.ShiftDownType.Id;
            clutchPset.ShiftDownValue = GetShiftDownValueFromUiModel(ClutchPsetUiModel.ShiftDownValue.Value);
            ushort.TryParse(ClutchPsetUiModel.TighteningSpeed.Value, out ushort _tighteningSpeed);
            clutchPset.TighteningSpeed = _tighteningSpeed;
            clutchPset.ReverseDisabled = ClutchPsetUiModel.IsReverseDisabled;
            clutchPset.SoftStart = ClutchPsetUiModel.IsSoftStart;
            // The "Off" entry both clears the flag and, with Value 0, writes a delay of 0 ms.
            clutchPset.IsRestartDelayPassCycle = ClutchPsetUiModel.RestartDelayPassCycleTime.Id == _offId ? false : true;
            clutchPset.RestartDelayPassCycle =
                (ushort)TimeConverter.ConvertSecondsToMillisecond(ClutchPsetUiModel.RestartDelayPassCycleTime.Value);
            clutchPset.IsRestartDelayFailCycle = ClutchPsetUiModel.RestartDelayFailCycleTime.Id == _offId ? false : true;
            clutchPset.RestartDelayFailCycle =
                (ushort)TimeConverter.ConvertSecondsToMillisecond(ClutchPsetUiModel.RestartDelayFailCycleTime.Value);

            AppLogger.InformationLog("Get clutch pset from ui model completed");

            return clutchPset;
        }

        protected override async Task OnSave()
        {
            // Invalid fields stop the save before any loader or message is shown.
            if (!AreFieldsValid())
            {
                return;
            }

            AppLogger.InformationLog("Saving the clutch pset data");

            var isSuccess = false;

            var clutchPset = GetClutchPsetFromUiModel();
            try
            {
                // The loader is dismissed in finally even if sending throws; the exception then
                // propagates and the toast is skipped.
                await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Saving")).ConfigureAwait(false);
                
                var setResponse = await SetToolMessage<BaseRtsSetResponse>(_clutchPsetParser, clutchPset, isSetPack: true).ConfigureAwait(false);
                // A null response counts as a failed save.
                isSuccess = setResponse?.IsSuccess ?? false;
            }
            finally
            {
                await AlertService.DismissLoader().ConfigureAwait(false);
            }

            var message = isSuccess ? LocalizationService.GetValue("Common_SaveToolData_Success") :
                LocalizationService.GetValue("Common_SaveToolData_Failed");

            await AlertService.DisplayToast(message).ConfigureAwait(false);

            AppLogger.InformationLog("Save clutch pset data toast message : " + message);
            if (isSuccess)
            {
                // Editing is locked again only after a successful send; after a failure the user
                // can correct the values and retry.
                SetCanEdit(false);
            }
        }

        private bool AreFieldsValid()
        {
            AppLogger.InformationLog("Validating the fields started");

            // The && chain stops at the first failure, so Validate is not called on fields after
            // it, and those fields show no errors until an earlier one passes.
            var areFieldsValid = ClutchPsetUiModel.RundownDirection != null &&
                ClutchPsetUiModel.RundownSpeed.Validate() &&
                ClutchPsetUiModel.ShiftDownType != null &&
                ClutchPsetUiModel.ShiftDownValue.Validate() &&
                ClutchPsetUiModel.TighteningSpeed.Validate() &&
                ClutchPsetUiModel.RestartDelayPassCycleTime != null &&
                ClutchPsetUiModel.RestartDelayFailCycleTime != null;

            AppLogger.InformationLog($"Validating the fields completed | Is valid : {areFieldsValid}");

            return areFieldsValid;
        }

        private async Task InitialiseData()
        {
            try
            {
                AppLogger.InformationLog("Initialise data started");

                // The loader covers both the fetch and the model setup, and the finally block
                // dismisses it on every path, including the early return on failure.
                await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Title")).ConfigureAwait(false);

                // The tool information comes from shared app state; without it the pset is not
                // fetched at all.
                _clutchToolInformation = _appToolState.ClutchToolInformation;
                if (_clutchToolInformation != null)
                {
                    // Called with no payload, this reads the pset from the tool and yields null
                    // when the read fails.
                    _clutchPset = await SetToolMessage<ClutchPset>(_clutchPsetParser).ConfigureAwait(false);
                }

                if (_clutchToolInformation == null || _clutchPset == null)
                {
                    AppLogger.InformationLog("Clutch tool information is null or clucth pset fetch failed");
                    await OnInitialDataFetchFailed().ConfigureAwait(false);
                    return;
                }

                // The page opens read-only, and the shift down type command ignores input until
                // editing is enabled.
                SetCanEdit(false);
                // Must come before GetClutchPsetUiModel, because GetShiftDownValueToUiModel picks
                // the unit from this property.
                SelectedShiftDownType = _clutchPset.ShiftDownType;

                AppLogger.InformationLog($"Shift down type : {SelectedShiftDownType}");

                ClutchPsetUiModel = GetClutchPsetUiModel();

                // AddRanges has to run first, because the validation rules copy SpeedRange and the
                // shift down bounds when they are created.
                AddRanges();
                AddValidationRules();

                AppLogger.InformationLog("Initialise data completed");
            }
            finally
            {
                await AlertService.DismissLoader().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Time values are stored in milliseconds and shown in seconds; Angle values are shown
        /// unchanged; any other type shows an empty string.
        /// </summary>
        private string GetShiftDownValueToUiModel(uint value)
        {
            if (SelectedShiftDownType == ShiftDownType.Time)
            {
                return $"{TimeConverter.ConvertMillisecondToSeconds(value)}";
            }
            else if (SelectedShiftDownType == ShiftDownType.Angle)
            {
                return $"{value}";
            }

            return string.Empty;
        }

        private uint GetShiftDownValueFromUiModel(string value)
        {
            // Text that fails to parse becomes 0; a type that is neither Time nor Angle throws
            // instead of returning a value.
            if (SelectedShiftDownType == ShiftDownType.Time)
            {
                double.TryParse(value, out double _shiftDownTimeValue);
                // Rounding off value to 1 decimal place as the value is only 0.1 incremented.
                _shiftDownTimeValue = NormaliseValue.RoundOff(_shiftDownTimeValue, 1);
                // For example, "2.04" is rounded to 2.0 seconds before conversion, so the stored
                // milliseconds stay on a 0.1 second step.
                return (uint)TimeConverter.ConvertSecondsToMillisecond(_shiftDownTimeValue);
            }
            else if (SelectedShiftDownType == ShiftDownType.Angle)
            {
                // Angle text is parsed as a whole number; UpdateShiftDownValidations already
                // rejects decimals for this type.
                uint.TryParse(value, out uint _shiftDownAngleValue);
                return _shiftDownAngleValue;
            }

            throw new NotImplementedException(nameof(SelectedShiftDownType));
        }

        /// <summary>
        /// Keeps CanEdit changes in one place so that each lock or unlock is logged.
        /// </summary>
        private void SetCanEdit(bool canEdit)
        {
            CanEdit = canEdit;
            AppLogger.InformationLog($"Can edit set to : {canEdit}");
        }

        protected override void SetSaveButtonTitle()
        {
            SaveButtonTitle = LocalizationService.GetValue("Common_Send_To_Tool");
        }

        /// <summary>
        /// Root navigation replaces the navigation stack, so the user cannot go back to this page
        /// with no data loaded.
        /// </summary>
        protected override async Task OnInitialDataFetchFailed()
        {
            await AlertService.DisplayToast(LocalizationService.GetValue("Common_Fetch_Failed"));
            await NavigationService.NavigateAsync("DashboardPage", animate: false, isRootNavigation: true).ConfigureAwait(false);
        }

        public override void OnNavigatedTo()
        {
            base.OnNavigatedTo();
            // InitialiseData starts without OnNavigatedTo waiting for it; the handler passed to
            // Await rethrows any exception it raises.
            InitialiseData().Await(ex => throw ex);
        }
    }
}
