/*
 * Holds a clutch tool's buzzer, headlight and cycle-status settings as an RTS message.
 */
using InsightConnect.Common.Enums;
using InsightConnect.Models.PageParsers.Revolution;

namespace InsightConnect.Models.PageParsers.ClutchTool
{
    public class ClutchToolSetting : BaseRtsMessage
    {
        public bool Buzzer { get; set; }

        public Indicator Headlight { get; set; }

        public bool CycleStatus { get; set; }

        /// <summary>
        /// A shallow clone; the bool settings are copied by value.
        /// </summary>
        public ClutchToolSetting DeepCopy() => (ClutchToolSetting)MemberwiseClone();
    }
}
