using System.Text;

namespace InsightConnect.ViewModels.Helpers.Firmware
{
    /// <summary>
    /// Reads display firmware given as an Intel-HEX file into the binary image the tool is sent.
    /// </summary>
    public class DisplayHexFirmware
    {
        private const byte _dataRecord = 0x00;
        private const byte _endOfFileRecord = 0x01;
        private const byte _extendedSegmentAddressRecord = 0x02;
        private const byte _extendedLinearAddressRecord = 0x04;
        private const byte _erasedFlashValue = 0xFF;

        /// <summary>
        /// The image runs from the lowest to the highest address the data records fill; gaps keep
        /// the erased-flash value 0xFF. Start-address records are skipped. A malformed record or a
        /// wrong record checksum throws <see cref="FormatException"/>.
        /// </summary>
        public byte[] ParseDisplaySoftware(byte[] hexFileContent)
        {
            var data = new SortedDictionary<uint, byte>();
            uint baseAddress = 0;

            foreach (var line in Encoding.ASCII.GetString(hexFileContent).Split('\n'))
            {
                var record = line.Trim();
                if (record.Length == 0) continue;
                if (record[0] != ':' || record.Length < 11 || record.Length % 2 == 0)
                    throw new FormatException($"Invalid Intel-HEX record: {record}");

                var bytes = Convert.FromHexString(record.AsSpan(1));
                if (bytes.Length != bytes[0] + 5 || bytes.Aggregate(0, (sum, b) => sum + b) % 256 != 0)
                    throw new FormatException($"Invalid Intel-HEX record: {record}");

                var offset = (uint)(bytes[1] << 8 | bytes[2]);
                switch (bytes[3])
                {
                    case _dataRecord:
                        for (var i = 0; i < bytes[0]; i++) data[baseAddress + offset + (uint)i] = bytes[4 + i];
                        break;
                    case _extendedSegmentAddressRecord:
                        baseAddress = (uint)(bytes[4] << 8 | bytes[5]) << 4;
                        break;
                    case _extendedLinearAddressRecord:
                        baseAddress = (uint)(bytes[4] << 8 | bytes[5]) << 16;
                        break;
                    case _endOfFileRecord:
                        return ToImage(data);
                }
            }

            return ToImage(data);
        }

        private static byte[] ToImage(SortedDictionary<uint, byte> data)
        {
            if (data.Count == 0) return [];

            var startAddress = data.Keys.First();
            var image = Enumerable.Repeat(_erasedFlashValue, (int)(data.Keys.Last() - startAddress + 1)).ToArray();
            foreach (var (address, value) in data) image[address - startAddress] = value;
            return image;
        }
    }
}
