/*
 * A value wrapper for form fields that tracks validity: Validate checks the rules in Validations
 * in order and records the first failure's message. Setting a different Value resets IsValid to
 * true when CleanOnChange is on, but leaves ErrorMessage as it was until the next Validate.
 */
using InsightConnect.Common.Observable;
using InsightConnect.Models.Interfaces;
using System.Runtime.CompilerServices;

namespace InsightConnect.Models.UiModels
{
    public class ValidatableObject<T> : NotifyProperty, IValidatable<T>
    {
        private string _errorMessage;
        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        private bool _isValid = true;

        private T _value;
        public T Value
        {
            get => _value;
            set
            {
                if (SetProperty(ref _value, value) && CleanOnChange)
                    IsValid = true;
            }
        }
        public ObservableRangeCollection<IValidationRule<T>> Validations { get; } = new ObservableRangeCollection<IValidationRule<T>>();

        public bool CleanOnChange { get; set; } = true;

        public bool IsValid
        {
            get => _isValid;
            set => SetProperty(ref _isValid, value);
        }

        /// <summary>
        /// With no rules, clears ErrorMessage and returns the current IsValid unchanged; for
        /// example, after a failed check, removing all rules without changing Value still returns
        /// false.
        /// </summary>
        public virtual bool Validate()
        {
            foreach (IValidationRule<T> validationRule in Validations)
            {
                IsValid = validationRule.Check(Value);
                if (!IsValid)
                {
                    ErrorMessage = validationRule.ErrorMessage;
                    return false;
                }
            }

            ErrorMessage = string.Empty;
            return IsValid;
        }

        public override string ToString()
        {
            return $"{Value}";
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy: the clone shares the Validations collection and
        /// keeps the current PropertyChanged handlers.
        /// </summary>
        public ValidatableObject<T> DeepCopy() => (ValidatableObject<T>)MemberwiseClone();
    }
}
