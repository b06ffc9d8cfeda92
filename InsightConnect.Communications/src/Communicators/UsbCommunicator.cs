/*
 * Adapts the shared UsbService singleton to the transport interface that Communicator uses.
 * Connect and Disconnect pass through to the service, and sends run synchronously and are wrapped
 * in completed tasks. The service's data and disconnect events are forwarded by attaching this
 * class's handler lists to it after a successful connect.
 */
using InsightConnect.Common.Enums;
using InsightConnect.Communications.Platforms.Windows.USB;
using InsightConnect.Interfaces.Communications;
using InsightConnect.Models.Communications;
using InsightConnect.Models.Responses;

namespace InsightConnect.Communications.Communicators
{
    internal class UsbCommunicator : IUsbCommunicator
    {
        #region Private Members

        private readonly IUsbService _usbService;

        #endregion Private Members

        #region Properties

        public bool IsCurrentStateEnabled => true;

        public CommunicationMode CommunicationMode => CommunicationMode.USB;

        #endregion Properties

        #region Events

        public event EventHandler<byte[]>? DataReceived;
        public event EventHandler? DeviceDisconnected;

        #endregion Events

        #region Constructors

        /// <summary>
        /// Every instance shares the same UsbService, so connection state lives in the service, not
        /// here.
        /// </summary>
        public UsbCommunicator() => _usbService = UsbService.Instance;

        #endregion Constructors

        #region Public Methods

        public async Task<Response<ToolFamily>> Connect(IRDevice device)
        {
            var response = await _usbService.Connect();
            // Events are forwarded only once a connection succeeds.
            if (response.IsSuccess)
                SubscribeEvents();
            return response;
        }

        public Task<bool> Disconnect()
        {
            var response = _usbService.Disconnect();
            if (response)
                UnSubscribeEvents();

            return Task.FromResult(response);
        }

        /// <summary>
        /// Completes immediately with the service's boolean result; nothing is awaited.
        /// </summary>
        public Task<bool> SendDataAsync(byte[] data) => Task.FromResult(_usbService.SendData(data));

        public Task<IList<IRDevice>> GetDevices()
        {
            throw new NotImplementedException();
        }

        public bool UnPairDevice(IRDevice iRDevice)
        {
            // Always reports false.
            return false;
        }

        #endregion Public Methods

        #region Private Methods

        private void SubscribeEvents()
        {
            // Detaching first keeps a repeated connect from attaching the same handlers twice.
            UnSubscribeEvents();

            // Adds the delegate this event holds right now, so handlers added to DataReceived
            // later are not forwarded; Communicator subscribes before calling Connect, so its
            // handlers are included.
            _usbService.DataReceived += DataReceived;
            _usbService.DeviceDisconnected += DeviceDisconnected;
        }

        private void UnSubscribeEvents()
        {
            // Removal matches the handler list as it is now, so it only detaches what was attached
            // if the list is unchanged since subscribing.
            _usbService.DataReceived -= DataReceived;
            _usbService.DeviceDisconnected -= DeviceDisconnected;
        }

        #endregion Private Methods
    }
}
