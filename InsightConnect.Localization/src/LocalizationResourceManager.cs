using System.ComponentModel;
using System.Globalization;
using InsightConnect.Localization.Strings;

namespace InsightConnect.Localization
{
    /// <summary>
    /// Shared access to the <see cref="AppResource"/> strings in the language the user chose. Text bound
    /// to the indexer (see <see cref="TranslateExtension"/>) refreshes when <see cref="CurrentCulture"/> changes.
    /// </summary>
    public class LocalizationResourceManager : INotifyPropertyChanged
    {
        public static LocalizationResourceManager Current { get; } = new();

        private LocalizationResourceManager()
        {
        }

        public string this[string resourceKey] => GetValue(resourceKey);

        public string GetValue(string resourceKey) => GetValueByCulture(resourceKey, CurrentCulture);

        /// <summary>
        /// A null culture reads the neutral (English) strings rather than the current UI culture.
        /// </summary>
        public string GetValueByCulture(string resourceKey, CultureInfo culture = null)
            => AppResource.ResourceManager.GetString(resourceKey, culture ?? CultureInfo.InvariantCulture);

        public CultureInfo CurrentCulture
        {
            get => AppResource.Culture ?? CultureInfo.CurrentUICulture;
            set
            {
                AppResource.Culture = value;
                // A null name tells bindings that every value, indexer included, has changed.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
