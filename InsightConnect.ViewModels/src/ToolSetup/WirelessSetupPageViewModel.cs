/*
 * Backs the wireless setup page, which edits one RadioSetting received through navigation query
 * attributes, validates the edits and writes them back to the tool. OnApplyQueryAttributes stores
 * the setting and calls InitialiseData, which converts the stored values into display values,
 * fixes the RF channel range and then builds the validation rules from that range. Editing the RF
 * channel rebuilds the transmit power range and its rules, because the allowed power depends on
 * the channel. OnSave validates every field, reverses the display conversions on a copy of the
 * setting and sends it with RadioSettingParser. A success toast is followed by navigation back.
 */
using System.Collections.Specialized;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using InsightConnect.Common.Enums;
using InsightConnect.Common.Logger;
using InsightConnect.DataServices.Converters;
using InsightConnect.DataServices.Parsers.QX;
using InsightConnect.DataServices.Validators;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Interfaces;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.UiModels;

namespace InsightConnect.ViewModels.ToolSetup;

public partial class WirelessSetupPageViewModel : BaseEditPageViewModel
{
    #region Constructor

    public WirelessSetupPageViewModel(INavigationService navigationService, ICommunicator communicator,
        IAlertService alertService, IAppLogger appLogger, ILocalizationService localizationService,
        IAppToolState appToolState) : base(
        navigationService, communicator, alertService, appLogger, localizationService)
    {
        // Every bound field and range is created here, so bindings and validators have objects
        // before any query data arrives.
        PanId = new ValidatableObject<string>();
        RfChannel = new ValidatableObject<string>();
        TransmitPower = new ValidatableObject<string>();
        RfChannelRange = new RangeModel();
        TransmitPowerRange = new RangeModel();
        _appToolState = appToolState;
    }

    #endregion

    #region Private Variables

    private readonly IAppToolState _appToolState;

    #endregion

    #region Observable Properties

    [ObservableProperty] private bool _canEditWirelessFields;


    [ObservableProperty] private bool _isWirelessEnabled;

    [ObservableProperty] private string? _localMacAddress;

    [ObservableProperty] private ValidatableObject<string> _panId;

    [ObservableProperty] private ValidatableObject<string> _rfChannel;

    [ObservableProperty] private ValidatableObject<string> _transmitPower;

    [ObservableProperty] private RangeModel _rfChannelRange;

    [ObservableProperty] private RangeModel _transmitPowerRange;

    #endregion

    #region Binding Properties/Commands

    private RadioSetting? _radioSetting;
    /// <summary>
    /// Display channel = stored channel + 11, so a stored 0 shows as 11 and a stored 15 shows as
    /// 26.
    /// </summary>
    private const int _rfChannelAddOnValue = 11;
    /// <summary>
    /// When IsAnarenRadio is true, display power = stored power − 1, so a stored 5 shows as 4.
    /// </summary>
    private const int _anarenTxPowerOffset = 1;
    private const string _macColon = ":";

    /// <summary>
    /// When the channel changes, the transmit power range is recomputed first and the power rules
    /// are rebuilt from it. For example, moving from 12 to 14 raises the maximum power from 1 to 4.
    /// </summary>
    [RelayCommand]
    private void RfChannelTextChanged()
    {
        AppLogger.InformationLog($"Rf channel value entered : {RfChannel?.Value}");
        UpdateTransmitPowerRange();
        UpdateTransmitPowerValidations();
    }
    #endregion

    #region Categorical methods

    #region Update drivable values

    private void UpdateCanEditWirelessFields()
    {
        // Wireless fields are editable only while the page is in edit mode and wireless is
        // enabled, so turning wireless off locks them even during editing.
        CanEditWirelessFields = CanEdit && IsWirelessEnabled;
    }

    /// <summary>
    /// A change to IsWirelessEnabled can change editability, so the combined flag is recomputed
    /// here.
    /// </summary>
    partial void OnIsWirelessEnabledChanged(bool value)
    {
        UpdateCanEditWirelessFields();
    }

    #endregion

    #region Initialise Data

    private void InitialiseData()
    {
        AppLogger.InformationLog("Initialise data started");
        // The null-forgiving operator relies on OnApplyQueryAttributes having set _radioSetting
        // just before this call.
        IsWirelessEnabled = _radioSetting!.IsWirelessEnable;
        LocalMacAddress = StringConverter.GetHexString(_radioSetting.MacAddress!, _macColon);
        PanId.Value = $"{_radioSetting.PanId}";
        RfChannel.Value = $"{_radioSetting.RfChannel + _rfChannelAddOnValue}";
        TransmitPower.Value =
            $"{(IsAnarenRadio() ? _radioSetting.TxPower - _anarenTxPowerOffset : _radioSetting.TxPower)}";
        // The RF channel range must be set before AddValidationRules, because the channel
        // validators copy its min and max when they are built.
        UpdateRfChannelRange();
        AddValidationRules();
        AppLogger.InformationLog("Initialise data completed");
    }

