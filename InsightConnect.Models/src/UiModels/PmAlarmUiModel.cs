/*
 * Editable state of one alarm entry: a notifying title, flags, type, values and labels, plus a
 * validatable type count. It compares by value: Equals, GetHashCode and both operators all use the
 * same eleven members, with TypeCount taken through its Value.
 */
using System;
using System.Collections.Generic;

namespace InsightConnect.Models.UiModels
{
    public class PmAlarmUiModel : NotifyProperty, IEquatable<PmAlarmUiModel>
    {
        private string _title;
        private bool _isAlarmEnabled;
        private bool _isToolDisabled;
        private TitleId _alarmType;
        private string _startValue;
        private string _expireValue;

        private string _typeCountTitle;

        private string _startTitle;
        private string _expireTitle;

        public PmAlarmUiModel()
        {
            TypeCount = new ValidatableObject<string>();
        }

        /// <summary>
        /// AlarmId is a plain property: it takes part in equality but raises no change
        /// notification.
        /// </summary>
        public byte AlarmId { get; set; }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public bool IsAlarmEnabled
        {
            get => _isAlarmEnabled;
            set => SetProperty(ref _isAlarmEnabled, value);
        }
        public bool IsToolDisabled
        {
            get => _isToolDisabled;
            set => SetProperty(ref _isToolDisabled, value);
        }

        public TitleId AlarmType
        {
            get => _alarmType;
            set => SetProperty(ref _alarmType, value);
        }

        /// <summary>
        /// Auto-property created in the constructor; Equals reads TypeCount.Value directly, so it
        /// must stay non-null on both objects being compared, while GetHashCode tolerates null.
        /// </summary>
        public ValidatableObject<string> TypeCount { get; set; }

        public string StartValue
        {
            get => _startValue;
            set => SetProperty(ref _startValue, value);
        }

        public string ExpireValue
        {
            get => _expireValue;
            set => SetProperty(ref _expireValue, value);
        }

        public string TypeCountTitle
        {
            get => _typeCountTitle;
            set => SetProperty(ref _typeCountTitle, value);
        }

        public string StartTitle
        {
            get => _startTitle;
            set => SetProperty(ref _startTitle, value);
        }

        public string ExpireTitle
        {
            get => _expireTitle;
            set => SetProperty(ref _expireTitle, value);
        }

        public override bool Equals(object obj) => Equals(obj as PmAlarmUiModel);

        /// <summary>
        /// Checks AlarmId first, then each field in order, stopping at the first mismatch.
        /// AlarmType uses TitleId equality, so two alarms whose types are different instances with
        /// the same Id, Title and Icon still count as equal.
        /// </summary>
        public bool Equals(PmAlarmUiModel other) => other != null &&
                AlarmId == other.AlarmId &&
                Title == other.Title &&
                IsAlarmEnabled == other.IsAlarmEnabled &&
                IsToolDisabled == other.IsToolDisabled &&
                EqualityComparer<TitleId>.Default.Equals(AlarmType, other.AlarmType) &&
                TypeCount.Value == other.TypeCount.Value &&
                StartValue == other.StartValue &&
                ExpireValue == other.ExpireValue &&
                TypeCountTitle == other.TypeCountTitle &&
                StartTitle == other.StartTitle &&
                ExpireTitle == other.ExpireTitle;

        /// <summary>
        /// Builds the hash incrementally with HashCode.Add because eleven values exceed the eight
        /// that HashCode.Combine accepts.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = new HashCode();
            hash.Add(AlarmId);
            hash.Add(Title);
            hash.Add(IsAlarmEnabled);
            hash.Add(IsToolDisabled);
            hash.Add(AlarmType);
            hash.Add(TypeCount?.Value);
            hash.Add(StartValue);
            hash.Add(ExpireValue);
            hash.Add(TypeCountTitle);
            hash.Add(StartTitle);
            hash.Add(ExpireTitle);
            return hash.ToHashCode();
        }

        /// <summary>
        /// Null-aware: two nulls are equal and a single null is unequal before Equals runs.
        /// </summary>
        public static bool operator ==(PmAlarmUiModel left, PmAlarmUiModel right) => EqualityComparer<PmAlarmUiModel>.Default.Equals(left, right);

        public static bool operator !=(PmAlarmUiModel left, PmAlarmUiModel right) => !(left == right);
    }
}
