namespace InsightConnect.Common.Constants;

/// <summary>
/// Contains constant values representing the keys used to register and identify additional components such as popups in the application.
/// </summary>
public static class PopupKeys
{
    /// <summary>
    /// Popup keys are nameof strings, so each must match the name the popup is registered under.
    /// </summary>
    public const string DefaultPasscodePopup = nameof(DefaultPasscodePopup);
    public const string AuthPasscodePopup = nameof(AuthPasscodePopup);
    public const string AlertPopup = nameof(AlertPopup);
    /// <summary>
    /// CalibrateMeasurePopup pairs with the CalibrateCycles parameter key.
    /// </summary>
    public const string CalibrateMeasurePopup = nameof(CalibrateMeasurePopup);
}