    #endregion

    #region Button clicks

    protected override void OnEdit()
    {
        base.OnEdit();
        AppLogger.InformationLog("Edit button clicked");
        // Recomputed after base.OnEdit so the wireless flag reflects any change that call makes to
        // CanEdit.
        UpdateCanEditWirelessFields();
    }

    protected override async Task OnSave()
    {
        // Nothing is sent and no loader appears when any field fails validation.
        if (!AreFieldsValid())
        {
            return;
        }
        AppLogger.InformationLog("Saving the radio setting data");
        var isSuccess = false;
        try
        {
            await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Saving"))
                .ConfigureAwait(false);
            // The edits go onto the result of DeepCopy rather than onto _radioSetting itself.
            var radioSetting = _radioSetting!.DeepCopy();
            radioSetting.IsWirelessEnable = IsWirelessEnabled;
            // The parse result is ignored because AreFieldsValid has already required each field
            // to be a whole number within range.
            ushort.TryParse(PanId.Value, out var panId);
            radioSetting.PanId = panId;
            int.TryParse(RfChannel.Value, out var rfChannel);
            // Reverses the display offset. A displayed 26 is stored as 15.
            radioSetting.RfChannel = (byte)(rfChannel - _rfChannelAddOnValue);
            sbyte.TryParse(TransmitPower.Value, out var transmitPower);
            // Reverses the power offset. On a build 2 radio, a displayed −1 is stored as 0.
            radioSetting.TxPower = (byte)(IsAnarenRadio() ? transmitPower + _anarenTxPowerOffset : transmitPower);
            // When the flash memory page for the radio setting is unknown, nothing is sent and
            // isSuccess stays false, so the failure toast is shown.
            if (_appToolState.FlashMemory?.RadioSettingStartPage != null)
            {
                radioSetting.PageId = _appToolState.FlashMemory.RadioSettingStartPage;
                var radioSettingData = await this.SetToolMessage(new RadioSettingParser(), radioSetting, isSetPack: true)
                    .ConfigureAwait(false);
                // Success means only that SetToolMessage returned a non-null result.
                isSuccess = radioSettingData != null;
            }
        }
        finally
        {
            // The loader is dismissed even if the send throws.
            await AlertService.DismissLoader().ConfigureAwait(false);
        }

        var messageText = isSuccess
            ? LocalizationService.GetValue("Common_SaveToolData_Success")
            : LocalizationService.GetValue("Common_SaveToolData_Failed");
        AppLogger.InformationLog($"Save radio setting data toast message : {messageText}");
        await AlertService.DisplayToast(messageText).ConfigureAwait(false);
        if (isSuccess)
        {
            // The page stays open after a failure so the user can retry.
            await NavigationService.GoBackAsync().ConfigureAwait(false);
        }
    }

    #endregion

    #region Validations

    private void AddValidationRules()
    {
        var numberValidationRule = new NumberValidator
        {
            ErrorMessage = LocalizationService.GetValue("Error_Common_Invalid_Number")
        };
        var decimalValidationRule = new DecimalValidator
        {
            ErrorMessage = LocalizationService.GetValue("Error_Common_NoDecimal")
        };
        var requiredErrorLocalizedText = LocalizationService.GetValue("Error_Common_Required");
        var greaterThanOrEqualText = LocalizationService.GetValue("Error_Common_GreaterEqual");
        var lesserThanOrEqualText = LocalizationService.GetValue("Error_Common_LesserEqual");
        var panIdValidations = new List<IValidationRule<string>>
        {
            new RequiredValidator
            {
                ErrorMessage = string.Format(requiredErrorLocalizedText,
                    LocalizationService.GetValue("WirelessSetupPage_Pan_Id"))
            },
            numberValidationRule,
            decimalValidationRule,
            new GreaterThanOrEqualToValidator
            {
                MinimumValue = 0, ErrorMessage = string.Format(greaterThanOrEqualText, 0)
            },
            new LesserThanOrEqualToValidator
                { MaximumValue = ushort.MaxValue - 1, ErrorMessage = string.Format(lesserThanOrEqualText, 65534) }
        };
        PanId.Validations.AddRange(panIdValidations, NotifyCollectionChangedAction.Add);
        var rfChannelValidations = new List<IValidationRule<string>>
        {
            new RequiredValidator
            {
                ErrorMessage = string.Format(requiredErrorLocalizedText,
                    LocalizationService.GetValue("WirelessSetupPage_RF_Channel"))
            },
            numberValidationRule,
            decimalValidationRule,
            new GreaterThanOrEqualToValidator
            {
                MinimumValue = RfChannelRange.MinValue,
                ErrorMessage = string.Format(greaterThanOrEqualText, RfChannelRange.MinValue)
            },
            new LesserThanOrEqualToValidator
            {
                MaximumValue = RfChannelRange.MaxValue,
                ErrorMessage = string.Format(lesserThanOrEqualText, RfChannelRange.MaxValue)
            }
        };
        // These channel bounds are fixed when the rules are built. They do not follow later range
        // changes unless the rules are rebuilt.
        RfChannel.Validations.AddRange(rfChannelValidations, NotifyCollectionChangedAction.Add);
        UpdateTransmitPowerRange();
        UpdateTransmitPowerValidations();
    }

