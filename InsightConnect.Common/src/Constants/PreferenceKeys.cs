namespace InsightConnect.Common.Constants;

/// <summary>
/// Contains constant values representing preference keys used to store and retrieve specific preferences in Application.
/// </summary>
public static class PreferenceKeys
{
    /// <summary>
    /// Preference keys are persisted, so renaming a member orphans values already stored under the
    /// old name.
    /// </summary>
    public const string CanShowDefaultPopup = nameof(CanShowDefaultPopup);
    public const string SelectedLanguage = nameof(SelectedLanguage);
    /// <summary>
    /// IsLogEnabled backs IAppLogger.IsLogEnabled across launches.
    /// </summary>
    public const string IsLogEnabled = nameof(IsLogEnabled);
}
