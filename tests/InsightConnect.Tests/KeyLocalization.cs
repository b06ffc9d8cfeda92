using System.ComponentModel;
using System.Globalization;
using InsightConnect.Interfaces.Services;

namespace InsightConnect.Tests;

/// <summary>
/// Answers every key with the key itself, so a test sees which message was chosen.
/// </summary>
internal sealed class KeyLocalization : ILocalizationService
{
    public static readonly KeyLocalization Instance = new();

    public event PropertyChangedEventHandler? PropertyChanged;

    public CultureInfo CurrentCulture { get; set; } = CultureInfo.InvariantCulture;

    public string GetValue(string resourceKey) => resourceKey;

    public string GetValueByCulture(string resourceKey, CultureInfo culture = null) => resourceKey;
}
