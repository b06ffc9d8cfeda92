/*
 * Runs a page that reads a tool's communication type and Ethernet settings, lets the user pick a
 * type and edit Ethernet addresses, and writes them back. On the first navigation, InitialiseData
 * reads the type with sub-command 0xB4 and then the Ethernet page, keeps that page in a field and
 * selects the matching type. Choosing Ethernet builds the UI model from the stored page and
 * attaches validators. Saving validates, writes the type with 0xB3 and, for Ethernet, writes a
 * copy of the stored page updated from the UI. A separate command reads the radio setting page and
 * hands it to the wireless setup page.
 */
using System.Collections.ObjectModel;
using System.Net;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Constants;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.DataServices.Parsers.Accessory;
using InsightConnect.DataServices.Parsers.Base;
using InsightConnect.DataServices.Parsers.QX;
using InsightConnect.DataServices.Validators;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.UiModels;
using InsightConnect.Models.PageParsers.Accessory;
using InsightConnect.Models.PageParsers.QX;

namespace InsightConnect.ViewModels.Accessory;

public partial class NetworkSettingPageViewModel : BaseEditPageViewModel
{
    private readonly IAppToolState _appToolState;
    
    /// <summary>
    /// Sub-command bytes placed in a QXBaseSubCommandPage to read and to write the communication
    /// type.
    /// </summary>
    private const byte _readCommunicationTypeCommand = 0xB4;
    private const byte _writeCommunicationTypeCommand = 0xB3;

    /// <summary>
    /// Holds the Ethernet page read from the tool. Both conversion methods dereference it, so they
    /// depend on InitialiseData having succeeded.
    /// </summary>
    private Ethernet _ethernetSetting = null!;
    /// <summary>
    /// Set only after both reads succeed, so OnNavigatedTo repeats the reads on each visit until
    /// one attempt works.
    /// </summary>
    private bool _isInitialised = false;

    #region Properties
    
    /// <summary>
    /// Null when the tool reports an id missing from CommunicationTypes; AreFieldsValid then
    /// refuses to save.
    /// </summary>
    [ObservableProperty] private TitleId? _selectedCommunicationType;
    [ObservableProperty] private EthernetUiModel _ethernetUiModel;
    [ObservableProperty] private ObservableCollection<TitleId>? _communicationTypes;
    [ObservableProperty] private ObservableCollection<TitleId>? _ipModes;
    /// <summary>
    /// True only while Ethernet is chosen with IP mode Id 0; it decides whether the three address
    /// fields are validated on save.
    /// </summary>
    [ObservableProperty] private bool _isStaticIp;
    #endregion
    
    #region Constructor
    
    public NetworkSettingPageViewModel(
        INavigationService navigationService, 
        ICommunicator communicator, 
        IAlertService alertService, 
        IAppLogger appLogger, 
        ILocalizationService localizationService, 
        IAppToolState appToolState
        ) : base(navigationService, communicator, alertService, appLogger, localizationService)
    {
        _appToolState = appToolState;
        this.EthernetUiModel = new EthernetUiModel();
        // Ids are the values compared with the tool's reply and written back on save; Id 0x04 is
        // the one every Ethernet branch tests for.
        this.CommunicationTypes =
        [
            new()
            {
                Id = 0x02, Title = LocalizationService.GetValue("Common_WiFi") + " 6"
            },
            new()
            {
                Id = 0x03,
                Title = "802.15.4"
            },
            new()
            {
                Id = 0x04,
                Title = LocalizationService.GetValue("Common_Ethernet")
            },
            new()
            {
                Id = 0x05,
                Title = LocalizationService.GetValue("Common_USB")
            }
        ];
        
        // Ids are cast to and from the Ethernet DhcpMode enum in the conversion methods, so they
        // must match that enum's values.
        this.IpModes =
        [
            new TitleId { Id = 0, Title = LocalizationService.GetValue("WifiSetupPage_IpMode_Static") },
            new TitleId { Id = 1, Title = LocalizationService.GetValue("WifiSetupPage_IpMode_Dynamic") }
        ];
    }
    #endregion
    
