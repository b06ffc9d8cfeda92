/*
 * Edits one RTS pset. SelectedPset must be set before InitialisePsetSetupData runs. That method
 * copies SelectedPset into RtsPsetUiModel by picking matching entries from the option lists built
 * in the constructor, sets the batch count range and its validator, and turns editing off. OnEdit
 * clears CanSetToActive and recomputes the edit flags. OnSave validates the form, writes the form
 * values onto a deep copy of SelectedPset, and either stores it in the virtual mode state or sends
 * it to the tool, then may make it the active pset. CanEditParameter and CanDisplayActiveCheckbox
 * are derived only in SetCanEditParameter, which runs whenever CanEdit, power mode or activation
 * may have changed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Logger;
using InsightConnect.DataServices.Converters;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.DataServices.Validators;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Models.UiModels;
using InsightConnect.Models.UiModels.PSet;
using InsightConnect.ViewModels.Helpers;
using System.Collections.ObjectModel;

namespace InsightConnect.ViewModels.Revolution
{
    public partial class PsetSetupViewModel : BaseEditPageViewModel
    {
        #region Variables

        /// <summary>
        /// Id of the Off entry in the rehit prevention, snug detection delay and jump pset lists;
        /// the mapping methods compare against it to tell Off from a real time.
        /// </summary>
        private const int _offId = 1;
        /// <summary>
        /// Shared tool state: supplies the virtual mode flag and the virtual pset slot that OnSave
        /// writes to in virtual mode.
        /// </summary>
        protected readonly IAppToolState AppToolState;

        #endregion

        #region Observable Properties

        [ObservableProperty]
        public partial RtsPset SelectedPset { get; set; }
        [ObservableProperty]
        public partial RtsPsetUiModel RtsPsetUiModel { get; set; }
        [ObservableProperty]
        public partial ObservableCollection<TitleId> FlushLevels { get; set; }
        [ObservableProperty]
        public partial ObservableCollection<TitleValue<byte>> TorqueLevels { get; set; }
        [ObservableProperty]
        public partial ObservableCollection<TitleValue<ushort>> RehitPreventions { get; set; }
        [ObservableProperty]
        public partial ObservableCollection<TitleValue<double>> SnugDetectionDelays { get; set; }
        [ObservableProperty]
        public partial ObservableCollection<TitleValue<byte>> JumpPsets { get; set; }
        [ObservableProperty]
        public partial RangeModel BatchCountRange { get; set; }
        [ObservableProperty]
        public partial bool CanEditParameter { get; set; }
        [ObservableProperty]
        public partial int ActivePsetNumber { get; set; }
        [ObservableProperty]
        public partial bool CanDisplayActiveCheckbox { get; set; }
        [ObservableProperty]
        public partial bool CanSetToActive { get; set; }

        #endregion

        #region Constructor

        public PsetSetupViewModel(INavigationService navigationService,
                                  ICommunicator communicator,
                                  IAlertService alertService,
                                  IAppLogger appLogger,
                                  ILocalizationService localizationService,
                                  IAppToolState appToolState) : base(navigationService, communicator, alertService, appLogger, localizationService)
        {
            AppToolState = appToolState;

            // The option lists must exist before GetRtsPsetUiModel searches them for the stored
            // values.
            InitialiseItemsSource();
        }

        #endregion

        #region Commands

        [RelayCommand]
        private void ShutoffToggled()
        {
            // CanEditParameter depends on RtsPsetUiModel.PowerMode, so the flags are recomputed
            // after the toggle.
            SetCanEditParameter();
        }
        #endregion

        #region Methods

        private void InitialiseItemsSource()
        {
            // Id equals the flush level; GetRtsPsetUiModel matches on Id and GetRtsPsetFromUiModel
            // writes Id back as a byte.
            FlushLevels =
            [
                new TitleId { Id = (byte)1, Title = "1" },
                new TitleId { Id = (byte)2, Title = "2" },
                new TitleId { Id = (byte)3, Title = "3" },
                new TitleId { Id = (byte)4, Title = "4" },
                new TitleId { Id = (byte)5, Title = "5" },
                new TitleId { Id = (byte)6, Title = "6" },
                new TitleId { Id = (byte)7, Title = "7" }
            ];

            // Used as the title of every Off entry, so rebuilding the lists in OnLanguageChanged
            // picks up the new language.
            var offString = LocalizationService.GetValue(LocalizationKeys.Common_Off);

            // Title is in seconds and Value in milliseconds, e.g. "1" holds 1000. The 0.5 title is
            // formatted with the current culture, so its decimal separator follows it.
            RehitPreventions =
            [
                new TitleValue<ushort> {Id = (byte)1, Title = offString, Value = 0 },
                new TitleValue<ushort> {Id = (byte)2, Title = $"{0.5}", Value = 500 },
                new TitleValue<ushort> {Id = (byte)3, Title = "1", Value = 1000 },
                new TitleValue<ushort> {Id = (byte)4, Title = "2", Value = 2000 },
                new TitleValue<ushort> {Id = (byte)5, Title = "3", Value = 3000 }
            ];

            // Levels 1 to 40 with Title equal to Value and no Id; lookups match on Value.
            List<TitleValue<byte>> torqueLevel = [];
            for (byte i = 1; i <= 40; i++)
            {
                torqueLevel.Add(new TitleValue<byte> { Title = $"{i}", Value = i });
            }
            TorqueLevels = new ObservableCollection<TitleValue<byte>>(torqueLevel);

            // Only the Off entry gets Id 1. The added entries leave Id unset, and
            // GetRtsPsetFromUiModel treats any Id other than 1 as enabled.
            List<TitleValue<double>> snugDetectionDelays =
            [
                new () {Id = (byte)1, Title = offString, Value = 0 }
            ];
            // Adding 0.1f repeatedly drifts, so each step is rounded to one decimal. The stored
            // Value then equals the shown title, which the exact match in GetRtsPsetUiModel needs.
            for (float i = 0.1f; i <= 3f; i += 0.1f)
            {
                var roundOffValue = NormaliseValue.RoundOff(i, 1);
                snugDetectionDelays.Add(new TitleValue<double> { Title = $"{roundOffValue:0.0}", Value = roundOffValue });
            }
            SnugDetectionDelays = new ObservableCollection<TitleValue<double>>(snugDetectionDelays);


            // Off (Value 0) comes first, then psets 1 to 8; lookups match NextConfiguration on
            // Value.
            List<TitleValue<byte>> jumpPsets =
            [
                new TitleValue<byte> {Id = (byte)1, Title = offString, Value = 0 },
            ];

            for (byte i = 1; i <= 8; i++)
            {
                jumpPsets.Add(new TitleValue<byte> { Title = $"{i}", Value = i });
            }
            JumpPsets = new ObservableCollection<TitleValue<byte>>(jumpPsets);
        }

        /// <summary>
        /// Rebuilds every option list as new collection instances, so the Off titles take the
        /// current language.
        /// </summary>
        protected void OnLanguageChanged()
        {
            AppLogger.InformationLog("Updating the strings on language change started");
            InitialiseItemsSource();
            AppLogger.InformationLog("Updating the strings on language change completed");
        }

        /// <summary>
        /// SetCanEdit(false) runs before RtsPsetUiModel is assigned. With CanEdit false, the
        /// &amp;&amp; in SetCanEditParameter stops before reading the model.
        /// </summary>
        protected void InitialisePsetSetupData()
        {
            AppLogger.InformationLog("Initialise Rts pset setup data started");
            SetCanEdit(false);
            RtsPsetUiModel = GetRtsPsetUiModel();

            // AddValidationRules reads BatchCountRange and adds to the model's BatchCount, so the
            // model must be built and AddRanges must run before it.
            AddRanges();
            AddValidationRules();
            AppLogger.InformationLog("Initialise Rts pset setup data completed");
        }

        protected override async Task OnSave()
        {
            AppLogger.InformationLog("Save button clicked");

            // Invalid input returns without a toast or loader.
            if (!AreFieldsValid())
            {
                return;
            }

            AppLogger.InformationLog($"Saving the Rts pset data  | Mode : {(AppToolState.IsVirtualModeEnabled ? "Virtual" : "Tool")}");

            bool isSuccess = false;

            try
            {
                // The loader starts inside try, so the finally block dismisses it even if building
                // or sending the pset throws.
                await AlertService.StartLoader(LocalizationService.GetValue(LocalizationKeys.Common_Loader_Saving)).ConfigureAwait(false);

                RtsPsetParser parser = new();
                RtsPset psetPage = GetRtsPsetFromUiModel();

                // Virtual mode stores the pset in shared state without talking to the tool and
                // always counts as success.
                switch (AppToolState.IsVirtualModeEnabled)
                {
                    case true:
                        AppToolState.RtsVirtualMode.RtsPset = psetPage;
                        isSuccess = true;
                        break;

                    case false:
                        BaseRtsSetResponse? response = await SetToolMessage<BaseRtsSetResponse>(parser,
                                                                              psetPage,
                                                                              true,
                                                                              1000,
                                                                              3,
                                                                              ToolMessageOption.Disconnection).ConfigureAwait(false);
                        // A null response leaves isSuccess false, which produces the failure
                        // toast.
                        if (response != null)
                        {
                            isSuccess = response.IsSuccess;
                        }
                        break;
                }

                if (isSuccess)
                {
                    OnPsetSavedSuccess(psetPage);
                }

                // Activation needs a real tool and CanSetToActive. OnEdit clears CanSetToActive,
                // so it must be set again during the edit.
                if (isSuccess && !AppToolState.IsVirtualModeEnabled && CanSetToActive)
                {
                    // SetPsetActive opens and dismisses its own loader while this one is still
                    // open; the outer finally dismisses again afterwards.
                    await SetPsetActive(psetPage.PsetNumber).ConfigureAwait(false);
                }

            }
            finally
            {
                await AlertService.DismissLoader().ConfigureAwait(false);
            }

            // Reached only after validation passed; the loader is already dismissed when the toast
            // shows.
            string toastMessage = isSuccess
                  ? LocalizationService.GetValue(LocalizationKeys.Common_SaveToolData_Success)
                  : LocalizationService.GetValue(LocalizationKeys.Common_SaveToolData_Failed);

            AppLogger.InformationLog($"Save Rts pset data toast message : {toastMessage}");

            await AlertService.DisplayToast(toastMessage).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs before any activation. The base version locks editing, so overrides that skip base
        /// leave the form editable.
        /// </summary>
        protected virtual void OnPsetSavedSuccess(RtsPset rtsPset)
        {
            SetCanEdit(false);
        }

        /// <summary>
        /// ActivePsetNumber changes only when the SetRtsPsetActive helper returns true; a false
        /// result just logs completion.
        /// </summary>
        protected async Task SetPsetActive(byte psetNumber)
        {
            try
            {
                AppLogger.InformationLog("Set to active pset started");

                await AlertService.StartLoader(LocalizationService.GetValue(LocalizationKeys.Common_Loader_Title)).ConfigureAwait(false);

                if (await this.SetRtsPsetActive(psetNumber,
                                           AlertService,
                                           AppToolState,
                                           AppLogger,
                                           LocalizationService).ConfigureAwait(false))
                {
                    ActivePsetNumber = psetNumber;
                    AppLogger.InformationLog($"Set to active pset success | Active pset number : {ActivePsetNumber}");
                }

                AppLogger.InformationLog("Set to active pset completed");
            }
            finally
            {
                await AlertService.DismissLoader().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Each picker value is found by matching the stored value. The ! hides a missing match,
        /// e.g. a stored TorqueLevel of 45 gives null, which AreFieldsValid rejects unless power
        /// mode is on.
        /// </summary>
        private RtsPsetUiModel GetRtsPsetUiModel()
        {
            AppLogger.InformationLog("Get Rts pset ui model started");
            RtsPsetUiModel rtsPsetUiModel = new()
            {
                PsetNumber = SelectedPset.PsetNumber,
                PowerMode = SelectedPset.PowerMode,
                TorqueLevel = TorqueLevels.FirstOrDefault(t => t.Value == SelectedPset.TorqueLevel)!,
                BatchCount = { Value = $"{SelectedPset.BatchCount}" },
                FlushLevel = FlushLevels.FirstOrDefault(f => f.Id == SelectedPset.FlushLevel)!,
                RehitDetection = SelectedPset.RehitDetection,
                CounterClockwise = SelectedPset.TighteningDirection == Direction.CCW,
                ReverseDisabled = SelectedPset.ReverseDisabled,
                CrossThreadReduction = SelectedPset.CrossThreadPrevention,
                NextPset = JumpPsets.FirstOrDefault(p => p.Value == SelectedPset.NextConfiguration)!,
                OneSpeed = SelectedPset.OneSpeed,
                SoftStart = SelectedPset.SoftStart,
                IsBatchDecrement = SelectedPset.IsBatchDecrement
            };

            // With the flag set, the entry is matched by time, e.g. 2000 ms gives "2". A time not
            // in the list gives null. With the flag cleared, the Off entry is used whatever time
            // is stored.
            rtsPsetUiModel.RehitPrevention =
            SelectedPset.RehitPrevention
            ? RehitPreventions.FirstOrDefault(r => r.Value == SelectedPset.RehitProtectionTime)!
            : RehitPreventions.First(r => r.Id == _offId);

            // Unlike rehit prevention, the entry is chosen by time alone: a delay that converts to
            // 0 matches the Off entry, and a stored 1500 ms would need to become 1.5 to match.
            double snugTime = TimeConverter.ConvertMillisecondToSeconds(SelectedPset.SnugDetectDelayTime);
            rtsPsetUiModel.SnugDetectionDelayTime = SnugDetectionDelays.FirstOrDefault(s => s.Value == snugTime)!;

            AppLogger.InformationLog("Get Rts pset ui model completed");
            return rtsPsetUiModel;
        }

        private RtsPset GetRtsPsetFromUiModel()
        {
            AppLogger.InformationLog("Get Rts pset from ui model started");

            // Fields the page does not show carry over from the deep copy, and SelectedPset itself
            // stays unchanged until a save succeeds.
            RtsPset rtsPset = SelectedPset.DeepCopy();
            rtsPset.PowerMode = RtsPsetUiModel.PowerMode;
            rtsPset.TighteningDirection = RtsPsetUiModel.CounterClockwise ? Direction.CCW : Direction.CW;
            rtsPset.ReverseDisabled = RtsPsetUiModel.ReverseDisabled;

            // In power mode only PowerMode, direction and ReverseDisabled are written; all other
            // values keep SelectedPset's.
            if (!RtsPsetUiModel.PowerMode)
            {
                rtsPset.TorqueLevel = RtsPsetUiModel.TorqueLevel.Value;
                // Validation has already limited the text to a whole number from 0 to 99, which
                // fits a byte. A failed parse would leave 0.
                _ = byte.TryParse(RtsPsetUiModel.BatchCount.Value, out byte batchCount);
                rtsPset.BatchCount = batchCount;
                rtsPset.FlushLevel = (byte)RtsPsetUiModel.FlushLevel.Id;
                rtsPset.RehitDetection = RtsPsetUiModel.RehitDetection;
                rtsPset.CrossThreadPrevention = RtsPsetUiModel.CrossThreadReduction;
                // The Off entry has Id 1 and Value 0, so Off writes the flag false and a time of
                // 0.
                rtsPset.RehitPrevention = RtsPsetUiModel.RehitPrevention.Id != _offId;
                rtsPset.RehitProtectionTime = RtsPsetUiModel.RehitPrevention.Value;
                rtsPset.SnugDetectionDelay = RtsPsetUiModel.SnugDetectionDelayTime.Id != _offId;
                // Converts back to milliseconds, e.g. 1.5 s becomes 1500, then narrows to ushort.
                rtsPset.SnugDetectDelayTime = (ushort)TimeConverter.ConvertSecondsToMillisecond(RtsPsetUiModel.SnugDetectionDelayTime.Value);
                rtsPset.OneSpeed = RtsPsetUiModel.OneSpeed;
                rtsPset.SoftStart = RtsPsetUiModel.SoftStart;
                rtsPset.IsBatchDecrement = RtsPsetUiModel.IsBatchDecrement;
                rtsPset.NextConfiguration = RtsPsetUiModel.NextPset.Value;
            }

            AppLogger.InformationLog("Get Rts pset from ui model completed");
            return rtsPset;
        }

        private bool AreFieldsValid()
        {
            AppLogger.InformationLog("Validating the fields");

            // In power mode the checked fields are not written by GetRtsPsetFromUiModel, so they
            // are not checked.
            if (RtsPsetUiModel.PowerMode)
            {
                return true;
            }

            // A null picker here means the stored value had no matching entry. BatchCount.Validate
            // runs the range rule added in AddValidationRules.
            bool areFieldsValid = RtsPsetUiModel.TorqueLevel != null &&
                                  RtsPsetUiModel.BatchCount.Validate() &&
                                  RtsPsetUiModel.FlushLevel != null &&
                                  RtsPsetUiModel.RehitPrevention != null &&
                                  RtsPsetUiModel.SnugDetectionDelayTime != null &&
                                  RtsPsetUiModel.NextPset != null;

            AppLogger.InformationLog($"Validating the fields completed | Are valid : {areFieldsValid}");

            return areFieldsValid;
        }

        private void AddRanges()
        {
            // 0 to 99 matches the byte that GetRtsPsetFromUiModel parses the batch count into.
            BatchCountRange = new RangeModel
            {
                MinValue = 0,
                MaxValue = 99
            };
        }

        private void AddValidationRules()
        {
            // NoDecimal rejects fractional counts, so the byte parse on save receives a whole
            // number.
            RtsPsetUiModel.BatchCount.Validations.Add(new RangeValidator(LocalizationService)
            {
                MinimumValue = BatchCountRange.MinValue,
                MaximumValue = BatchCountRange.MaxValue,
                NoDecimal = true
            });
        }

        private void SetCanEditParameter()
        {
            // Parameters lock in power mode even while editing, since only the power fields are
            // saved then.
            CanEditParameter = CanEdit && !RtsPsetUiModel.PowerMode;
            // The activate option is offered only while editing, connected, and showing a pset
            // that is not already active.
            CanDisplayActiveCheckbox = CanEdit && IsToolConnected && ActivePsetNumber != RtsPsetUiModel.PsetNumber;
        }

        private void SetCanEdit(bool canEdit)
        {
            CanEdit = canEdit;
            SetCanEditParameter();
        }

        #endregion

        #region Overridable Methods

        protected override void OnEdit()
        {
            base.OnEdit();
            AppLogger.InformationLog("Edit button clicked");
            // Clears any earlier activation choice so a save activates only if it is chosen again
            // during this edit.
            CanSetToActive = false;
            // Both flags depend on CanEdit, so they are recomputed after base.OnEdit.
            SetCanEditParameter();
        }

        #endregion

    }
}