    private void UpdateTransmitPowerValidations()
    {
        // Clearing first means the new bounds replace the old rules instead of adding to them.
        TransmitPower.Validations.Clear();
        var txPowerValidations = new List<IValidationRule<string>>
        {
            new RequiredValidator
            {
                ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_Required"),
                    LocalizationService.GetValue("WirelessSetupPage_Transmit_Power"))
            },
            new NumberValidator { ErrorMessage = LocalizationService.GetValue("Error_Common_Invalid_Number") },
            new DecimalValidator { ErrorMessage = LocalizationService.GetValue("Error_Common_NoDecimal") },
            new GreaterThanOrEqualToValidator
            {
                MinimumValue = TransmitPowerRange.MinValue,
                ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_GreaterEqual"),
                    TransmitPowerRange.MinValue)
            },
            new LesserThanOrEqualToValidator
            {
                MaximumValue = TransmitPowerRange.MaxValue,
                ErrorMessage = string.Format(LocalizationService.GetValue("Error_Common_LesserEqual"),
                    TransmitPowerRange.MaxValue)
            }
        };
        TransmitPower.Validations.AddRange(txPowerValidations, NotifyCollectionChangedAction.Add);
    }

    /// <summary>
    /// The minimum power is −1 on a build 2 radio and 0 otherwise. The maximum depends on the
    /// displayed channel: 11 gives 0, 12 gives 1, 13–24 give 4, 25 gives 0 and 26 gives −1 on build
    /// 2 (0 otherwise). Any other value gives 0, including text that fails to parse and becomes 0.
    /// For example, channel 26 on build 2 allows only −1.
    /// </summary>
    private void UpdateTransmitPowerRange()
    {
        var isAnarenRadio = IsAnarenRadio();
        int.TryParse(RfChannel.Value, out var rfChannelValue);
        TransmitPowerRange.MinValue = isAnarenRadio ? -1 : 0;
        TransmitPowerRange.MaxValue = rfChannelValue switch
        {
            11 => 0,
            12 => 1,
            >= 13 and <= 24 => 4,
            25 => 0,
            26 => isAnarenRadio ? -1 : 0,
            _ => 0
        };
    }

    private void UpdateRfChannelRange()
    {
        RfChannelRange.MinValue = 11;
        // Channel 26 is allowed only when IsAnarenRadio is true.
        RfChannelRange.MaxValue = IsAnarenRadio() ? 26 : 25;
        AppLogger.InformationLog($"Radio version : {_appToolState.CurrentStatus?.RadioVersion}");
    }

    private bool IsAnarenRadio()
    {
        // A missing status or radio version compares unequal to 2, so the radio counts as not
        // build 2.
        return _appToolState.CurrentStatus?.RadioVersion?.Build == 2;
    }

    private bool AreFieldsValid()
    {
        // The && short-circuits, so after the first failing field the later fields are not
        // validated and show no errors.
        var allFieldsValid = PanId.Validate() && RfChannel.Validate() && TransmitPower.Validate();
        AppLogger.InformationLog($"Validated the fields | Is valid : {allFieldsValid}");
        return allFieldsValid;
    }

    #endregion

    #endregion

    #region Overrides (I.E Page Life Cycle methods)

    public override void OnApplyQueryAttributes(IDictionary<string, object> query)
    {
        AppLogger.InformationLog("Query attributes received");
        if (query.ContainsKey("RadioSetting"))
        {
            // Initialisation runs only when the RadioSetting key is present. The cast throws if
            // the value is not a RadioSetting.
            _radioSetting = (RadioSetting)query["RadioSetting"];
            InitialiseData();
        }
    }

    #endregion
}
