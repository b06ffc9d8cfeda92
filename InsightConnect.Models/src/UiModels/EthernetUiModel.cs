/*
 * Editable Ethernet settings: the IP mode raises change notifications, while the three address
 * fields are validatable strings created in the constructor, so none is null at start.
 */
namespace InsightConnect.Models.UiModels
{
    public class EthernetUiModel : NotifyProperty
    {
        private TitleId _ipMode;

        public EthernetUiModel()
        {
            DeviceIp = new ValidatableObject<string>();
            GatewayIp = new ValidatableObject<string>();
            NetmaskIp = new ValidatableObject<string>();
        }
        public TitleId IpMode { get => _ipMode;
            set => SetProperty(ref _ipMode, value); }
        public ValidatableObject<string> DeviceIp { get; set; }
        public ValidatableObject<string> GatewayIp { get; set; }
        public ValidatableObject<string> NetmaskIp { get; set; }
    }
}
