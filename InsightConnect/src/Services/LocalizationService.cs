/*
 * Forwards every member to the shared LocalizationResourceManager.Current instance and keeps no
 * state of its own, so setting CurrentCulture here changes the culture for every user of that
 * manager.
 */
using InsightConnect.Interfaces.Services;
using InsightConnect.Localization;
using System.ComponentModel;
using System.Globalization;

namespace InsightConnect.Services;

public class LocalizationService : ILocalizationService
{
    public string GetValue(string resourceKey)
    {
        return LocalizationResourceManager.Current.GetValue(resourceKey);
    }

    public string GetValueByCulture(string resourceKey, CultureInfo culture = null)
    { 
        return LocalizationResourceManager.Current.GetValueByCulture(resourceKey, culture);
    }

    public CultureInfo CurrentCulture
    {
        get => LocalizationResourceManager.Current.CurrentCulture;
        set => LocalizationResourceManager.Current.CurrentCulture = value;
    } 

    /// <summary>
    /// Handlers are attached directly to the manager, so they fire for changes made through it by
    /// any caller, not only through this wrapper.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged
    {
        add => LocalizationResourceManager.Current.PropertyChanged += value;
        remove => LocalizationResourceManager.Current.PropertyChanged -= value;
    }
}
