using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Mercury.Lib.HighLevel.Calibration.IntelHexParser
{
    /// <summary>
    /// Turns a memory image into Intel HEX text and back. Only data (00) and end-of-file (01)
    /// records are known; the image starts at address 0.
    /// </summary>
    public class Serializer
    {
        private const int RecordDataLength = 16;
        private const int MinimumImageLength = 256;

        /// <summary>
        /// When set, a record whose checksum does not match is taken as it stands.
        /// </summary>
        public bool IgnoreChecksumErrors { get; set; }

        /// <summary>
        /// The image from address 0 up to the last data byte, at least 256 bytes; bytes no record
        /// covers are 0x00. Reading stops at the end-of-file record.
        /// </summary>
        public byte[] Deserialize(string hex)
        {
            List<Record> records = new List<Record>();
            int end = MinimumImageLength;
            foreach (string rawLine in hex.Split('\n'))
            {
                string line = rawLine.Trim();
                if (line.Length == 0)
                {
                    continue;
                }

                Record record = Parse(line);
                if (record.Type == 0x01)
                {
                    break;
                }

                records.Add(record);
                end = Math.Max(end, record.Address + record.DataLength);
            }

            byte[] memory = new byte[end];
            foreach (Record record in records)
            {
                Array.Copy(record.Data, 0, memory, record.Address, record.DataLength);
            }

            return memory;
        }

        /// <summary>
        /// Data records of 16 bytes each, then the end-of-file record, one record a line.
        /// </summary>
        public string Serialize(byte[] memory)
        {
            StringBuilder text = new StringBuilder();
            for (int address = 0; address < memory.Length; address += RecordDataLength)
            {
                Record record = new Record();
                record.Type = 0x00;
                record.Address = (UInt16)address;
                record.DataLength = Math.Min(RecordDataLength, memory.Length - address);
                record.Data = new byte[record.DataLength];
                Array.Copy(memory, address, record.Data, 0, record.DataLength);
                text.AppendLine(record.ToString());
            }

            Record endOfFile = new Record();
            endOfFile.Type = 0x01;
            endOfFile.Data = new byte[0];
            text.AppendLine(endOfFile.ToString());
            return text.ToString();
        }

        /// <summary>
        /// One record line: <c>:LLAAAATT</c>, LL data bytes, then the checksum byte.
        /// </summary>
        private Record Parse(string line)
        {
            if (line[0] != ':')
            {
                throw new IntelHexParserException(IntelHexParserException.Kind.MISSING_START_CODE);
            }

            if (line.Length < 11 || line.Length % 2 == 0)
            {
                throw new IntelHexParserException(IntelHexParserException.Kind.INVALID_LINE);
            }

            byte[] bytes = new byte[(line.Length - 1) / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                if (!byte.TryParse(line.Substring(1 + 2 * i, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out bytes[i]))
                {
                    throw new IntelHexParserException(IntelHexParserException.Kind.INVALID_LINE);
                }
            }

            Record record = new Record();
            record.DataLength = bytes[0];
            if (bytes.Length != record.DataLength + 5)
            {
                throw new IntelHexParserException(IntelHexParserException.Kind.INVALID_LINE);
            }

            record.Address = (UInt16)((bytes[1] << 8) | bytes[2]);
            record.Type = bytes[3];
            if (record.Type != 0x00 && record.Type != 0x01)
            {
                throw new IntelHexParserException(IntelHexParserException.Kind.UNSUPPORTED_RECORD_TYPE);
            }

            record.Data = new byte[record.DataLength];
            Array.Copy(bytes, 4, record.Data, 0, record.DataLength);
            if (!IgnoreChecksumErrors && record.Checksum != bytes[bytes.Length - 1])
            {
                throw new IntelHexParserException(IntelHexParserException.Kind.INVALID_CHECKSUM);
            }

            return record;
        }
    }
}
