/*
 * Editable fields for one Pset step. Direction is a notifying option, and the strategy is a
 * validatable TitleId. The target, torque and angle limits, speeds, shift-down point, threshold,
 * timeout and acceleration are validatable strings. All of these are created in the constructor,
 * so none starts null.
 */
using System.ComponentModel.DataAnnotations;

namespace InsightConnect.Models.UiModels.PSet
{
	public class StepUiModel : NotifyProperty
    {
        private TitleId _direction;
        public StepUiModel()
        {
            Target = new ValidatableObject<string>();
            TorqueHightLimit = new ValidatableObject<string>();
            TorqueLowLimit = new ValidatableObject<string>();
            AngleHightLimit = new ValidatableObject<string>();
            AngleLowLimit = new ValidatableObject<string>();
            FreeSpeed = new ValidatableObject<string>();
            ShiftDownSpeed = new ValidatableObject<string>();
            ShiftDownPoint = new ValidatableObject<string>();
            TorqueThreshold = new ValidatableObject<string>();
            StepTimeOut = new ValidatableObject<string>();
            Acceleration = new ValidatableObject<string>();
            // Strategy wraps a TitleId, so its change check uses TitleId equality on Id, Title and
            // Icon; with CleanOnChange on, a changed value resets IsValid to true.
            Strategy = new ValidatableObject<TitleId>();
        }

        public TitleId Direction
        {
            get => _direction;
            set => SetProperty(ref _direction, value);
        }

        public ValidatableObject<TitleId> Strategy { get; set; }

        public ValidatableObject<string> Target { get; set; }

        /// <summary>
        /// Nothing here compares the high and low limits; any such check lives in rules added to
        /// their Validations.
        /// </summary>
        public ValidatableObject<string> TorqueHightLimit { get; set; }

        public ValidatableObject<string> TorqueLowLimit { get; set; }

        public ValidatableObject<string> AngleHightLimit { get; set; }

        public ValidatableObject<string> AngleLowLimit { get; set; }

        public ValidatableObject<string> FreeSpeed { get; set; }

        public ValidatableObject<string> ShiftDownSpeed { get; set; }

        public ValidatableObject<string> ShiftDownPoint { get; set; }

        public ValidatableObject<string> TorqueThreshold { get; set; }

        public ValidatableObject<string> StepTimeOut { get; set; }

        public ValidatableObject<string> Acceleration { get; set; }
    }
}
