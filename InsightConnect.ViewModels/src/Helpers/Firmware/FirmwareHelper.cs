/*
 * Uploads an image to an RTS tool in fixed 64-byte pages through the owning view model's
 * SetToolMessage, then asks the tool to validate it. GetCertificateContent and GetCheckSum build
 * the page content and byte-sum checksum from a file. RtsFirmwareUpdate then runs a fixed order: a
 * keep-alive unless in bootloader mode, a start action, every page in ascending order, a short
 * pause, and a validate action that carries the page count and checksum. One FirmwareActionParser
 * serves both actions, and any failed step ends the sequence at once with the same localized
 * failure message. Progress text reaches the UI only through LoaderTitleEvent.
 */
using System;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Common.Logger;
using InsightConnect.DataServices.Converters;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.Interfaces.DataServices.ToolCommunication;
using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Files;
using InsightConnect.Models.PageParsers.Revolution;
using System.Threading.Tasks;

namespace InsightConnect.ViewModels.Helpers.Firmware
{
    public class FirmwareHelper
    {
        private readonly IAppToolState _appToolState;
        /// <summary>
        /// Bytes per page on the wire and in the content preparation call; page n covers bytes
        /// (n-1)*64 through n*64-1, so 256 bytes make pages 1 to 4.
        /// </summary>
        private const int _pageDataSize = 64;
        /// <summary>
        /// Timeout for the start action, and for validation of anything except a certificate
        /// action.
        /// </summary>
        private const int _fwActionTimeOutMs = 5000;
        private readonly BasePageViewModel _viewModel;
        private readonly IAppLogger _appLogger;
        private readonly ILocalizationService _localizationService;
        /// <summary>
        /// Raised before each page with the localized updating text plus a percentage, and once
        /// with the validating text after all pages are sent.
        /// </summary>
        public event EventHandler<string> LoaderTitleEvent;
        /// <summary>
        /// The same flag set goes with every page load and every action message.
        /// </summary>
        private readonly ToolMessageOption _toolMessageOptions = ToolMessageOption.SendCheckResponse
                                                                 | ToolMessageOption.IgnoreMessageEventResponseBusyState
                                                                 | ToolMessageOption.IgnoreBusy;

        public FirmwareHelper(
            BasePageViewModel viewModel,
            IAppToolState appToolState,
            IAppLogger appLogger,
            ILocalizationService localizationService)
        {
            _appToolState = appToolState;
            _viewModel = viewModel;
            _appLogger = appLogger;
            _localizationService = localizationService;
        }

        /// <summary>
        /// Get the pages content and checksum from certificate
        /// </summary>
        public static async Task<(byte[] pagesContent, byte[] fileContent, uint checkSum)> GetCertificateContent(
            IFileService _fileService, FileDetail selectedFile)
        {
            // A null read is not treated as an error: the tuple comes back with null page content,
            // null file content and checksum 0, so callers must check for null.
            var fileContent = await _fileService.ReadFileData(selectedFile);
            byte[]? pagesContent = null;
            uint checkSum = 0;
            if (fileContent != null)
            {
                // Copied into a local because an argument passed with the in modifier must be a
                // variable, not a constant.
                var pageDataSize = _pageDataSize;
                pagesContent = ViewModelHelper.GetContentWithModZero(in fileContent, in pageDataSize);
                // The checksum is taken over the file bytes as read, not over the page content, so
                // any bytes that GetContentWithModZero adds are not counted.
                checkSum = GetCheckSum(fileContent);
            }

            return (pagesContent, fileContent, checkSum);
        }

        /// <summary>
        /// The check sum calculated by sum of all bytes
        /// </summary>
        public static uint GetCheckSum(byte[] content)
        {
            // Adds each byte as an unsigned value and wraps past uint.MaxValue in the default
            // unchecked context; bytes 0x01 and 0xFF give 256, and an empty array gives 0.
            uint checkSum = 0;
            foreach (var byteData in content)
            {
                checkSum += byteData;
            }

            return checkSum;
        }

