namespace InsightConnect.Common.Constants;

/// <summary>
/// Contains constant values representing the keys used for passing parameters between pages or across different parts of the application.
/// </summary>
public static class ParameterKeys
{
    //Key is used to represent the title of the page
    public const string Title = nameof(Title);

    /// <summary>
    /// Parameter keys are nameof strings, so the sending and receiving pages must both use the
    /// constant, not a literal; renaming a member changes the key.
    /// </summary>
    public const string IsNewToolConnected = nameof(IsNewToolConnected);
    public const string BluetoothTool = nameof(BluetoothTool);
    public const string UpdateBluetoothTool = nameof(UpdateBluetoothTool);

    // This key is used to pass the PSET ID.
    public const string PsetId = nameof(PsetId);

    // This key is used to pass the step id to the step related page.
    public const string StepId = nameof(StepId);

    /// <summary>
    /// Step payload keys are separate from StepId, so a page can receive an identifier, full data,
    /// or both.
    /// </summary>
    public const string CommonStepData = nameof(CommonStepData);
    public const string StepData = nameof(StepData);
    public const string PsetSteps = nameof(PsetSteps);
    public const string IsPrevailingTorque = nameof(IsPrevailingTorque);
    /// <summary>
    /// PageRoute carries a PageRoutes value, so it must match a registered route.
    /// </summary>
    public const string PageRoute = nameof(PageRoute);

    /// <summary>
    /// Eor, RtsEor and ClutchEor are distinct keys, so a page reading one will not see data passed
    /// under another.
    /// </summary>
    public const string Eor = nameof(Eor);
    public const string IsActivePset = nameof(IsActivePset);
    public const string GeneralSetting = nameof(GeneralSetting);
    public const string RadioSetting = nameof(RadioSetting);

    public const string AlertDialogConfiguration = nameof(AlertDialogConfiguration);
    /// <summary>
    /// MinValue and MaxValue are expected to carry bounds taken from RangeConstants.
    /// </summary>
    public const string MinValue = nameof(MinValue);
    public const string MaxValue = nameof(MaxValue);

    // Key is used to represent the tool value as a property in SliderConfiguration
    public const string ToolValue = nameof(ToolValue);

    /// <summary>
    /// CalibrateCycles is a separate key from the other calibration-related keys.
    /// </summary>
    public const string CalibrateCycles = nameof(CalibrateCycles);

    // Key specifies forward/reverse tool type
    public const string ToolFamilyType = nameof(ToolFamilyType);
    /// <summary>
    /// Rts keys are kept apart from Pset and Eor so that Rts pages can take their own data shape.
    /// </summary>
    public const string RtsPset = nameof(RtsPset);
    public const string RtsEor = nameof(RtsEor);

    // Key used to pass the regex of Passcode
    public const string PasscodeRegex = nameof(PasscodeRegex);

    // Key used to pass the text to be displayed in the hint component
    public const string HintText = nameof(HintText);

    // Key used to identify whether the page has the ability to refresh
    public const string CanRefresh = nameof(CanRefresh);

    /// <summary>
    /// PMAlarm is cased differently from the PmAlarm page routes; the strings differ, so the two
    /// must not be mixed.
    /// </summary>
    public const string PMAlarm = nameof(PMAlarm);

    // Key used to pass the tool value as a parameter when creating instance of SliderConfiguration
    public const string Torque = nameof(Torque);

    /// <summary>
    /// Clutch and Wi-Fi keys follow the same nameof pattern as the rest.
    /// </summary>
    public const string ClutchEor = nameof(ClutchEor);
    public const string WifiDevice = nameof(WifiDevice);
    public const string WifiSetting = nameof(WifiSetting);
}