    #region Relay commands
    
    [RelayCommand]
    private void CommunicationTypeChanged(TitleId value)
    {
        this.AppLogger.InformationLog($"Communication type selected : {value.Title}");
        // Reset first so any type other than Ethernet leaves the static address fields off.
        this.IsStaticIp = false;

        if (value.Id == 0x04)
        {
            // Each Ethernet selection rebuilds the UI model from the stored tool page, discarding
            // earlier edits. The new model needs its validators attached again.
            this.EthernetUiModel = GetEthernetUiModel();
            AddEthernetValidationRules();
            this.IsStaticIp = this.EthernetUiModel.IpMode.Id == 0;
        }
        
    }
    [RelayCommand]
    private void IpModeChanged(TitleId? value)
    {
        // Null arrives when the selection is cleared; the current mode is kept.
        if (value == null) return;
        this.AppLogger.InformationLog($"IP mode selected : {value.Title}");
        this.IsStaticIp = value.Id == 0;
    }
    
    [RelayCommand]
    private async Task WirelessSetupAsync()
    {
        await OnWirelessSetupSelected().ConfigureAwait(false);
    }

    #endregion


    #region Initialise Data
    
    /// <summary>
    /// Shows a loader, reads the radio setting page whose start page comes from the tool state's
    /// flash memory, and opens the wireless setup page with it. When the start page is absent or
    /// the read returns null, it shows a toast and stays. The finally block also dismisses the
    /// loader on that early return.
    /// </summary>
    private async Task OnWirelessSetupSelected()
    {
        try
        {
            await this.AlertService.StartLoader(this.LocalizationService.GetValue("Common_Loader_Title")).ConfigureAwait(false);
            
            ushort? radioSettingStartPage = _appToolState.FlashMemory?.RadioSettingStartPage;

            RadioSetting? radioSettingResponse = null;
            if (radioSettingStartPage != null)
            {
                // The request carries only the page id; the reply is parsed by RadioSettingParser.
                radioSettingResponse = await SetToolMessage(new RadioSettingParser(), new RadioSetting() { PageId = radioSettingStartPage.Value })
                    .ConfigureAwait(false);
            }
            
            if (radioSettingResponse == null)
            {
                this.AppLogger.InformationLog("Radio setting fetch failed");
                await this.AlertService.DisplayToast( LocalizationService.GetValue("Common_Fetch_Failed"));
                return;
            }
            
            var data = new Dictionary<string, object>()
            {
                { "RadioSetting", radioSettingResponse }
            };
            // Navigation happens before the loader is dismissed, because the finally block runs
            // afterwards.
            await this.NavigationService.NavigateAsync("WirelessSetupPage", data).ConfigureAwait(false);
        }
        finally
        {
            await this.AlertService.DismissLoader().ConfigureAwait(false);
        }        
        
        

    }
    private async Task InitialiseData()
    {
        try
        {
            this.AppLogger.InformationLog("Initialise data started");
            await this.AlertService.StartLoader( LocalizationService.GetValue("Common_Loader_Title")).ConfigureAwait(false);
            
            // The reply's Data holds the type id that is matched further down.
            var communicationTypeRequestPage = new QXBaseSubCommandPage { SubCommand = _readCommunicationTypeCommand };

            QXBaseSubCommandPage? communicationTypeResponse = await SetToolMessage(new QxBaseSubCommandParser(), communicationTypeRequestPage).ConfigureAwait(false);
            
            // The Ethernet page is requested only after the type read succeeds, so the check below
            // covers both failures.
            if (communicationTypeResponse != null)
            {
                var ethernetRequest = new Ethernet { PageId = ToolConstants.EthernetPage };
                
                this._ethernetSetting = await SetToolMessage(new EthernetParser(), ethernetRequest).ConfigureAwait(false);
            }

            // Despite its null! initialiser, the field is null after a failed Ethernet read.
            if (communicationTypeResponse == null || this._ethernetSetting == null)
            {
                this.AppLogger.InformationLog("Communication type or ethernet fetch failed");
                await OnInitialDataFetchFailed().ConfigureAwait(false);
                return;
            }   
            
            // FirstOrDefault gives null for an unknown id, which leaves no type selected.
            this.SelectedCommunicationType = this.CommunicationTypes.FirstOrDefault(c => c.Id == communicationTypeResponse.Data);
                
            AddValidationRules();
            
            this._isInitialised = true;
            this.AppLogger.InformationLog("Initialise data completed");
            
        }
        finally
        {
            await this.AlertService.DismissLoader().ConfigureAwait(false);
        }
        
    }
    #endregion

