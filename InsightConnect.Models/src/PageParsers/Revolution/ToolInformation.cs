using System;
using InsightConnect.Common.Enums;

namespace InsightConnect.Models.PageParsers.Revolution
{
    /// <summary>
    /// Fixed identity of an RTS tool.
    /// </summary>
    public class ToolInformation : BaseRtsMessage
    {
        /// <summary>
        /// Gets or sets the model number of the tool.
        /// </summary>
        public string ModelNumber { get; set; }

        /// <summary>
        /// Gets or sets the serial number of the tool.
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the type of tool family.
        /// </summary>
        public ToolFamily ToolFamily { get; set; }

        /// <summary>
        /// Gets or sets the identifier that indicates the specific tool models included in the family.
        /// </summary>
        public ushort ToolModels { get; set; }

        /// <summary>
        /// Gets or sets the hardware version of the tool.
        /// </summary>
        public Version HardwareVersion { get; set; }

        /// <summary>
        /// Gets or sets the MAC address of the Wi-Fi module.
        /// </summary>
        public byte[] MacAddress { get; set; }
    }
}
