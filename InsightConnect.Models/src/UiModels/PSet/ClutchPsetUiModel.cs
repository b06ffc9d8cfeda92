/*
 * Editable clutch Pset fields for a form. Choice fields (direction, shift-down type and the two
 * restart delays) notify through SetProperty. The speeds and shift-down value are validatable
 * strings created in the constructor. The two bool flags are plain properties that change without
 * notification.
 */
using System.ComponentModel.DataAnnotations;

namespace InsightConnect.Models.UiModels.PSet
{
    public class ClutchPsetUiModel : NotifyProperty
    {
        private TitleId _rundownDirection;
        private TitleId _shiftDownType;
        private TitleValue<double> _restartDelayPassCycleTime;
        private TitleValue<double> _restartDelayFailCycleTime;

        public ClutchPsetUiModel()
        {
            RundownSpeed = new ValidatableObject<string>();
            ShiftDownValue = new ValidatableObject<string>();
            TighteningSpeed = new ValidatableObject<string>();
        }

        public TitleId RundownDirection
        {
            get => _rundownDirection;
            set => SetProperty(ref _rundownDirection, value);
        }
        public TitleId ShiftDownType
        {
            get => _shiftDownType;
            set => SetProperty(ref _shiftDownType, value);
        }
        /// <summary>
        /// TitleValue inherits TitleId's Equals, which compares only Id, Title and Icon; assigning
        /// a new object that matches on those three but has a different Value is therefore not
        /// stored and raises nothing.
        /// </summary>
        public TitleValue<double> RestartDelayPassCycleTime
        {
            get => _restartDelayPassCycleTime;
            set => SetProperty(ref _restartDelayPassCycleTime, value);
        }
        public TitleValue<double> RestartDelayFailCycleTime
        {
            get => _restartDelayFailCycleTime;
            set => SetProperty(ref _restartDelayFailCycleTime, value);
        }

        public ValidatableObject<string> RundownSpeed { get; set; }
        public ValidatableObject<string> ShiftDownValue { get; set; }
        public ValidatableObject<string> TighteningSpeed { get; set; }

        public bool IsReverseDisabled { get; set; }

        public bool IsSoftStart { get; set; }
    }
}
