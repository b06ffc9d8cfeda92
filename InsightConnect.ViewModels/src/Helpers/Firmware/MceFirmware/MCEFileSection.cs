/*
 * Holds one section's header, a raw-data buffer with its byte length in DataLen, and the 10-byte
 * relocation records read for that section.
 */
using System.Collections.Generic;

namespace InsightConnect.ViewModels.Helpers.Firmware.MceFirmware
{
    public class MCEFileSection
    {
        public MCEFileSectionHeader SectionHeaderOb { get; set; }
        public uint DataLen { get; set; }
        public byte[] PtrRawData { get; set; }
        public List<byte[]> RelocationEntries { get; set; } = new List<byte[]>();

        public MCEFileSection()
        {
            Init();
        }

        /// <summary>
        /// Copies the raw bytes into a new buffer but shares the source's RelocationEntries list
        /// and header object; when the source buffer is null, the new buffer is zero-filled and
        /// DataLen stays 0.
        /// </summary>
        public MCEFileSection(MCEFileSection mCEFileSection)
        {
            var dataLen = mCEFileSection.DataLen;
            // Data Buffer
            PtrRawData = new byte[dataLen];
            if (mCEFileSection.PtrRawData != null)
            {
                System.Array.Copy(mCEFileSection.PtrRawData, PtrRawData, dataLen);
                DataLen = dataLen;
            }
            // Relocation Section

            RelocationEntries = mCEFileSection.RelocationEntries;

            // Section Header
            SectionHeaderOb = mCEFileSection.SectionHeaderOb;
        }

        ~MCEFileSection()
        {
            PtrRawData = null;
            this.RelocationEntries = null;
        }

        public void Init()
        {
            DataLen = 0;
            this.PtrRawData = null;
        }

        /// <summary>
        /// A request for 0 bytes returns true without touching the current buffer or DataLen; any
        /// other size replaces the buffer with a zeroed array and sets DataLen to nBytes.
        /// </summary>
        public bool AllocateMemory(uint nBytes)
        {
            var success = false;
            if (nBytes == 0)
            {
                success = true;
            }
            else
            {
                this.PtrRawData = new byte[nBytes];
                if (this.PtrRawData != null)
                {
                    var sectionRawData = new byte[nBytes];
                    this.PtrRawData = sectionRawData;
                    success = true;
                    DataLen = nBytes;
                }
            }
            return success;
        }

        /// <summary>
        /// Drops the buffer and sets DataLen to 0; the header and the relocation list are kept.
        /// </summary>
        public void DeAllocateMemory()
        {
            Init();
        }
    }
}
