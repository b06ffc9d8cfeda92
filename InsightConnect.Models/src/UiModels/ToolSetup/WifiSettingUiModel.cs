/*
 * Editable Wi-Fi settings for a tool. Option choices, the MAC address and the direct-pair flag go
 * through SetProperty and raise PropertyChanged. Network names, credentials, addresses, ports and
 * the RSSI threshold are validatable strings created in the constructor. Those validatable fields
 * are auto-properties, so their change notifications come from each object's own Value, IsValid
 * and ErrorMessage rather than from this model.
 */
using System.ComponentModel.DataAnnotations;

namespace InsightConnect.Models.UiModels.ToolSetup
{
    public class WifiSettingUiModel : NotifyProperty
    {
        private TitleId _serverType;
        private TitleId _securityType;
        private TitleId _bandType;
        private TitleId _eapMode;
        private TitleId _makeToolAs;
        private TitleId _ipMode;
        private TitleId _region;
        private TitleId _roamingMode;
        private string _macAddress;
        private bool _canDirectPair;

        /// <summary>
        /// Creates all eleven validatable fields so none is null; each starts with a default Value
        /// and IsValid true, and this constructor adds no rules.
        /// </summary>
        public WifiSettingUiModel()
        {
            Ssid = new ValidatableObject<string>();
            WifiPassword = new ValidatableObject<string>();
            UserIdentity = new ValidatableObject<string>();
            UserKey = new ValidatableObject<string>();
            ServerIp = new ValidatableObject<string>();
            ServerPort = new ValidatableObject<string>();
            ToolPort = new ValidatableObject<string>();
            DeviceIp = new ValidatableObject<string>();
            GatewayIp = new ValidatableObject<string>();
            NetmaskIp = new ValidatableObject<string>();
            RssiThreshold = new ValidatableObject<string>();
        }

        /// <summary>
        /// All eight option properties start null; TitleId equality on Id, Title and Icon decides
        /// whether an assignment is stored and announced.
        /// </summary>
        public TitleId ServerType
        {
            get => _serverType;
            set => SetProperty(ref _serverType, value);
        }
        public TitleId SecurityType
        {
            get => _securityType;
            set => SetProperty(ref _securityType, value);
        }
        public TitleId BandType
        {
            get => _bandType;
            set => SetProperty(ref _bandType, value);
        }
        public TitleId EapMode
        {
            get => _eapMode;
            set => SetProperty(ref _eapMode, value);
        }
        public TitleId MakeToolAs
        {
            get => _makeToolAs;
            set => SetProperty(ref _makeToolAs, value);
        }
        public TitleId IpMode
        {
            get => _ipMode;
            set => SetProperty(ref _ipMode, value);
        }
        public TitleId Region
        {
            get => _region;
            set => SetProperty(ref _region, value);
        }
        public TitleId RoamingMode
        {
            get => _roamingMode;
            set => SetProperty(ref _roamingMode, value);
        }

        public ValidatableObject<string> Ssid { get; set; }
        public ValidatableObject<string> WifiPassword { get; set; }
        public ValidatableObject<string> UserIdentity { get; set; }
        public ValidatableObject<string> UserKey { get; set; }
        public ValidatableObject<string> ServerIp { get; set; }
        /// <summary>
        /// Ports are held as strings; turning them into numbers and checking their range depend on
        /// rules in their Validations.
        /// </summary>
        public ValidatableObject<string> ServerPort { get; set; }
        public ValidatableObject<string> ToolPort { get; set; }
        public ValidatableObject<string> DeviceIp { get; set; }
        public ValidatableObject<string> GatewayIp { get; set; }
        public ValidatableObject<string> NetmaskIp { get; set; }

        /// <summary>
        /// MacAddress compares as an ordinal string, so a value differing only in letter case
        /// counts as a change.
        /// </summary>
        public string MacAddress
        {
            get => _macAddress;
            set => SetProperty(ref _macAddress, value);
        }

        /// <summary>
        /// CanDirectPair starts false and notifies only when flipped.
        /// </summary>
        public bool CanDirectPair
        {
            get => _canDirectPair;
            set => SetProperty(ref _canDirectPair, value);
        }

        public ValidatableObject<string> RssiThreshold { get; set; }
    }
}
