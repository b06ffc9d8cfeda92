using System.Collections.ObjectModel;

namespace InsightConnect.Models.PageParsers.QX.Factory
{
    /// <summary>
    /// This class hold the Factory Data A Parameters.
    /// Factory Data Page A specific with Model, Serial number.
    /// </summary>
    public class FactoryA(ReadOnlyCollection<byte> response) : QXBasePage
    {
        public FactoryA() : this(ReadOnlyCollection<byte>.Empty) { }

        /// <summary>
        /// The raw bytes of factory page A.
        /// </summary>
        public ReadOnlyCollection<byte> Response { get; } = response;

        /// <summary>
        /// Gets or sets the Model number of tool.
        /// </summary>
        public string ModelNumber { get; set; }

        /// <summary>
        /// Gets or sets the tool's serial number.
        /// </summary>
        public string ToolSerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the serial number of Transducer.
        /// </summary>
        public string TransducerSerialNumber { get; set; }
    }
}
