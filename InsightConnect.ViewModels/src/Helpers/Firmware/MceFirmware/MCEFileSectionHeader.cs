/*
 * Plain holder for the values of one section header as read by MCEFileDownload; Init resets every
 * number to 0 and the name to empty.
 */
namespace InsightConnect.ViewModels.Helpers.Firmware.MceFirmware
{
    public class MCEFileSectionHeader
    {
        /// <summary>
        /// Decoded from 8 raw bytes, so a shorter name keeps trailing '\0' characters.
        /// </summary>
        public string SectionName { get; set; }
        public uint PhysicalAddress { get; set; }
        public uint VirtualAddress { get; set; }
        /// <summary>
        /// Counted in two-byte words; the section holds SectionSize * 2 bytes.
        /// </summary>
        public uint SectionSize { get; set; }
        public uint RawDataFilePointer { get; set; }
        public uint RelocationDataFilePointer { get; set; }
        /// <summary>
        /// GetSectionHeader does not set the three reserved fields, so they keep the 0 from Init.
        /// </summary>
        public uint Reserved0 { get; set; }
        public uint Reserved1 { get; set; }
        public uint Reserved2 { get; set; }
        public uint Flags { get; set; }
        public uint RelocationEntries { get; set; }
        public uint MemPage { get; set; }

        public MCEFileSectionHeader()
        {
            Init();
        }

        public void Init()
        {
            SectionName = "";
            PhysicalAddress = 0;
            VirtualAddress = 0;
            SectionSize = 0;
            RawDataFilePointer = 0;
            RelocationDataFilePointer = 0;
            Reserved0 = 0;
            Reserved1 = 0;
            Reserved2 = 0;
            Flags = 0;
            MemPage = 0;
            RelocationEntries = 0;
        }
    }
}
