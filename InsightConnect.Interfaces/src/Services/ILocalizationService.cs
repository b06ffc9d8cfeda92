using System.ComponentModel;
using System.Globalization;

namespace InsightConnect.Interfaces.Services;

/// <summary>
/// Localized texts; PropertyChanged is raised when the culture changes.
/// </summary>
public interface ILocalizationService : INotifyPropertyChanged
{
    string GetValue(string resourceKey);

    string GetValueByCulture(string resourceKey, CultureInfo culture = null);

    CultureInfo CurrentCulture { get; set; }
}
