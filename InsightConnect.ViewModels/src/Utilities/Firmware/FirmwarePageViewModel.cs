/*
 * Runs the firmware update page for QX, Revolution and Accessory tools. At construction it reads
 * the tool's versions from the shared tool state and picks which firmware types the user may
 * choose. The SelectFirmware command checks the preconditions, lets the user pick and confirm a
 * file, and calls UpdateFirmware. UpdateFirmware reads, converts and checks the file, then hands
 * it to the update routine for the tool family. QX and Accessory updates send the image page by
 * page and then write a header page at the flash image start page. Revolution updates are handed
 * to FirmwareHelper.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Utils;
using InsightConnect.DataServices.Converters;
using InsightConnect.DataServices.Parsers.QX;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.Interfaces;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Files;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Models.UiModels;
using InsightConnect.ViewModels.Helpers;
using InsightConnect.ViewModels.Helpers.Firmware;
using InsightConnect.ViewModels.Helpers.Firmware.MceFirmware;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace InsightConnect.ViewModels.Utilities.Firmware;

/// <summary>
/// ViewModel for handling firmware update page.
/// </summary>
public partial class FirmwarePageViewModel : BasePageViewModel, ILoader
{
    #region Fields

    private readonly IAppToolState _appToolState;
    private readonly IFileService _fileService;
    private readonly IAppServices _appServices;

    #endregion

    #region Private Properties

    /// <summary>
    /// First flash page of the image area for QX-style transfers. It holds the header page and
    /// receives the start-of-load command. It is ushort.MaxValue when the tool state had no flash
    /// memory data at construction.
    /// </summary>
    private readonly ushort _qxFlashImageStartPage;
    /// <summary>
    /// One shared set of message options, used for every file-load, read-back and command message
    /// on the QX and Accessory paths.
    /// </summary>
    private readonly ToolMessageOption _toolMessageOptions = ToolMessageOption.SkipModeCheck | ToolMessageOption.CanDoRetry | ToolMessageOption.SkipAliveCheck;
    /// <summary>
    /// Set once in InitialiseData, and only for QX tools. It switches the transfer between 64-byte
    /// and 1024-byte pages, changes the page numbering, and scales the page count written into the
    /// header.
    /// </summary>
    private bool _isQxBigChunckSizeFirmwareSupports;
    private const int _pageDataSize = 64;
    private const int _qxWifi6_PageDataSize = 1024;
    private const int _oneImageId = 892482308;
    private const int _mceImageId = 892482304;
    private const int _rtsOneImageId = 909324801;
    private const int _accessoryOneImageId = 892482312;
    private const int _firmwareType_OneImgeId = 1;
    private const int _firmwareType_DisplayId = 2;
    private const int _firmwareType_MceId = 3;
    private const int _firmwareType_ZipImageId = 4;
    /// <summary>
    /// Read from the shared tool state on every access, so it follows any change to the connected
    /// tool.
    /// </summary>
    private ToolFamily _toolFamily => _appToolState.ToolFamily;
    #endregion

    #region Observable Properties

    [ObservableProperty]
    private string mceVersion;

    [ObservableProperty]
    private string displayVersion;

    [ObservableProperty]
    private string wifiVersion;

    [ObservableProperty]
    private bool canDisplayWifiVersion;

    [ObservableProperty]
    private TitleId selectedFirmwareType;

    [ObservableProperty]
    private string loaderTitle;

    [ObservableProperty]
    private ObservableCollection<TitleId> firmwareTypes;

    #endregion

    #region Relay Commands

    [RelayCommand]
    private async Task SelectFirmware()
    {
        // SelectedFirmwareType stays null when the tool family is not QX, Revolution or Accessory,
        // so for such tools the command does nothing.
        if (SelectedFirmwareType is null) return;

        AppLogger.InformationLog($"Select Firmware button clicked | Selected firmware type : {SelectedFirmwareType.Title}");

        //if tool is QX based then check for Mce version and message notification
        if (_toolFamily == ToolFamily.QX)
        {
            // On QX tools, an MCE update is refused outright while the tool reports no usable MCE
            // version.
            if (SelectedFirmwareType.Id == _firmwareType_MceId && !HasMceVersion())
            {
                await AlertService.DisplayAlert(LocalizationService.GetValue("Common_Alert_Title"),
                                                LocalizationService.GetValue("FirmwarePage_No_Mce"),
                                                LocalizationService.GetValue("Common_Alert_OK"))
                                                .ConfigureAwait(false);
                return;
            }

            // A one-image update without an MCE version only raises a warning, and the user may
            // still go ahead.
            if (SelectedFirmwareType.Id == _firmwareType_OneImgeId && !HasMceVersion())
            {
                var res = await AlertService.DisplayAlert(LocalizationService.GetValue("Common_Alert_Warning"),
                                                          LocalizationService.GetValue("FirmwarePage_Mce_Warning_Message"),
                                                          LocalizationService.GetValue("Common_Alert_Proceed"),
                                                          LocalizationService.GetValue("Common_Alert_Deny"))
                                                          .ConfigureAwait(false);
                if (!res) return;
            }

            // For QX_WIFI6 tools a Wifi version is required, whatever firmware type is selected.
            if (_appToolState.ToolType == ToolType.QX_WIFI6 && !HasWifiVersion())
            {
                await AlertService.DisplayAlert(LocalizationService.GetValue("Common_Alert_Title"),
                                                LocalizationService.GetValue("FirmwarePage_No_Wifi_Version"),
                                                LocalizationService.GetValue("Common_Alert_OK"))
                                                .ConfigureAwait(false);
                return;
            }
        }

        //get file from file manager
        var selectedFile = await _fileService.PickFile(LocalizationService.GetValue("FirmwarePage_Select_Firmware")).ConfigureAwait(false);

        // A null result means the file picker was dismissed without a choice.
        if (selectedFile is null)
        {
            AppLogger.InformationLog("File not selected");
            return;
        }

        var updateRes = await AlertService.DisplayAlert(LocalizationService.GetValue("FirmwarePage_Selected_Firmware"),
                                                        selectedFile.Name,
                                                        LocalizationService.GetValue("Common_Alert_Update"),
                                                        LocalizationService.GetValue("Common_Cancel"))
                                                        .ConfigureAwait(false);
        if (!updateRes)
        {
            AppLogger.InformationLog("Firmware update cancelled");
            return;
        }

        // The loader is shown and dismissed inside UpdateFirmware, so the alerts below are raised
        // after it is gone.
        var (IsSuccess, Message) = await UpdateFirmware(selectedFile).ConfigureAwait(false);
        if (IsSuccess)
        {
            // On Android only, a half-second pause comes before the success alert.
            if (_appServices.PlatformType == Common.Enums.PlatformType.Android) await Task.Delay(500);

            AppLogger.InformationLog("Firmware updated successful");

            await AlertService.DisplayAlert(LocalizationService.GetValue("Common_Alert_Title"), LocalizationService.GetValue("FirmwarePage_Update_Success_Alert"), LocalizationService.GetValue("Common_Alert_OK")).ConfigureAwait(false);
            // After a successful update the page is left.
            await NavigationService.GoBackAsync().ConfigureAwait(false);
        }
        else
        {
            AppLogger.InformationLog($"Firmware update failed message : {Message}");

            // Failures are reported only as a toast. Message can be empty, for example when no
            // update routine exists for the tool family.
            await AlertService.DisplayToast(Message).ConfigureAwait(false);
        }
    }

    #endregion

    #region Constructor

    public FirmwarePageViewModel(INavigationService navigationService,
                                 ICommunicator communicator,
                                 IAlertService alertService,
                                 Common.Logger.IAppLogger appLogger,
                                 ILocalizationService localizationService,
                                 IAppToolState appToolState,
                                 IFileService fileService,
                                 IAppServices appServices) : base(navigationService,
                                                                  communicator,
                                                                  alertService,
                                                                  appLogger,
                                                                  localizationService)
    {
        _appToolState = appToolState;
        _fileService = fileService;
        _appServices = appServices;
        // If FlashMemory is null, the start page falls back to ushort.MaxValue instead of
        // throwing.
        _qxFlashImageStartPage = _appToolState.FlashMemory?.FlashImageStartPage ?? ushort.MaxValue;
        // The collection must exist before InitialiseData runs, because InitialiseData clears it
        // and adds to it.
        FirmwareTypes = new ObservableCollection<TitleId>();
        // Initialisation is started from the constructor without being awaited. Its exceptions go
        // to a handler that rethrows them.
        InitialiseData().Await(ex => { throw ex; });
    }

    #endregion

    #region Methods

    private async Task InitialiseData()
    {

        AppLogger.InformationLog($"Initialise data started");

        if (_toolFamily == ToolFamily.QX)
        {
            // Only the QX branch fills the MCE and Wifi version properties. The other families
            // leave them unset.
            SetMceVersion();

            DisplayVersion = _appToolState.CurrentStatus?.DisplayVersion?.ToString();
            WifiVersion = _appToolState.CurrentStatus?.WifiVersion?.ToString();
            CanDisplayWifiVersion = _appToolState.IsWifiTool;

            AppLogger.InformationLog($"ToolFamily : QX | Display Version : {DisplayVersion} | Mce Version : {MceVersion} | Wifi Version : {WifiVersion}");

            // Large 1024-byte pages are used only when the connection is over Wifi and the tool
            // type is QX_WIFI6. A QX_WIFI6 tool on another link uses 64-byte pages.
            _isQxBigChunckSizeFirmwareSupports = Communicator.CommunicationType == Common.Enums.CommunicationMode.Wifi && _appToolState.ToolType == ToolType.QX_WIFI6;

            AppLogger.InformationLog($"Does tool supports big chunk firmware update {_isQxBigChunckSizeFirmwareSupports}");

            FirmwareTypes.Clear();

            // Old QX tools update the display and the MCE separately. Newer QX tools take a single
            // combined image.
            if (ToolUtil.IsOldQxTool(_appToolState.ToolType))
            {
                FirmwareTypes.Add(new TitleId { Id = _firmwareType_DisplayId, Title = LocalizationService.GetValue("RtsInterfaceSetupPage_Display") });
                FirmwareTypes.Add(new TitleId { Id = _firmwareType_MceId, Title = LocalizationService.GetValue("FirmwarePage_Type_Mce") });
            }
            else
            {
                FirmwareTypes.Add(new TitleId { Id = _firmwareType_OneImgeId, Title = LocalizationService.GetValue("FirmwarePage_Type_OneImage") });
            }

            // First() cannot fail here, because both branches above add at least one entry.
            SelectedFirmwareType = FirmwareTypes.First();
        }
        else if (_toolFamily == ToolFamily.Revolution)
        {
            // Revolution tools offer only the one-image type, so it is set directly and not added
            // to FirmwareTypes.
            SelectedFirmwareType = new TitleId { Id = _firmwareType_OneImgeId, Title = LocalizationService.GetValue("FirmwarePage_Type_OneImage") };

            try
            {
                await AlertService.StartLoader(LocalizationService.GetValue("Common_Loader_Title")).ConfigureAwait(false);

                //get tool firmware version
                var data = await ViewModelHelper.GetToolDynamicInfo(this, _appToolState, AppLogger, dataSentTimeIntervalInMiliSeconds: 1000, ToolMessageOption.SkipModeCheck | ToolMessageOption.CanDoRetry).ConfigureAwait(false);

                DisplayVersion = data?.FirmwareVersion?.ToString();
                AppLogger.InformationLog($"ToolFamily : Revolution | Firmware Version : {DisplayVersion} | Hardware Version : {_appToolState.ToolInformation?.HardwareVersion}");
            }
            finally { await AlertService.DismissLoader().ConfigureAwait(false); }

        }
        else if (_toolFamily == ToolFamily.Accessory)
        {
            // On Accessory tools the shown firmware version comes from the Wifi version in the
            // current status.
            DisplayVersion = _appToolState.CurrentStatus?.WifiVersion?.ToString();
            AppLogger.InformationLog($"ToolFamily : Accessory | Firmware Version : {DisplayVersion}");
            // The zip type makes IsValidFirmwareFile accept only .zip files for Accessory tools.
            SelectedFirmwareType = new TitleId { Id = _firmwareType_ZipImageId, Title = LocalizationService.GetValue("FirmwarePage_Type_OneImage") };
        }

        AppLogger.InformationLog($"Initialise data ended");

    }

    private async Task<(bool IsSuccess, string Message)> UpdateFirmware(FileDetail selectedFile)
    {
        try
        {
            AppLogger.InformationLog($"Updating firmware started | ToolFamily {_appToolState.ToolFamily}");

            LoaderTitle = LocalizationService.GetValue("Common_Loader_Title");
            // The loader is started with this view model, so changes to LoaderTitle (progress,
            // validating) show in it. The finally block dismisses it on every return path,
            // including an invalid file.
            await AlertService.StartLoader(this).ConfigureAwait(false);

            (byte[] content, ushort checkSum, int imageId) = await GetFirmwareContent(selectedFile);

            // The check runs on the converted content, not on the raw file. For .bin files that
            // content is already padded.
            if (!IsValidFirmwareFile(selectedFile, content)) return (false, LocalizationService.GetValue("Common_Invalid_File"));

            // Each family maps to its own update routine. Revolution takes the image id as uint,
            // so the int id is cast.
            var firmwareActions = new Dictionary<ToolFamily, Func<Task<(bool, string)>>>
            {
                { ToolFamily.QX, () => OnQxFirmwareUpdate(content, checkSum, imageId) },
                { ToolFamily.Revolution, () => OnRtsFirmwareUpdate(content, checkSum, (uint)imageId) },
                { ToolFamily.Accessory, () => OnAccessoryFirmwareUpdate(content, checkSum, imageId) }
            };

            // A family with no entry gets a failure with an empty message.
            if (firmwareActions.ContainsKey(_toolFamily))
                return await firmwareActions[_toolFamily]().ConfigureAwait(false);
            else
                return (false, string.Empty);
        }
        finally
        {
            await AlertService.DismissLoader().ConfigureAwait(false);
        }
    }

    private async Task<(bool, string)> OnQxFirmwareUpdate(byte[] content, ushort checkSum, int imageId)
    {
        var generalSetting = _appToolState.GeneralSetting;
        var flashMemory = _appToolState.FlashMemory;

        // Both the general settings and the flash memory layout must have been read from the tool
        // already.
        if (generalSetting is null || flashMemory is null) return (false, LocalizationService.GetValue("Common_SaveToolData_Failed"));

        // Over links other than Wifi, the tool is first kept alive by writing a deep copy of its
        // general settings to their start page. Wifi skips this step.
        if (Communicator.CommunicationType != Common.Enums.CommunicationMode.Wifi
            && !await ViewModelHelper.SetToolAlive(this, generalSetting.DeepCopy(), flashMemory.GeneralSettingStartPage, AppLogger).ConfigureAwait(false))
            return (false, LocalizationService.GetValue("Common_SaveToolData_Failed"));

        //Send file load command to tool
        if (!await InitialiseQxFirmwareUpdate().ConfigureAwait(false)) return (false, LocalizationService.GetValue("Common_SaveToolData_Failed"));

        //Send raw firmware content to tool
        if (!await SetQxRawFirmwareToTool(content, checkSum, imageId).ConfigureAwait(false)) return (false, LocalizationService.GetValue("Common_SaveToolData_Failed"));

        var isValidImage = await ValidateImageId().ConfigureAwait(false);
        // Even after the transfer succeeds, the update counts as failed unless the header read
        // back holds the expected image id.
        return (isValidImage, isValidImage ? string.Empty : LocalizationService.GetValue("FirmwarePage_Invalid_ImageId"));
    }

    private async Task<bool> InitialiseQxFirmwareUpdate()
    {
        // Starts the load by writing a zeroed 64-byte page at the flash image start page with the
        // Tower file type. The message is retried up to 3 times.
        var pack = new QXFileLoad { PageId = _qxFlashImageStartPage, Data = new byte[_pageDataSize] };
        var parser = new QXFileLoadParser(Common.Enums.QxLoadFileType.FirmwareUpdate_Tower);

        AppLogger.InformationLog("Initialising firmware update");

        return await SetToolMessage(parser, pack, true, 3000, 3, _toolMessageOptions).ConfigureAwait(false) is not null;
    }

    private async Task<bool> SetQxRawFirmwareToTool(byte[] content, ushort checkSum, int imageId)
    {
        var startPage = _qxFlashImageStartPage;
        // Page size, first page id and file type all follow the big-chunk flag. Every page write
        // uses the same choice.
        var dataSize = _isQxBigChunckSizeFirmwareSupports ? _qxWifi6_PageDataSize : _pageDataSize;
        // On 64-byte transfers, data starts one page after the start page, which keeps the start
        // page free for the header written last. Large-chunk pages are numbered from 0.
        var startPageId = _isQxBigChunckSizeFirmwareSupports ? 0 : startPage + 1;
        var fileType = _isQxBigChunckSizeFirmwareSupports ? Common.Enums.QxLoadFileType.FirmwareUpdate_Wifi6 : Common.Enums.QxLoadFileType.FirmwareUpdate_Tower;
        // Integer division, so any bytes past the last whole page are not sent. Example: 4096
        // bytes in 64-byte pages gives 64 pages.
        var totalNumberofPages = (content.Length / dataSize);

        await Task.Delay(500);

        var qxFileLoad = new QXFileLoad();
        var parser = new QXFileLoadParser(fileType);

        AppLogger.InformationLog($"Sending firmware content to tool started | Number of pages : {totalNumberofPages}");

        // Pages are sent one at a time and stop at the first page with no response. Example: with
        // start page 100 and 64-byte pages, page ids run 101, 102 and so on, and page i takes
        // bytes (i-1)*64 to i*64-1.
        for (ushort i = 1; i <= totalNumberofPages; i++)
        {
            SetLoaderTitleInPercentage(i, totalNumberofPages);

            qxFileLoad.PageId = (ushort)(startPageId + i - 1);
            qxFileLoad.Data = content.GetValue<byte[]>((i - 1) * dataSize, dataSize, false);

            if (await SetToolMessage(parser, qxFileLoad, true, 2000, 3, _toolMessageOptions).ConfigureAwait(false) is null) return false;
        }

        AppLogger.InformationLog($"Sending firmware content to tool completed");

        //validation
        await Task.Delay(500);

        // A 1024-byte page is 16 times a 64-byte page, so the header always gives the length in
        // 64-byte units. Example: 4 large pages are written as 64.
        var dataLength = _isQxBigChunckSizeFirmwareSupports ? totalNumberofPages * 16 : totalNumberofPages;
        var data = GetFlashImagePack(imageId, (ushort)dataLength, checkSum);

        // The header always goes to the start page with the Tower file type, even when the data
        // went out as Wifi6 pages.
        qxFileLoad.PageId = startPage;
        qxFileLoad.Data = data;

        AppLogger.InformationLog($"Sending flash image data to tool");

        return await SetToolMessage(new QXFileLoadParser(Common.Enums.QxLoadFileType.FirmwareUpdate_Tower), qxFileLoad, true, 2000, 3, _toolMessageOptions).ConfigureAwait(false) is not null;
    }

    private async Task<bool> ValidateImageId()
    {
        LoaderTitle = LocalizationService.GetValue("Common_Loader_Validating");

        await Task.Delay(1000);

        AppLogger.InformationLog("Validating image id");

        //check the pagedata, whether id is correct or not
        var imageIdRes = await SetToolMessage(new FlashImageParser(), new FlashImage { PageId = _qxFlashImageStartPage }, false, 1000, 3, _toolMessageOptions).ConfigureAwait(false);

        if (imageIdRes is null) return false;

        //get command and id based on firmware type.
        int imageId;
        Common.Enums.SpecificCommand command;

        // The one-image and display types expect the same image id and both send
        // UpdateDisplaySoftware. Any other type, including the zip type, fails validation.
        switch (SelectedFirmwareType.Id)
        {
            case _firmwareType_OneImgeId:
            case _firmwareType_DisplayId:
                imageId = _oneImageId;
                command = Common.Enums.SpecificCommand.UpdateDisplaySoftware;
                break;

            case _firmwareType_MceId:
                imageId = _mceImageId;
                command = Common.Enums.SpecificCommand.UpdateMceSoftware;
                break;

            default:
                return false;
        }

        //Compare imageId
        if (imageIdRes.ImageId != imageId) return false;

        // The command carries a zero data value. Any response counts as success.
        var pack = new QXBaseCommandPage { Command = (byte)command, Data = (ushort)0 };

        var sendImageIdRes = await SetToolMessage(new DataServices.Parsers.Base.QxBaseCommandParser(), pack, true, 1000, 3, _toolMessageOptions).ConfigureAwait(false);
        return sendImageIdRes is not null;
    }

    private byte[] GetFlashImagePack(int imageId, ushort totalPages, ushort checksum)
    {

        AppLogger.InformationLog("Getting flash image data started");

        // The header is a single 64-byte page. Bytes not written below stay zero.
        var data = new byte[_pageDataSize];

        var imageIdarray = imageId.GetBytes();
        var totalPagesarray = totalPages.GetBytes();
        var checksumarray = checksum.GetBytes();

        // The header layout is: image id from offset 0, page count at offset 20, checksum at
        // offset 22. The receiving side reads these offsets, so they must not move.
        Array.Copy(imageIdarray, 0, data, 0, imageIdarray.Length);
        Array.Copy(totalPagesarray, 0, data, 20, totalPagesarray.Length);
        Array.Copy(checksumarray, 0, data, 22, checksumarray.Length);

        AppLogger.InformationLog("Getting flash image data completed");

        return data;
    }
    private void SetLoaderTitleInPercentage(int currentValue, int max)
    {
        // Turns the current page and the total page count into a percentage title shown in the
        // loader.
        LoaderTitle = StringConverter.GetTitleWithPercentage(LocalizationService.GetValue("Common_Loader_Updating"), currentValue, max, 2);
    }

    private async Task<(byte[] content, ushort checkSum, int imageId)> GetFirmwareContent(FileDetail selectedFile)
    {
        AppLogger.InformationLog("Getting firmware content started");

        //read file data
        var content = await _fileService.ReadFileData(selectedFile);

        byte[] firmwareContent = null;
        ushort checkSum = 0;
        int imageId = 0;

        try
        {
            // An unreadable file gives null content. IsValidFirmwareFile then rejects it.
            if (content is null) return (null, 0, 0);

            // The .out format is parsed only when the MCE type is selected. The parser supplies
            // both the image and its checksum, so no padding is applied here.
            if (SelectedFirmwareType.Id == _firmwareType_MceId && selectedFile.FilePath.EndsWith(".out"))
            {
                var mceDownload = new MCEFileDownload();

                mceDownload.ParseMCEFile(content);

                byte[,] firmwareImage = mceDownload.GetFirmwareImage();

                checkSum = mceDownload.GetImageChecksum();
                firmwareContent = GetMultiToSingleArray(firmwareImage);
                imageId = _mceImageId;
            }
            else if (SelectedFirmwareType.Id == _firmwareType_DisplayId && selectedFile.FilePath.EndsWith(".hex"))
            {
                var hexFirmware = new DisplayHexFirmware();
                // Padded to whole transfer pages, as the .bin branch below is.
                firmwareContent = ViewModelHelper.GetContentWithModZero(hexFirmware.ParseDisplaySoftware(content),
                    _isQxBigChunckSizeFirmwareSupports ? _qxWifi6_PageDataSize : _pageDataSize);
                checkSum = (ushort)FirmwareHelper.GetCheckSum(firmwareContent);
                imageId = _oneImageId;
            }
            else if (selectedFile.FilePath.EndsWith(".bin") || selectedFile.FilePath.EndsWith(".zip"))
            {
                var dataSize = _isQxBigChunckSizeFirmwareSupports ? _qxWifi6_PageDataSize : _pageDataSize;

                firmwareContent = ViewModelHelper.GetContentWithModZero(content, dataSize);
                // The checksum is truncated to 16 bits, because the header stores it in two bytes.
                checkSum = (ushort)FirmwareHelper.GetCheckSum(firmwareContent);

                // For a .bin or .zip file, the image id follows the tool family and not the
                // selected type. Any other family gets 0.
                imageId = _toolFamily switch
                {
                    ToolFamily.QX => _oneImageId,
                    ToolFamily.Revolution => _rtsOneImageId,
                    ToolFamily.Accessory => _accessoryOneImageId,
                    _ => 0,
                };
            }
            // Any other extension, or an extension that does not match the selected type, returns
            // null content. EndsWith is case-sensitive, so ".BIN" matches no branch.
            return (firmwareContent, checkSum, imageId);
        }
        finally
        {
            AppLogger.InformationLog("Getting firmware content completed");
        }
    }

    private byte[] GetMultiToSingleArray(byte[,] firmwareImage)
    {

        AppLogger.InformationLog("Getting single dimensional array started");

        var index = 0;
        // Flattens row by row. For example, a 2x3 image gives the order [0,0], [0,1], [0,2],
        // [1,0], [1,1], [1,2].
        var row = firmwareImage.GetLength(0);
        var column = firmwareImage.GetLength(1);
        var content = new byte[row * column];

        for (int i = 0; i < row; i++)
        {
            for (int j = 0; j < column; j++)
            {
                content[index] = firmwareImage[i, j];
                index++;
            }
        }

        AppLogger.InformationLog("Getting single dimensional array completed");

        return content;
    }

    private bool IsValidFirmwareFile(FileDetail selectedFile, byte[] content)
    {
        AppLogger.InformationLog("Validating firmware file started");

        // isValid is set inside each return, so the finally block logs the same result that is
        // returned.
        bool isValid = false;

        try
        {
            if (content is null) return false;

            switch (SelectedFirmwareType.Id)
            {
                case _firmwareType_OneImgeId:

                    // At least 40 bytes are needed, because the version is read from bytes 36 to
                    // 39.
                    if (!selectedFile.FilePath.EndsWith(".bin") || content.Length < 40) return false;

                    // If DisplayVersion cannot be parsed, the tool version stays null and the
                    // major-version comparison below is false, so the file is rejected.
                    Version.TryParse(DisplayVersion, out var toolDisplaySoftwareVersion);
                    var updateFirmwareVersion = content.GetValue<Version>(36, 4, false);

                    AppLogger.InformationLog($"Updating firmware version : {updateFirmwareVersion}");

                    // Two checks must pass: the 4-byte field at offset 27 must equal 8, and the
                    // file's major version must match the tool's current major version.
                    return isValid = content.GetValue<uint>(27, 4, false) == 8 && updateFirmwareVersion.Major == toolDisplaySoftwareVersion?.Major;

                case _firmwareType_DisplayId:

                    if (!selectedFile.FilePath.EndsWith(".bin") && !selectedFile.FilePath.EndsWith(".hex")) return false;

                    // Length above 31 makes sure the 4 bytes at offset 27 exist.
                    return isValid = content.Length > 31 && content.GetValue<uint>(27, 4, false) == 8;

                case _firmwareType_MceId:

                    // MCE and zip files are checked only by extension.
                    return isValid = selectedFile.FilePath.EndsWith(".out");

                case _firmwareType_ZipImageId:

                    return isValid = selectedFile.FilePath.EndsWith(".zip");

                default:
                    return false;
            }
        }
        finally
        {
            AppLogger.InformationLog($"Validating firmware file completed | Is valid : {isValid}");
        }
    }

    #region QX firmware methods

    private bool HasMceVersion()
    {
        AppLogger.InformationLog("Checking QX Mce version started");

        var hasMceVersion = IsValidVersion(_appToolState.CurrentStatus?.MCEVersion);

        AppLogger.InformationLog($"Checking QX Mce version completed | Has Mce version : {hasMceVersion}");

        return hasMceVersion;
    }

    private bool HasWifiVersion()
    {
        AppLogger.InformationLog("Checking Wifi6 QX Wifi version started");

        var hasWifiVersion = IsValidVersion(_appToolState.CurrentStatus?.WifiVersion);

        AppLogger.InformationLog($"Checking Wifi6 OX Wifi version completed | Has Wifi version : {hasWifiVersion}");

        return hasWifiVersion;
    }

    private bool IsValidVersion(Version version)
    {
        // Only a version whose four parts are all zero counts as missing. A Version parsed from
        // fewer parts has Build or Revision set to -1, so it passes this check.
        return version is not null && !(version.Major == 0 && version.Minor == 0 && version.Build == 0 && version.Revision == 0);
    }

    private void SetMceVersion()
    {
        MceVersion = _appToolState.CurrentStatus?.MCEVersion?.ToString();
    }
    #endregion

    protected override void OnEorReceived(object sender, byte[] e)
    {
        base.OnEorReceived(sender, e);
        // Every EOR message triggers an MCE version check. The work is not awaited, and its
        // exceptions are rethrown from the handler.
        CheckAndSetMceVersion().Await(ex => { throw ex; });
    }

    private async Task CheckAndSetMceVersion()
    {
        //after firmware update tool will reset and will read all the data again, So need to get mce version in case missing
        if (_toolFamily == ToolFamily.QX && !HasMceVersion())
        {
            await Task.Delay(500);

            // This refreshes the shared current status. SetMceVersion then copies the version from
            // it into the bound property.
            await ViewModelHelper.GetCurrentStatus(this, _appToolState, AppLogger, dataSentTimeIntervalInMiliSeconds: 1000, ToolMessageOption.SkipModeCheck | ToolMessageOption.CanDoRetry).ConfigureAwait(false);

            SetMceVersion();
        }
    }

    #endregion

    #region Revolution Methods

    private async Task<(bool, string)> OnRtsFirmwareUpdate(byte[] content, ushort checkSum, uint imageId)
    {
        // A new helper is made for each update. It reports progress through its event, which is
        // forwarded into LoaderTitle so the loader shows it.
        var firmware = new FirmwareHelper(this, _appToolState, AppLogger, LocalizationService);

        firmware.LoaderTitleEvent += (s, e) => LoaderTitle = e;

        // The Revolution transfer and its checks run inside FirmwareHelper, using the firmware
        // action and load message ids and the current link type.
        return await firmware.RtsFirmwareUpdate(content, checkSum, imageId, Common.Enums.MessageId.FirmwareAction, Common.Enums.MessageId.FirmwareLoad, Communicator.CommunicationType).ConfigureAwait(false);
    }
    #endregion

    #region Accessory firmware methods

    /// <summary>
    /// Accessory tools reuse the QX transfer, but confirm the image with an UpdateDisplaySoftware command
    /// instead of reading back the header.
    /// </summary>
    private async Task<(bool, string)> OnAccessoryFirmwareUpdate(byte[] content, ushort checkSum, int imageId)
    {
        //Send file load command to tool
        if (!await InitialiseQxFirmwareUpdate().ConfigureAwait(false)) return (false, LocalizationService.GetValue("Common_SaveToolData_Failed"));

        //Send raw firmware content to tool
        if (!await SetQxRawFirmwareToTool(content, checkSum, imageId).ConfigureAwait(false)) return (false, LocalizationService.GetValue("Common_SaveToolData_Failed"));

        // Accessory updates skip the keep-alive and the header read-back. After the pause, the
        // update command alone decides the result.
        LoaderTitle = LocalizationService.GetValue("Common_Loader_Validating");

        await Task.Delay(1000);

        var pack = new QXBaseCommandPage { Command = (byte)Common.Enums.SpecificCommand.UpdateDisplaySoftware, Data = (ushort)0 };

        var response = await SetToolMessage(new DataServices.Parsers.Base.QxBaseCommandParser(), pack, true, 1000, retryCount: 3, options: _toolMessageOptions).ConfigureAwait(false);

        // A missing response is reported as an invalid image id, the same message the QX path
        // uses.
        return (response is not null, response is not null ? string.Empty : LocalizationService.GetValue("FirmwarePage_Invalid_ImageId"));
    }

    #endregion
}