    #region Ui/Model Conversions
    
    private EthernetUiModel GetEthernetUiModel()
    {
        this.AppLogger.InformationLog("Get ethernet ui model started");
            
        var ethernetUiModel = new EthernetUiModel
        {
            IpMode = this.IpModes!.FirstOrDefault(s => s.Id == (int)_ethernetSetting.DhcpMode),
            DeviceIp = { Value = _ethernetSetting.DeviceIp.ToString() },
            GatewayIp = { Value = _ethernetSetting.GatewayIp.ToString() },
            NetmaskIp = { Value = _ethernetSetting.NetmaskIp.ToString() }
        };
            
        this.AppLogger.InformationLog("Get ethernet ui model completed");
        return ethernetUiModel;
    }
    
    private Ethernet GetEthernetModel()
    {
        this.AppLogger.InformationLog("Get ethernet model from ui model started");
        
        // Edits a DeepCopy so the stored page is unchanged, and fields this page does not show
        // carry over from the read.
        var ethernetModel = this._ethernetSetting.DeepCopy();
            
        // Save only reaches this for Ethernet after AreFieldsValid has confirmed that IpMode is
        // set.
        ethernetModel.DhcpMode = (Common.Enums.Wifi.IpMode)this.EthernetUiModel.IpMode!.Id;
        
        // The TryParse results are ignored. A failed parse leaves the out value null, and the
        // fallback below sends 0.0.0.0. For example, an empty field in dynamic mode, which is not
        // validated, is written as 0.0.0.0.
        IPAddress.TryParse(this.EthernetUiModel.DeviceIp.Value, out var deviceIp);
        IPAddress.TryParse(this.EthernetUiModel.GatewayIp.Value, out var gatewayIp);
        IPAddress.TryParse(this.EthernetUiModel.NetmaskIp.Value, out var netmaskIp);
            
        ethernetModel.DeviceIp = deviceIp ?? IPAddress.Any;
        ethernetModel.GatewayIp = gatewayIp ?? IPAddress.Any;
        ethernetModel.NetmaskIp = netmaskIp ?? IPAddress.Any;
            
        this.AppLogger.InformationLog("Get ethernet model from ui model completed");
        return ethernetModel;
    }
    #endregion

    #region Validation rule

    private void AddValidationRules()
    {
        AddEthernetValidationRules();
    }
    
    private void AddEthernetValidationRules()
    {
        // One IpValidator instance is shared by all three fields.
        var ipValidator = new IpValidator { ErrorMessage = LocalizationService.GetValue("Error_Common_Invalid_IpAddress") };
        // A format template filled with each field's localized label.
        var requiredTemplate = LocalizationService.GetValue("Error_Common_Required");
        
        this.EthernetUiModel.DeviceIp.Validations.AddRange([
            new RequiredValidator { ErrorMessage = string.Format(requiredTemplate, LocalizationService.GetValue("WifiSetupPage_Device_IP_Address")) },
            ipValidator
        ]); 
        
        this.EthernetUiModel.GatewayIp.Validations.AddRange([
            new RequiredValidator { ErrorMessage = string.Format(requiredTemplate, LocalizationService.GetValue("WifiSetupPage_Gateway_IP_Address")) },
            ipValidator
        ]); 
        
        this.EthernetUiModel.NetmaskIp.Validations.AddRange([
            new RequiredValidator { ErrorMessage = string.Format(requiredTemplate, LocalizationService.GetValue("WifiSetupPage_Netmask_IP_Address")) },
            ipValidator
        ]); 
    }
    
