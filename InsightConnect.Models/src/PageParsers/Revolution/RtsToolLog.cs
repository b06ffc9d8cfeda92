namespace InsightConnect.Models.PageParsers.Revolution
{
    /// <summary>
    /// One entry from the tool fault log together with its log number.
    /// </summary>
    public class RtsToolLog : BaseRtsMessage
    {
        /// <summary>
        /// The index of this entry in the tool log.
        /// </summary>
        public ushort LogNumber { get; set; }

        /// <summary>
        /// Gets or sets fault details.
        /// </summary>
        public ToolLog ToolLog { get; set; } = new ToolLog();
    }
}
