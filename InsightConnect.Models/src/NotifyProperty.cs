/*
 * Base for change-notifying models: each derived setter hands its backing field to SetProperty,
 * which stores a differing, accepted value and raises PropertyChanged under the calling property's
 * name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace InsightConnect.Models
{
    public class NotifyProperty : INotifyPropertyChanged
    {
        protected virtual bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null, Func<T, T, bool> validateValue = null)
        {
            // Uses the type's default comparer, so an overridden Equals decides what counts as
            // unchanged, and in that case nothing is stored or raised.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            if (validateValue != null && !validateValue(backingStore, value))
                return false;

            backingStore = value;
            // onChanged runs after the store and before PropertyChanged.
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
