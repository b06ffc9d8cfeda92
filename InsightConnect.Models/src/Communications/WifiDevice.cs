/*
 * Wi-Fi device that adds changeable radio details to the base identity: signal strength, MAC
 * address, band, security, protocol and channel.
 */
namespace InsightConnect.Models.Communications
{
    public class WifiDevice : IRDevice
    {
        public double SignalStrength { get; set; }
        public string MacAddress { get; set; }
        public float NetworkBand { get; set; }
        public string Security { get; set; }
        public string Protocol { get; set; }
        public int Channel { get; set; }
    }
}
