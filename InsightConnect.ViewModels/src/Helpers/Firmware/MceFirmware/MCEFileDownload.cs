/*
 * Turns an MCE object file into a 65,536-byte flash image and serves it as 64-byte pages.
 * ParseMCEFile resets the buffer to 0xFF, then walks the file with one shared cursor: a 22-byte
 * main header, an optional header that is skipped, one 48-byte header per section, a step over
 * each section's raw data, and 10-byte relocation entries. It then copies each non-.printf
 * section's raw data from its recorded file offset into the buffer, swapping each byte pair, at
 * its virtual address and also at its physical address when the two differ. GetFirmwareImage,
 * GetTextDataPayload and GetImageChecksum read only PtrFlash, so they return an all-0xFF image
 * until ParseMCEFile has run.
 */
using System;
using System.Collections.Generic;
using InsightConnect.DataServices.Converters;

namespace InsightConnect.ViewModels.Helpers.Firmware.MceFirmware
{
    public class MCEFileDownload
    {
        /// <summary>
        /// Flash buffer size in bytes: 32768 two-byte words, which is also 1024 pages of 64 bytes.
        /// </summary>
        private const int _mceBufferSize = 64 * 1024;
        private const int _targetWordSize = 2;
        /// <summary>
        /// Word address that maps to byte 0 of PtrFlash; data at lower addresses is not written.
        /// </summary>
        private const int _segmentStartAddress = 0x300000;
        /// <summary>
        /// Size of the mapped window in words, so addresses from 0x300000 up to 0x308000 fit.
        /// </summary>
        private const int _segmentSize = 32768;
        private const int _mceFileHeader = 22;
        private const int _pageDataSize = 64;
        private int _coffVersion;
        private int _sections;
        private int _flags;
        private int _targetId;
        private int _optHeaderSize;
        private int _dateStamp;
        private int _symTablePtr;
        private int _symTableSize;
        /// <summary>
        /// Replaced by a fresh 0xFF-filled array on each Init, so a reference taken before a parse
        /// does not see that parse's results.
        /// </summary>
        public byte[] PtrFlash;
        /// <summary>
        /// Cursor into the file for the sequential header, data-skip and relocation reads; the
        /// final copy step sets it from each section's raw-data pointer instead.
        /// </summary>
        private int _filePointerPosition;
        private List<MCEFileSection> _vecFileSections;
        private byte[,] _firmwareImage;

        public MCEFileDownload()
        {
            Init();
        }

        // Initialization
        public void Init()
        {
            _coffVersion = 0;
            _sections = 0;
            _dateStamp = 0;
            _flags = 0;
            _symTablePtr = 0;
            _symTableSize = 0;
            _optHeaderSize = 0;

            PtrFlash = new byte[_mceBufferSize];
            _vecFileSections = new List<MCEFileSection>();
            if (PtrFlash != null)
            {
                this.InitializeArray<byte>(ref PtrFlash, 0xFF, _mceBufferSize);
            }
        }