        /// <summary>
        /// The complete initial firmware process for loading from 0% - 100%
        /// </summary>
        public async Task<(bool status, string errorMessage)> RtsFirmwareUpdate(byte[] content,
                                                                               ushort checkSum,
                                                                               uint imageId,
                                                                               MessageId actionMessageId,
                                                                               MessageId loadMessageId,
                                                                               CommunicationMode communicationMode,
                                                                               ushort? bytesLength = null,
                                                                               byte startAction = 0)
        {
            // Without tool settings nothing is sent to the tool.
            var toolSetting = _appToolState.RtsToolSetting;
            if (toolSetting == null)
            {
                return (false, _localizationService.GetValue("Common_SaveToolData_Failed"));
            }

            // In bootloader mode the keep-alive exchange is skipped; otherwise it gets a deep copy
            // of the settings, and a false result stops the update before any firmware message is
            // sent.
            if (communicationMode != CommunicationMode.BootLoader)
            {
                var isSuccessUnlockNewToolMessage =
                    await ViewModelHelper.SetRtsToolAlive(_viewModel, toolSetting.DeepCopy(), _appLogger)
                                         .ConfigureAwait(false);
                if (!isSuccessUnlockNewToolMessage)
                {
                    return (false, _localizationService.GetValue("Common_SaveToolData_Failed"));
                }
            }

            // Whether bytesLength was passed both picks the parser mode and decides whether
            // ImageBytesLength is filled in; when it is absent the field is 0.
            var isBytesPassed = bytesLength.HasValue;
            var firmwareActionParser = new FirmwareActionParser(actionMessageId, isBytesPassed);
            _appLogger.InformationLog($"Initialising content | Message Id : {loadMessageId}");
            // The start action carries only startAction and imageId; the page count and checksum
            // go out later with validation.
            var firmwareActionResponse = await SetFirmwareAction(new FirmwareAction
            {
                Action = startAction,
                ImageId = imageId
            }, firmwareActionParser, _fwActionTimeOutMs).ConfigureAwait(false);
            if (firmwareActionResponse is not { IsSuccess: true })
            {
                return (false, _localizationService.GetValue("Common_SaveToolData_Failed"));
            }

            // Integer division: 200 bytes give 3 pages and the last 8 bytes are never sent, so the
            // content should already be a whole number of pages.
            var pageCount = (content.Length / _pageDataSize);
            // Send content to tool
            var isSuccess = await SetRtsRawFirmwareToTool(content, pageCount, loadMessageId).ConfigureAwait(false);

            if (!isSuccess)
            {
                return (false, _localizationService.GetValue("Common_SaveToolData_Failed"));
            }
            //  Inject some delay for Emulator tool to verify successfully
            await Task.Delay(500);

            // Validate CRC
            _appLogger.InformationLog($"Validating image id");
            InvokeLoaderTitleEvent(_localizationService.GetValue("Common_Loader_Validating"));

            // The validate action code is always startAction + 1 (start 2 gives validate 3), and
            // ImageLength is the page count truncated to ushort.
            var firmwareActionData = new FirmwareAction
            {
                Action = (byte)(startAction + 1),
                ImageId = imageId,
                ImageLength = (ushort)pageCount,
                ImageCRC = checkSum,
                ImageBytesLength = isBytesPassed ? bytesLength!.Value : (ushort)0
            };
            // Certificate validation gets 20000 ms; every other action id uses the 5000 ms
            // default.
            var validateMs = actionMessageId == MessageId.CertificateAction ? 20000 : _fwActionTimeOutMs;

            var firmwareActionValidateResponse = await SetFirmwareAction(firmwareActionData,
                firmwareActionParser, validateMs).ConfigureAwait(false);

            if (firmwareActionValidateResponse is not { IsSuccess: true })
            {
                return (false, _localizationService.GetValue("Common_SaveToolData_Failed"));
            }

            // Only this path reports success, and it does so with an empty message.
            return (true, string.Empty);
        }

        /// <summary>
        /// Sends pages numbered from 1 in order and stops at the first page whose response is null
        /// or unsuccessful, so no later page is sent.
        /// </summary>
        private async Task<bool> SetRtsRawFirmwareToTool(byte[] content, int totalNumberofPages, MessageId loadMessageId)
        {
            _appLogger.InformationLog($"Sending content to tool started | Number of pages : {totalNumberofPages}");
            var firmwareLoadParser = new FirmwareLoadParser(loadMessageId);
            for (ushort i = 1; i <= totalNumberofPages; i++)
            {
                // Progress is reported before the page is sent, so page 1 of 4 shows its share
                // while that page is still in flight.
                SetLoaderTitleInPercentage(i, totalNumberofPages);
                // Page i starts at byte (i-1)*64; page 3 is taken from offset 128 with length 64.
                var pageContent = content.GetValue<byte[]>((i - 1) * _pageDataSize, _pageDataSize);
                var rtsSetData = new FirmwareLoad
                {
                    PageNumber = i,
                    FirmwareData = pageContent
                };
                // Each page gets a 3000 ms timeout and 3 retries and is sent with the shared
                // options.
                var firmwareLoadResponse = await _viewModel
                                                .SetToolMessage(firmwareLoadParser,
                                                                rtsSetData,
                                                                isSetPack: true,
                                                                timeOutMs: 3000,
                                                                retryCount: 3,
                                                                _toolMessageOptions)
                                                .ConfigureAwait(false);
                if (firmwareLoadResponse is not { IsSuccess: true })
                {
                    return false;
                }
            }

            _appLogger.InformationLog("Sending content to tool completed");
            return true;
        }

        /// <summary>
        /// Shared by the start and validate steps so both use the same retry count and options;
        /// only the timeout differs between them.
        /// </summary>
        private Task<FirmwareAction?> SetFirmwareAction(FirmwareAction firmwareAction,
                                                        FirmwareActionParser firmwareActionParser, int timeOutMs)
        {
            return _viewModel.SetToolMessage(firmwareActionParser,
                firmwareAction,
                isSetPack: true,
                timeOutMs,
                retryCount: 3,
                _toolMessageOptions);
        }

        private void SetLoaderTitleInPercentage(int currentValue, int max)
        {
            // The percentage text is built by GetTitleWithPercentage from currentValue and max.
            var message = _localizationService.GetValue("Common_Loader_Updating")
                                              .GetTitleWithPercentage(currentValue, max);

            InvokeLoaderTitleEvent(message);
        }

        private void InvokeLoaderTitleEvent(string message)
        {
            // The null-conditional invoke lets the helper run with no subscribers.
            LoaderTitleEvent?.Invoke(this, message);
        }
    }
}
