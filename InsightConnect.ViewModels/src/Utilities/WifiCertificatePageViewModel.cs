/*
 * Backs a page where the user picks Wi-Fi certificate .pem files and sends them to the connected
 * tool. The selected certificate type decides between one combined file and up to three separate
 * files; the separate option is only offered for Revolution tools. SendCertificateAsync checks the
 * selection and validators, then OnSendCertificateExecuted shows a loader and passes each chosen
 * file to UploadCertificate together with a slot value from the Get…CertificateAction methods.
 * UploadCertificate loads the file content and dispatches by tool family: Revolution goes through
 * FirmwareHelper.RtsFirmwareUpdate, while QX and Accessory write the content page by page to flash
 * and then confirm the image ID. On success an alert is shown and the page navigates back;
 * otherwise the error is shown as a toast.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.DataServices.Parsers.Base;
using InsightConnect.DataServices.Parsers.QX;
using InsightConnect.DataServices.ToolCommunication;
using InsightConnect.DataServices.Validators;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Files;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.UiModels;
using InsightConnect.ViewModels.Helpers;
using InsightConnect.ViewModels.Helpers.Firmware;

namespace InsightConnect.ViewModels.Utilities;

public partial class WifiCertificatePageViewModel : BasePageViewModel
{
    private readonly IFileService _fileService;

    /// <summary>
    /// Shared by every SetToolMessage call in this class, so each exchange may retry and is forced
    /// to retry.
    /// </summary>
    private readonly ToolMessageOption _toolMessageOptions = ToolMessageOption.CanDoRetry | ToolMessageOption.ForceRetry;

    private readonly IAppToolState _appToolState;

    private readonly IAppServices _appServices;

    private readonly FirmwareHelper _firmwareHelper;

    /// <summary>
    /// Matched against SelectedCertificateType.Id; id 2 is only added to CertificateTypes for
    /// Revolution tools.
    /// </summary>
    private const int _certificate_CombinedId = 1;
    private const int _certificate_IndividualId = 2;
    /// <summary>
    /// Bytes per flash page; certificate content is sent in slices of this size, and the init page
    /// and the image pack are built with it.
    /// </summary>
    private const int _pageDataSize = 64;
    /// <summary>
    /// Base flash page for QX/Accessory certificates; SetQxRawCertificateToTool always writes its
    /// initialisation page here, whatever slot is being written.
    /// </summary>
    private const int _qxFlashCertificateStartPage = 17208;

    [ObservableProperty] private ObservableCollection<TitleId> _certificateTypes;
    [ObservableProperty] private TitleId _selectedCertificateType;

    [ObservableProperty] private ValidatableObject<FileDetail> _certificateFileCombined;
    [ObservableProperty] private ValidatableObject<FileDetail> _certificateFileCA;
    [ObservableProperty] private ValidatableObject<FileDetail> _certificateFileKey;
    [ObservableProperty] private ValidatableObject<FileDetail> _certificateFileClient;

    [ObservableProperty]
    private bool _canDisplayIndividualControls;

    /// <summary>
    /// Keys give the slot value and values read the current file at send time, so ToolFamily and
    /// the chosen files are evaluated only when sending, not when this is built.
    /// </summary>
    private Dictionary<Func<int>, Func<FileDetail>> _certificateFileDetails;

    public WifiCertificatePageViewModel(INavigationService navigationService, ICommunicator communicator,
        IAlertService alertService, IAppLogger appLogger, ILocalizationService localizationService,
        IFileService fileService, IAppToolState appToolState, IAppServices appServices) : base(navigationService, communicator, alertService, appLogger, localizationService)
    {
        _fileService = fileService;
        _appToolState = appToolState;
        _appServices = appServices;
        _firmwareHelper = new FirmwareHelper(this, _appToolState, AppLogger, LocalizationService);

        CertificateTypes = new ObservableCollection<TitleId>
        {
            new() { Id = _certificate_CombinedId, Title = LocalizationService.GetValue("WifiCertificatePage_Certificate_Combined") }
        };

        // Other tool families get only the combined option, so they can never reach the individual
        // upload loop from the picker.
        if (ToolFamily == ToolFamily.Revolution)
        {
            CertificateTypes.Add(new TitleId
            {
                Id = _certificate_IndividualId, Title = $"{LocalizationService.GetValue("WifiCertificatePage_Certificate_CA")} / {LocalizationService.GetValue("WifiCertificatePage_Certificate_Key")} / {LocalizationService.GetValue("Common_Wifi_Client")}"
            });
        }

        CertificateFileCombined = new ValidatableObject<FileDetail>();
        CertificateFileCA = new ValidatableObject<FileDetail>();
        CertificateFileClient = new ValidatableObject<FileDetail>();
        CertificateFileKey = new ValidatableObject<FileDetail>();
        // Assigning this runs OnSelectedCertificateTypeChanged, which starts
        // CanDisplayIndividualControls as false because the first entry is always the combined
        // one.
        SelectedCertificateType = CertificateTypes.First();

        _certificateFileDetails = new Dictionary<Func<int>, Func<FileDetail>>
        {
            { GetCACertificateAction, () => CertificateFileCA.Value },
            { GetClientCertificateAction, () => CertificateFileClient.Value },
            { GetKeyCertificateAction, () => CertificateFileKey.Value }
        };

        // Must run after the four ValidatableObject instances exist, because it clears and
        // replaces their Validations.
        AddValidationRules();
    }

    [RelayCommand]
    private async Task SendCertificateAsync()
    {
        this.AppLogger.InformationLog("Send To Tool button clicked");
        // CanSendCertificate runs first and returns false on a null selection; AreFieldsValid
        // reads SelectedCertificateType.Id without a null check, so this order keeps it from
        // dereferencing null.
        if (this.CanSendCertificate() && this.AreFieldsValid())
        {
            await this.OnSendCertificateExecuted().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// For Revolution the result is a slot number later passed as a byte; for QX and Accessory it
    /// is a flash start page. Any other family throws NotImplementedException, which escapes
    /// OnSendCertificateExecuted after its finally block dismisses the loader.
    /// </summary>
    private int GetCombinedCertificateAction()
    {
        switch (this.ToolFamily)
        {
            case ToolFamily.Revolution: return 0;
            case ToolFamily.QX:
            case ToolFamily.Accessory: return _qxFlashCertificateStartPage;
            default:
                throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Revolution slots run 0 (combined), 2 (CA), 4 (client) and 6 (key).
    /// </summary>
    private int GetCACertificateAction()
    {
        switch (this.ToolFamily)
        {
            case ToolFamily.Revolution: return 2;
            case ToolFamily.QX:
            // Each QX/Accessory slot is 320 pages past the previous one, which is 20480 bytes at 64
            // bytes per page. So the starts are 17208 (combined), 17528 (CA), 17848 (client) and
            // 18168 (key).
            case ToolFamily.Accessory: return _qxFlashCertificateStartPage + 320;
            default:
                throw new NotImplementedException();
        }
    }

    private int GetClientCertificateAction()
    {
        switch (this.ToolFamily)
        {
            case ToolFamily.Revolution: return 4;
            case ToolFamily.QX:
            case ToolFamily.Accessory: return _qxFlashCertificateStartPage + 640;
            default:
                throw new NotImplementedException();
        }
    }

    private int GetKeyCertificateAction()
    {
        switch (this.ToolFamily)
        {
            case ToolFamily.Revolution: return 6;
            case ToolFamily.QX:
            case ToolFamily.Accessory: return _qxFlashCertificateStartPage + 960;
            default:
                throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Combined needs its file set; individual needs at least one of the three files; any other id
    /// gives false. The finally block logs the result on every return path, including false for a
    /// null selection.
    /// </summary>
    private bool CanSendCertificate()
    {
        this.AppLogger.InformationLog("Verifying can send certificate started");
        var canSendCertificate = false;

        try
        {
            if (this.SelectedCertificateType == null)
            {
                return false;
            }

            if (this.SelectedCertificateType.Id == _certificate_CombinedId)
            {
                canSendCertificate = this.CertificateFileCombined.Value != null;
                return canSendCertificate;
            }

            if (this.SelectedCertificateType.Id == _certificate_IndividualId)
            {
                canSendCertificate = this.CertificateFileCA.Value != null ||
                                     this.CertificateFileClient.Value != null ||
                                     this.CertificateFileKey.Value != null;
                return canSendCertificate;
            }

            return canSendCertificate;
        }
        finally
        {
            this.AppLogger.InformationLog($"Verifying can send certificate completed | Can send : {canSendCertificate}");
        }
    }

    /// <summary>
    /// isSuccess and errorMessage hold the outcome of the last upload tried. If the type id is
    /// neither known value, nothing is uploaded and an empty toast is shown.
    /// </summary>
    private async Task OnSendCertificateExecuted()
    {
        var isSuccess = false;
        var errorMessage = "";

        try
        {
            AppLogger.InformationLog($"Uploading certificate started | ToolFamily : {_appToolState.ToolFamily}");
            await this.AlertService.StartLoader(this.LocalizationService.GetValue("Common_Loader_Title")).ConfigureAwait(false);

            if (SelectedCertificateType.Id == _certificate_CombinedId)
            {
                (isSuccess, errorMessage) = await UploadCertificate(CertificateFileCombined.Value, this.GetCombinedCertificateAction());
            }


            if (SelectedCertificateType.Id == _certificate_IndividualId)
            {
                foreach (var (key, value) in _certificateFileDetails)
                {
                    // The file is read first, so the slot function is only invoked for slots that
                    // actually have a file.
                    var fileDetail = value.Invoke();
                    if (fileDetail != null)
                    {
                        var action = key.Invoke();
                        AppLogger.InformationLog($"Uploading certificate action key : {action}");
                        (isSuccess, errorMessage) = await UploadCertificate(fileDetail, action);
                        if (!isSuccess)
                        {
                            // Stops at the first failed file, so later files are not sent and that
                            // failure's message is the one shown.
                            break;
                        } 
                        
                        // Waits 500 ms after each successful upload before the next file.
                        await Task.Delay(500);
                    }
                }
            }
        }
        finally
        {
            // Runs even when an upload throws, so the loader is never left on screen; the result
            // alert or toast is only shown afterwards.
            await this.AlertService.DismissLoader().ConfigureAwait(false);
        }

        if (isSuccess)
        {
            // Extra 500 ms pause on Windows only, before the success alert.
            if (_appServices.PlatformType == PlatformType.Windows)
                await Task.Delay(500);

            AppLogger.InformationLog("Certificate uploaded successfully");
            // The alert is awaited, so it is dismissed before navigating back.
            await this.AlertService.DisplayAlert(this.LocalizationService.GetValue("Common_Alert_Title"), this.LocalizationService.GetValue("UtilitiesPage_Certificate_Update_Success"), LocalizationService.GetValue("Common_Alert_OK")).ConfigureAwait(false);
            await this.NavigationService.GoBackAsync().ConfigureAwait(false);
        }
        else
        {
            AppLogger.InformationLog($"Uploading certificate failed message : {errorMessage}");
            await this.AlertService.DisplayToast(errorMessage).ConfigureAwait(false);
        }
    }

    private async Task<(bool, string)> UploadCertificate(FileDetail fileDetail, int action)
    {
        // A null content means the file could not be used and ends the upload with the
        // invalid-file message before any tool traffic.
        var (content, header, fileCheckSum) = await FirmwareHelper.GetCertificateContent(_fileService, fileDetail);
        // The cast keeps the low 16 bits of an integral checksum, e.g. 0x12345 becomes 0x2345.
        var checkSum = (ushort)fileCheckSum;
        if (content == null)
        {
            return (false, LocalizationService.GetValue("Common_Invalid_File"));
        }

        // Only the entry for the current ToolFamily is invoked. Revolution gets the slot as a byte
        // and the header length as a ushort; QX sets keep-alive only when the link is not BLE;
        // Accessory never sets it.
        var uploadCertificateCallback = new Dictionary<ToolFamily, Func<Task<(bool, string)>>>
        {
            {
                ToolFamily.Revolution,
                () => _firmwareHelper.RtsFirmwareUpdate(content, checkSum, (uint)ToolConstants.CertificateImageId,
                    MessageId.CertificateAction, MessageId.CertificateLoad, Communicator.CommunicationType,
                    (ushort)header.Length, (byte)action)
            },
            {
                ToolFamily.QX,
                () => UploadQxCertificate(content, checkSum, Communicator.CommunicationType != CommunicationMode.BLE, action)
            },
            {
                ToolFamily.Accessory, () => UploadQxCertificate(content, checkSum, false, action)
            }
        };

        if (uploadCertificateCallback.ContainsKey(ToolFamily))
        {
            return await uploadCertificateCallback[ToolFamily]().ConfigureAwait(false);
        }

        // A family with no entry fails with an empty message.
        return (false, string.Empty);
    }

    /// <summary>
    /// Runs up to three stages, each returning a localized message on failure: an optional
    /// keep-alive write of a deep copy of the general settings at their flash start page, the raw
    /// page writes, then ValidateImageId.
    /// </summary>
    private async Task<(bool, string)> UploadQxCertificate(byte[] content, ushort checkSum, bool canSetKeepAlive, int startPage)
    {
        if (canSetKeepAlive)
        {
            var generalSetting = _appToolState.GeneralSetting;
            var flashMemory = _appToolState.FlashMemory;

            // Without cached general settings and flash layout the keep-alive write cannot be
            // built, so the upload stops here.
            if (generalSetting == null || flashMemory == null)
            {
                return (false, LocalizationService.GetValue("Common_SaveToolData_Failed"));
            }

            if (!await ViewModelHelper.SetToolAlive(this, generalSetting.DeepCopy(),
                    flashMemory.GeneralSettingStartPage, AppLogger).ConfigureAwait(false))
            {
                return (false, LocalizationService.GetValue("Common_SaveToolData_Failed"));
            }
        }

        var isSuccess = await SetQxRawCertificateToTool(content, checkSum, startPage: startPage)
                .ConfigureAwait(false);
        if (!isSuccess)
        {
            return (false, LocalizationService.GetValue("Common_SaveToolData_Failed"));
        }

        isSuccess = await ValidateImageId().ConfigureAwait(false);
        var errorMessage = isSuccess
            ? string.Empty
            : LocalizationService.GetValue("FirmwarePage_Invalid_ImageId");
        return (isSuccess, errorMessage);
    }

    /// <summary>
    /// Sets certificate to tool in raw
    /// </summary>
    private async Task<bool> SetQxRawCertificateToTool(byte[] content, ushort checkSum, int startPage)
    {
        // Order sent: a zeroed page at the base page (3 s timeout), the content pages at
        // startPage+1 onward, then the image pack at startPage itself; any null response stops the
        // sequence with false.
        AppLogger.InformationLog("Initialising wifi certificate");

        var page = new QXFileLoad();
        var parser = new QXFileLoadParser(QxLoadFileType.QxWifiCertificate);

        // Uses the base page constant rather than startPage, so every slot begins with the same
        // initialisation write.
        page.PageId = _qxFlashCertificateStartPage;
        page.Data = new byte[_pageDataSize];

        var response = await SetToolMessage(parser, page, isSetPack: true, timeOutMs: 3000, retryCount: 3,
            _toolMessageOptions).ConfigureAwait(false);
        // With ForceRetry in the options, a failed exchange may throw rather than return null.
        // Both outcomes stop the upload.
        if (response == null)
        {
            return false;
        }

        // Integer division, e.g. 1280 bytes give 20 pages.
        var totalNumberofPages = content.Length / _pageDataSize;

        AppLogger.InformationLog($"Sending certificate content to tool. Number of pages : {totalNumberofPages}");
        await Task.Delay(500);

        for (var index = 1; index <= totalNumberofPages; index++)
        {
            // Page index is 1-based and data offsets are 0-based: for the combined QX slot, index
            // 3 writes bytes 128 to 191 to page 17211.
            page.PageId = (ushort)(startPage + index);
            page.Data = content.GetValue<byte[]>((index - 1) * _pageDataSize, _pageDataSize);
            response = await SetToolMessage(parser, page, isSetPack: true, timeOutMs: 2000, retryCount: 3,
                _toolMessageOptions).ConfigureAwait(false);
            if (response == null)
            {
                return false;
            }
        }

        await Task.Delay(500);
        //Image ID
        var data = CommandGenerator.GetFlashImagePack(ToolConstants.CertificateImageId, (ushort)totalNumberofPages, checkSum,
            _pageDataSize);
        AppLogger.InformationLog("Sending flash image data to tool");

        page.PageId = (ushort)startPage;
        page.Data = data;
        response = await SetToolMessage(parser, page, isSetPack: true, timeOutMs: 2000, retryCount: 3,
            _toolMessageOptions).ConfigureAwait(false);
        if (response == null)
        {
            return false;
        }

        // Always true at this point, since a null response already returned false.
        return response != null;
    }

    /// <summary>
    /// Validate if tool is accepting image ID message
    /// </summary>
    private async Task<bool> ValidateImageId()
    {
        // Waits 1 s after the flash writes, then sends the WifiCertificateUpdate command; any
        // non-null response counts as the tool accepting the image.
        await Task.Delay(1000);
        AppLogger.InformationLog("Validating image id");
        var page = new QXBaseCommandPage { Command = (byte)SpecificCommand.WifiCertificateUpdate };
        var response = await SetToolMessage(new QxBaseCommandParser(), page, isSetPack: true, timeOutMs: 1000,
            retryCount: 3, _toolMessageOptions).ConfigureAwait(false);
        return response != null;
    }

    private void AddValidationRules()
    {
        this.AppLogger.InformationLog("Adding validation rules started");

        // Every file slot gets a rule, including ones the current tool family cannot show, so
        // Validate works on whichever type is selected.
        AddCertificateValidation(CertificateFileCombined, LocalizationService.GetValue("WifiCertificatePage_Certificate_Combined"));
        AddCertificateValidation(CertificateFileCA, LocalizationService.GetValue("WifiCertificatePage_Certificate_CA"));
        AddCertificateValidation(CertificateFileClient, LocalizationService.GetValue("Common_Wifi_Client"));
        AddCertificateValidation(CertificateFileKey, LocalizationService.GetValue("WifiCertificatePage_Certificate_Key"));

        this.AppLogger.InformationLog("Adding validation rules ended");
    }

    private void AddCertificateValidation(ValidatableObject<FileDetail> certificate, string name)
    {
        // Clearing first means repeated calls leave exactly one validator, which requires a .pem
        // extension and names the certificate in its message.
        certificate.Validations.Clear();
        certificate.Validations.Add(new FileDetailValidator
        { FileExtension = ".pem", ErrorMessage = string.Format(LocalizationService.GetValue("Error_Invalid_Common_File"), name) });
    }

    /// <summary>
    /// Validate if the fields are set or not
    /// </summary>
    private bool AreFieldsValid()
    {
        // Combined validates only the combined file. Individual validates only files that are set
        // and treats empty slots as valid, relying on CanSendCertificate to require at least one
        // file. Any other type id gives false.
        this.AppLogger.InformationLog("Validating the fields started");

        var isValid = false;

        try
        {
            if (this.SelectedCertificateType.Id == _certificate_CombinedId)
            {
                isValid = CertificateFileCombined.Validate();
                return isValid;
            }

            if (this.SelectedCertificateType.Id == _certificate_IndividualId)
            {
                var isValidCA = true;
                var isValidClient = true;
                var isValidKey = true;

                if (CertificateFileCA.Value != null)
                {
                    isValidCA = CertificateFileCA.Validate();
                }

                if (CertificateFileClient.Value != null)
                {
                    isValidClient = CertificateFileClient.Validate();
                }

                if (CertificateFileKey.Value != null)
                {
                    isValidKey = CertificateFileKey.Validate();
                }

                isValid = isValidCA && isValidClient && isValidKey;
            }

            return isValid;
        }
        finally
        {
            this.AppLogger.InformationLog($"Validating the fields completed | Is valid : {isValid}");
        }
    }

    partial void OnSelectedCertificateTypeChanged(TitleId value)
    {
        this.AppLogger.InformationLog($"Certificate type selected : {value.Title}");
        // Called by the generated property setter on every change; only the individual type shows
        // the CA, client and key pickers.
        CanDisplayIndividualControls = value.Id == _certificate_IndividualId;
    }
}