        /// <summary>
        /// A null fileContent leaves the cleared 0xFF image. Header and relocation reads that run
        /// past the end of fileContent throw from Array.Copy, and that exception is not caught
        /// here.
        /// </summary>
        public void ParseMCEFile(byte[] fileContent)
        {
            // Parsing restarts from a fresh 0xFF buffer, and _filePointerPosition is reset to the
            // start of the file before the main header is read.
            Init();
            _filePointerPosition = 0;
            if (fileContent != null)
            {
                GetMainHeader(fileContent);
                // The optional header is only stepped over, so that the section headers after it
                // are read from the right offset.
                if (_optHeaderSize > 0)
                {
                    GetOptionalHeader(fileContent);
                }
                // All headers must be read before data and relocations, because the data skip and
                // the relocation reads continue from where the last header ended.
                for (var i = 0; i < _sections; i++)
                {
                    GetSectionHeader(fileContent, i);
                }
                if (_vecFileSections.Count == _sections)
                {
                    for (var i = 0; i < _sections; i++)
                    {
                        var mCEFileSection = _vecFileSections[i];
                        GetSectionData(fileContent, mCEFileSection);
                    }
                }
                // Relocation entries are read sequentially right after the skipped raw data, not
                // from RelocationDataFilePointer, so this relies on them following the data in the
                // file in section order.
                for (var i = 0; i < _sections; i++)
                {
                    var mCEFileSection = _vecFileSections[i];
                    GetRelocationSectionData(fileContent, mCEFileSection);
                }
                // Final pass: sections of size 0, and any whose name contains .printf, add nothing
                // to flash.
                for (var i = 0; i < _sections; i++)
                {
                    var mCEFileSection = _vecFileSections[i];
                    var sectionHeader = mCEFileSection.SectionHeaderOb;
                    var sectionSizeWords = sectionHeader.SectionSize;
                    if (sectionSizeWords > 0)
                    {
                        var name = sectionHeader.SectionName;
                        // Section size is counted in two-byte words; 100 words give 200 bytes.
                        var dataLen = sectionSizeWords * _targetWordSize;
                        if (!name.Contains(".printf"))
                        {
                            // The buffer from the header pass is dropped and a new zeroed one of
                            // dataLen bytes is allocated, which also sets the DataLen used by the
                            // copy below.
                            mCEFileSection.DeAllocateMemory();
                            if (mCEFileSection.AllocateMemory(dataLen))
                            {
                                var ptrRawData = mCEFileSection.PtrRawData;
                                _filePointerPosition = (int)sectionHeader.RawDataFilePointer;
                                if (ptrRawData != null)
                                {
                                    // A section whose raw data runs past the end of the file
                                    // makes this copy throw, and that exception is passed on so
                                    // no partial section is written to flash.
                                    Array.Copy(fileContent, (int)sectionHeader.RawDataFilePointer, ptrRawData, 0, (int)mCEFileSection.DataLen);
                                    AddData(sectionHeader.VirtualAddress, ptrRawData, dataLen);
                                    if (sectionHeader.VirtualAddress != sectionHeader.PhysicalAddress)
                                    {
                                        // .text sections are used two ways. Once with physical address and once with virtual address
                                        // info so that if these are non equal the same data needs to be written to both addresses.
                                        AddData(sectionHeader.PhysicalAddress, ptrRawData, dataLen);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void GetMainHeader(byte[] fileContent)
        {
            var armHeader = new byte[_mceFileHeader];
            if (armHeader != null)
            {
                Array.Copy(fileContent, _filePointerPosition, armHeader, 0, _mceFileHeader);
                _filePointerPosition += _mceFileHeader;

                // Fields are little-endian; bytes 0x02 0x00 at offsets 2 and 3 give _sections = 2.
                // Bytes 12 to 15 are not read.
                _coffVersion = (armHeader[1] << 8) + armHeader[0];
                _sections = (armHeader[3] << 8) + armHeader[2];
                _dateStamp = (armHeader[7] << 24) + (armHeader[6] << 16) + (armHeader[5] << 8) + armHeader[4];
                _symTablePtr = (armHeader[11] << 24) + (armHeader[10] << 16) + (armHeader[9] << 8) + armHeader[8];
                _optHeaderSize = (armHeader[17] << 8) + armHeader[16];
                _flags = (armHeader[19] << 8) + armHeader[18];
                _targetId = (armHeader[21] << 8) + armHeader[20];
            }
        }

        /// <summary>
        /// Copies _optHeaderSize bytes only to advance the cursor; the contents are discarded.
        /// </summary>
        private void GetOptionalHeader(byte[] fileContent)
        {
            var drtInfo = new byte[_optHeaderSize];
            if (drtInfo != null)
            {
                Array.Copy(fileContent, _filePointerPosition, drtInfo, 0, _optHeaderSize);
                _filePointerPosition += _optHeaderSize;
                drtInfo = null;
            }
        }

        /// <summary>
        /// Each section header is 48 bytes: an 8-byte name decoded as UTF-8 with any zero padding
        /// kept in the string, then 40 bytes of little-endian fields. Bytes 20-23, 28-31 and 36-37
        /// of those 40 are not read.
        /// </summary>
        private void GetSectionHeader(byte[] fileContent, int sectionIndex)
        {
            var mCEFileSection = new MCEFileSection();
            var sectionHeader = new MCEFileSectionHeader();
            var sectionName = new byte[8];
            this.InitializeArray<byte>(ref sectionName, 0x00, 8);
            var secthead = new byte[40];
            this.InitializeArray<byte>(ref secthead, 0x00, 40);
            Array.Copy(fileContent, _filePointerPosition, sectionName, 0, 8);
            _filePointerPosition += 8;
            var name = System.Text.Encoding.UTF8.GetString(sectionName, 0, 8);
            sectionHeader.SectionName = name;
            Array.Copy(fileContent, _filePointerPosition, secthead, 0, 40);
            _filePointerPosition += 40;
            sectionHeader.PhysicalAddress = (uint)((secthead[3] << 24) + (secthead[2] << 16) + (secthead[1] << 8) + secthead[0]);
            sectionHeader.VirtualAddress = (uint)((secthead[7] << 24) + (secthead[6] << 16) + (secthead[5] << 8) + secthead[4]);
            sectionHeader.SectionSize = (uint)((secthead[11] << 24) + (secthead[10] << 16) + (secthead[9] << 8) + secthead[8]);
            sectionHeader.RawDataFilePointer = (uint)((secthead[15] << 24) + (secthead[14] << 16) + (secthead[13] << 8) + secthead[12]);
            sectionHeader.RelocationDataFilePointer = (uint)((secthead[19] << 24) + (secthead[18] << 16) + (secthead[17] << 8) + secthead[16]);
            sectionHeader.RelocationEntries = (uint)((secthead[27] << 24) + (secthead[26] << 16) + (secthead[25] << 8) + secthead[24]);
            sectionHeader.Flags = (uint)((secthead[35] << 24) + (secthead[34] << 16) + (secthead[33] << 8) + secthead[32]);
            sectionHeader.MemPage = (uint)(((secthead[39] << 8) + secthead[38]));
            var nBytes = sectionHeader.SectionSize;
            nBytes *= 2;
            // This allocation only marks non-empty sections for GetSectionData; the buffer is
            // replaced before any data is copied.
            mCEFileSection.AllocateMemory(nBytes);
            mCEFileSection.SectionHeaderOb = sectionHeader;
            _vecFileSections.Add(mCEFileSection);
        }

        /// <summary>
        /// Copies no data: for a section with a buffer it advances the cursor by size*2 bytes,
        /// while a zero-size section has no buffer and leaves the cursor where it is.
        /// </summary>
        private void GetSectionData(byte[] fileContent, MCEFileSection mCEFileSection)
        {
            try
            {
                var sectionRawData = mCEFileSection.PtrRawData;
                var dataLen = (int)mCEFileSection.SectionHeaderOb.SectionSize * _targetWordSize;

                if (sectionRawData != null)
                {
                    _filePointerPosition += dataLen;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads RelocationEntries records of 10 bytes each from the current cursor and appends
        /// them to the section's list; 3 entries advance the cursor by 30 bytes.
        /// </summary>
        private void GetRelocationSectionData(byte[] fileContent, MCEFileSection mCEFileSection)
        {
            byte[] sectionRelocation = null;
            var relocationEntryCount = (int)mCEFileSection.SectionHeaderOb.RelocationEntries;

            for (var i = 0; i < relocationEntryCount; i++)
            {
                sectionRelocation = new byte[10];
                if (sectionRelocation != null)
                {
                    Array.Copy(fileContent, _filePointerPosition, sectionRelocation, 0, 10);
                    _filePointerPosition += 10;
                    mCEFileSection.RelocationEntries.Add(sectionRelocation);
                }
            }
        }

        /// <summary>
        /// Writes only when the whole block fits inside the window; otherwise nothing is written.
        /// Any exception is swallowed, so one bad section does not stop the parse.
        /// </summary>
        private void AddData(uint address, byte[] data, uint dataLen)
        {
            try
            {
                if (address >= _segmentStartAddress)
                {
                    // 2 Bytes per FERAM Location
                    var numWordsInFeram = dataLen / _targetWordSize;
                    // eIndex = j + 1 - k swaps each byte pair: data bytes 0x34 0x12 land in flash
                    // as 0x12 0x34.
                    var eOffset = 1;  // MSB/LSB swapping
                    if ((ulong)numWordsInFeram + address <= (ulong)(_segmentStartAddress + _segmentSize))
                    {
                        // Converts the word address to a byte offset: address 0x300010 gives
                        // fOffset 0x10 * 2 = 32.
                        var fOffset = ((int)address - _segmentStartAddress) * _targetWordSize;
                        for (var i = 0; i < numWordsInFeram; i++)
                        {
                            var j = i * _targetWordSize;
                            for (var k = 0; k < _targetWordSize; k++)
                            {
                                var fIndex = j + fOffset + k;
                                var eIndex = j + eOffset - k;
                                PtrFlash[fIndex] = data[eIndex];
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds one line for each of the 1024 pages, since GetPage never returns null; page 0 is
        /// labelled 3001, so the last line is labelled 4024.
        /// </summary>
        public string GetTextDataPayload()
        {
            var textData = "";
            byte[] dataPayload = null;
            for (var k = 0; k < 1024; k++)
            {
                dataPayload = GetPage(k);
                if (dataPayload != null)
                {
                    var pageNumber = k + 3001;
                    textData += "Page " + pageNumber + ": " + dataPayload.GetHexString("") + "\n";
                }
            }
            return textData;
        }

        // Get page to send
        private byte[]? GetPage(int pageNumber)
        {
            byte[]? dataPage = null;
            // Page n is bytes n*64 through n*64+63 of PtrFlash; n must be below 1024 to stay in
            // range.
            var offset = pageNumber * _pageDataSize;
            dataPage = new byte[_pageDataSize];
            if (dataPage != null)
            {
                for (var i = offset; i < offset + _pageDataSize; i++)
                {
                    dataPage[i - offset] = PtrFlash[i];
                }
            }
            return dataPage;
        }

        /// <summary>
        /// Sums 32768 big-endian words of PtrFlash with ushort wraparound. Because AddData swapped
        /// each pair, each word equals the little-endian word from the file. An untouched image
        /// gives 32768 * 0xFFFF mod 65536 = 0x8000.
        /// </summary>
        public ushort GetImageChecksum()
        {
            ushort sum = 0, sample = 0;
            if (PtrFlash != null)
            {
                for (var i = 0; i < _segmentSize; i++)
                {
                    sample = (ushort)(PtrFlash[i * _targetWordSize] << 8);
                    sample += PtrFlash[i * _targetWordSize + 1];
                    sum += sample;
                }
            }

            return sum;
        }

        /// <summary>
        /// 1024 pages of 64 bytes cover exactly the 65,536-byte buffer.
        /// </summary>
        public ushort GetImageSize()
        {
            return 1024;
        }

        /// <summary>
        /// Allocates a new 1024 x 64 array on every call; row i holds page i.
        /// </summary>
        public byte[,] GetFirmwareImage()
        {
            _firmwareImage = new byte[GetImageSize(), _pageDataSize];
            if (_firmwareImage != null)
            {
                byte[]? dataPage = null;
                for (var i = 0; i < GetImageSize(); i++)
                {
                    dataPage = GetPage(i);
                    if (dataPage != null)
                    {
                        for (var j = 0; j < _pageDataSize; j++)
                        {
                            _firmwareImage[i, j] = dataPage[j];
                        }
                    }
                }
            }
            return _firmwareImage;
        }
        /// <summary>
        /// Fills the first size elements; size must not exceed the array length.
        /// </summary>
        private void InitializeArray<T>(ref T[] array, T value, int size)
        {
            for (var i = 0; i < size; i++)
            {
                array[i] = value;
            }
        }
    }
}
