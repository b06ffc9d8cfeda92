/*
 * Uploads a license file to the connected tool as a series of 64-byte pages, followed by a footer
 * page carrying the content length and checksum. UploadAsync validates the picked file, checking
 * that a path is present and that it has the .dat extension. It then shows a loader while
 * OpenProtocolLicenseFileUpload sends the pages, and afterwards either shows a success alert and
 * goes back or shows the error as a toast. Sending stops at the first page the tool does not
 * answer, and the footer goes out only after every data page has succeeded.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.DataServices.Parsers.QX;
using InsightConnect.DataServices.Validators;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Files;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.UiModels;
using InsightConnect.ViewModels.Helpers.Firmware;

namespace InsightConnect.ViewModels.Utilities;

public partial class ToolLicensePageViewModel : BasePageViewModel
{
    #region Private Variables

    private readonly IFileService _fileService;
    private readonly IAppServices _appServices;

    #endregion

    #region Public Variables

    [ObservableProperty]
    private ValidatableObject<FileDetail> _licenseFile;

    #endregion

    #region Constructor

    public ToolLicensePageViewModel(INavigationService navigationService, ICommunicator communicator,
        IAlertService alertService, IAppLogger appLogger, ILocalizationService localizationService,
        IFileService fileService, IAppServices appServices) : base(navigationService, communicator, alertService,
        appLogger, localizationService)
    {
        _fileService = fileService;
        _appServices = appServices;
        LicenseFile = new ValidatableObject<FileDetail>();
        AddValidationRules();
    }

    #endregion

    #region Commands

    [RelayCommand]
    private async Task UploadAsync()
    {
        AppLogger.InformationLog("Upload button clicked");
        if (!IsValidLicenseFile())
        {
            return;
        }

        var errorMessage = string.Empty;
        var isSuccess = false;
        try
        {
            // Started inside the try so the finally dismisses the loader even if the upload
            // throws; such an exception then propagates out of this command.
            await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Title")).ConfigureAwait(false);
            (isSuccess, errorMessage) = await OpenProtocolLicenseFileUpload().ConfigureAwait(false);
        }
        finally
        {
            await AlertService.DismissLoader().ConfigureAwait(false);
        }

        if (isSuccess)
        {
            if (_appServices.PlatformType == PlatformType.iOS)
            {
                await Task.Delay(500);
            }

            await AlertService.DisplayAlert(LocalizationService.GetValue("Common_Alert_Title"),
                    string.Format(LocalizationService.GetValue("Common_File_Sent_Success"),
                        LocalizationService.GetValue("Common_License_Title")),
                    LocalizationService.GetValue("Common_Alert_OK"))
                .ConfigureAwait(false);

            AppLogger.InformationLog("Upload license success");
            await NavigationService.GoBackAsync().ConfigureAwait(false);
        }
        else
        {
            AppLogger.InformationLog("Upload license failed message : " + errorMessage);
            // On failure the page stays open, and errorMessage is the localized text returned by
            // the upload.
            await AlertService.DisplayToast(errorMessage).ConfigureAwait(false);
        }
    }
    
    private async Task<(bool isSuccess, string errorMessage)> OpenProtocolLicenseFileUpload()
    {
        // Supplies both the page content and the checksum used in the footer; a null content ends
        // the upload before anything is sent.
        var fileContent = await FirmwareHelper.GetCertificateContent(_fileService, LicenseFile.Value!);
        var content = fileContent.pagesContent;
        if (content is null)
        {
            return (false, LocalizationService.GetValue("Common_Invalid_File"));
        }

        byte dataSize = 64;
        // Integer division of the length by 64: a 256-byte content gives 4 pages with ids 0 to 3,
        // taken from offsets 0, 64, 128 and 192.
        var totalNumberofPages = content.Length / (int)dataSize;
        var parser = new QXFileLoadParser(QxLoadFileType.OpenProtocolLicense);
        var qxFileLoad = new QXFileLoad();
        AppLogger.InformationLog($"Uploading license file to tool. Number of pages : {totalNumberofPages}");
        var toolMessageOptions = ToolMessageOption.Ack | ToolMessageOption.Nak | ToolMessageOption.Timeout
                                 | ToolMessageOption.AckWithResultCode;

        for (var pageIndex = 0; pageIndex < totalNumberofPages; pageIndex++)
        {
            // One QXFileLoad is reused, so PageId and Data are overwritten before each send.
            qxFileLoad.PageId = (ushort)pageIndex;
            qxFileLoad.Data = content.GetValue<byte[]>(pageIndex * dataSize, dataSize);

            // Each page is sent as a set with a 2000 ms timeout and up to 3 retries; a null
            // response is treated as failure and the loop stops.
            var response = await this.SetToolMessage(parser, qxFileLoad,
                    isSetPack: true, timeOutMs: 2000, retryCount: 3, toolMessageOptions)
                .ConfigureAwait(false);
            if (response is null)
            {
                return (false, LocalizationService.GetValue("Common_SaveToolData_Failed"));
            }
        }

        // Page id 32767 is sent last; its zeroed 64-byte buffer gets the content length bytes from
        // offset 0 and the checksum bytes from offset 4, and the remaining bytes stay zero.
        qxFileLoad.PageId = 32767;
        qxFileLoad.Data = new byte[dataSize];
        var crc = fileContent.checkSum.GetBytes();
        var license2Length = content.Length.GetBytes();
        Array.Copy(license2Length, 0, qxFileLoad.Data, 0, license2Length.Length);
        Array.Copy(crc, 0, qxFileLoad.Data, 4, crc.Length);

        var footerResponse = await this.SetToolMessage(parser, qxFileLoad,
                isSetPack: true, timeOutMs: 2000, retryCount: 3, toolMessageOptions)
            .ConfigureAwait(false);
        // Success depends on the footer response alone, since every data page has already been
        // answered.
        if (footerResponse is not null)
        {
            return (true, string.Empty);
        }

        return (false, LocalizationService.GetValue("Common_SaveToolData_Failed"));
    }

    #endregion

    #region Validations

    private bool IsValidLicenseFile()
    {
        AppLogger.InformationLog("Validating license file started");
        var isValid = false;
        try
        {
            // A null Value or an empty path gives the required-field error; otherwise the
            // registered validators decide.
            if (string.IsNullOrEmpty(LicenseFile.Value?.FilePath))
            {
                return SetLicenseFileError(string.Format(LocalizationService.GetValue("Error_Common_Required"),
                    LocalizationService.GetValue("Common_License_Title")));
            }

            isValid = LicenseFile.Validate();
            return isValid;
        }
        finally
        {
            AppLogger.InformationLog($"Validating license file completed | Is valid : {isValid}");
        }
    }

    /// <summary>
    /// Records the message, marks LicenseFile invalid and returns false so that failing branches
    /// end in one return.
    /// </summary>
    private bool SetLicenseFileError(string message)
    {
        LicenseFile.ErrorMessage = message;
        LicenseFile.IsValid = false;
        return false;
    }

    private void AddValidationRules()
    {
        AppLogger.InformationLog("Adding validation rules to the LicenseFile");
        // Only files with the .dat extension pass this validator.
        LicenseFile.Validations.Add(new FileDetailValidator
        {
            FileExtension = ".dat",
            ErrorMessage = string.Format(LocalizationService.GetValue("Error_Invalid_Common_File"),
                LocalizationService.GetValue("Common_License_Title"))
        });
    }

    #endregion
}
