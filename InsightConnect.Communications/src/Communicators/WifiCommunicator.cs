/*
 * Exposes one process-wide Wi-Fi communicator, created lazily on first use, that binds to the
 * shared WifiService. Device listing hands the localization service, resolved from the service
 * provider when the instance is created, to that Wi-Fi service.
 */
using InsightConnect.Interfaces.Communications;
using InsightConnect.Models.Communications;
using InsightConnect.Models.Responses;
using InsightConnect.Common.Utils;
using InsightConnect.Interfaces.Services;
using InsightConnect.Common.Enums;
using InsightConnect.Communications.Platforms.Windows.WiFi;

namespace InsightConnect.Communications.Communicators
{
    public class WifiCommunicator : IWifiCommunicator
    {
        #region Private Members

        /// <summary>
        /// Lazy&lt;T&gt; by default creates the instance once, even when several threads read it
        /// first at the same time.
        /// </summary>
        private static readonly Lazy<WifiCommunicator> _lazyInstance = new(() => new WifiCommunicator());
        private readonly IWifiService _wifiService;
        /// <summary>
        /// Resolved once, when the singleton is first created through Instance.
        /// </summary>
        private readonly ILocalizationService _localizationService = ServiceProviderHelper.GetService<ILocalizationService>();

        #endregion Private Members

        #region Properties

        public static WifiCommunicator Instance => _lazyInstance.Value;
        public bool IsCurrentStateEnabled => throw new NotImplementedException();

        public CommunicationMode CommunicationMode => throw new NotImplementedException();

        #endregion Properties

        #region Events

        public event EventHandler<byte[]>? DataReceived;
        public event EventHandler? DeviceDisconnected;

        #endregion Events

        #region Constructors
        
        /// <summary>
        /// Private, so Instance is the only way to obtain one.
        /// </summary>
        private WifiCommunicator() => _wifiService = WifiService.Instance;
        
        #endregion Constructors

        #region Public Methods
        public Task<Response<ToolFamily>> Connect(IRDevice device)
        {
            throw new NotImplementedException();
        }

        public Task<bool> Disconnect()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Passes the localization service along with the listing request to the Wi-Fi service.
        /// </summary>
        public Task<IList<IRDevice>> GetDevices() => _wifiService.GetDevices(_localizationService);

        public Task<bool> SendDataAsync(byte[] data)
        {
            throw new NotImplementedException();
        }

        public bool UnPairDevice(IRDevice iRDevice)
        {
            throw new NotImplementedException();
        }
        #endregion Public Methods
    }
}