    /// <summary>
    /// Fails when no type is selected. For Ethernet it also needs an IP mode, and in static mode
    /// all three addresses must validate. The &amp;&amp; chain stops at the first failing field, so
    /// later fields are not validated on that pass.
    /// </summary>
    private bool AreFieldsValid()
    {
        this.AppLogger.InformationLog("Validating the fields started");
        
        var isValid = this.SelectedCommunicationType != null;
        
        if (isValid && this.SelectedCommunicationType!.Id == 0x04)
        {
            isValid = this.EthernetUiModel.IpMode != null;
            if (isValid && IsStaticIp)
                isValid = this.EthernetUiModel.DeviceIp.Validate() &&
                          this.EthernetUiModel.GatewayIp.Validate() &&
                          this.EthernetUiModel.NetmaskIp.Validate();

        }
            
        this.AppLogger.InformationLog($"Validating the fields completed | Is valid : {isValid}");

        return isValid;
    }
    
    #endregion
    
    #region Save Tool Data
    
    protected override void SetSaveButtonTitle()
    {
        SaveButtonTitle = this.LocalizationService.GetValue("Common_Send_To_Tool");
    }

    /// <summary>
    /// Validates, then writes the communication type and, for Ethernet, the Ethernet page, all
    /// under a saving loader. Success shows a toast and goes back; failure shows a toast and stays.
    /// </summary>
    protected override async Task OnSave()
    {
        if (!AreFieldsValid()) return;
        this.AppLogger.InformationLog("Saving the data is started");
        
        var isSuccess = false;

        try
        {
            await this.AlertService.StartLoader( LocalizationService.GetValue("Common_Loader_Saving")).ConfigureAwait(false);
            // The same options are passed to both writes.
            var toolMessageOptions = Common.Enums.ToolMessageOption.SkipValidation | Common.Enums.ToolMessageOption.SkipDataInResponse | Common.Enums.ToolMessageOption.SkipNackResponse;
            
            // The selected Id is sent as the data word, e.g. Ethernet sends 4.
            var communicationPage = new QXBaseSubCommandPage { SubCommand = _writeCommunicationTypeCommand, Data = (ushort)this.SelectedCommunicationType!.Id };
            
            var response = await SetToolMessage(new QxBaseSubCommandParser(), communicationPage, true, options: toolMessageOptions)
                .ConfigureAwait(false);

            // The Ethernet page is written only after the type write returns non-null. For
            // Ethernet, isSuccess then reflects the second write alone.
            if (response != null)
            {
                isSuccess = true;
                
                if (this.SelectedCommunicationType!.Id == 0x04)
                {
                    var ethernet = GetEthernetModel();

                    // Sets the page id on the copy explicitly before writing it.
                    ethernet.PageId = ToolConstants.EthernetPage;
                    var ethernetResponse = await SetToolMessage(new EthernetParser(), ethernet, true, options: toolMessageOptions)
                        .ConfigureAwait(false);
                    
                    isSuccess = ethernetResponse != null;
                }
            }
        }
        finally
        {
            await this.AlertService.DismissLoader().ConfigureAwait(false);
        }
        // The result is reported after the loader's finally block has run.
        if (isSuccess)
        {
            this.AppLogger.InformationLog("Successfully saved the data");
            await this.AlertService.DisplayToast( LocalizationService.GetValue("Common_SaveToolData_Success") );
            await this.NavigationService.GoBackAsync().ConfigureAwait(false);
        }
        else
        {
            this.AppLogger.InformationLog("Failed to save the data");
            await this.AlertService.DisplayToast( LocalizationService.GetValue("Common_SaveToolData_Failed") );
        }
    }
    #endregion
    
    #region Navigation 
    /// <summary>
    /// Starts the tool reads without awaiting them, until one initialisation attempt has succeeded.
    /// </summary>
    public override void OnNavigatedTo()
    {
        base.OnNavigatedTo();
        
        // The handler passed to Await rethrows any exception it receives.
        if(!this._isInitialised)
            InitialiseData().Await(ex => { throw ex;});
    }

    #endregion
}
