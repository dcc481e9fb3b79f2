/*
 * Static helpers for byte-level data: they split integers into bytes and build them back from
 * bytes given most-significant first, and they pack block, page and column numbers into flash
 * addresses. They also fill, test and join byte arrays, and move ASCII text in and out of
 * fixed-length fields. Other helpers format bytes as hex, turn byte pairs into ushort values in
 * either byte order, and read or write 24-bit values. Every member is stateless.
 */
using System;
using System.Text;

namespace SharedLibs
{
    public static class ByteUtilities
    {
        #region Create Integer/UInteger From Bytes

        /// <summary>
        /// Position 1 is the least significant byte, so 0x12345678 with pos 2 gives shift 8, mask
        /// 0xFF00 and result 0x56. At pos 4 the mask and the masked value are negative ints, but
        /// the cast keeps only the low eight bits.
        /// </summary>
        public static byte GetSingleByteFromInt32(int value, int pos)
        {
            if (pos < 1 || pos > 4)
            {
                throw new ArgumentException("ERROR: pos must be between 1 and 4.");
            }

            int mask = 0xFF;
            int shiftBits = (pos - 1) * 8;

            mask <<= shiftBits;

            return (byte)((value & mask) >> shiftBits);
        }

        public static byte GetSingleByteFromUInt32(uint value, int pos)
        {
            if (pos < 1 || pos > 4)
            {
                throw new ArgumentException("ERROR: pos must be between 1 and 4.");
            }

            // BitConverter uses the machine's byte order, so pos 1 is the least significant byte
            // only on a little-endian machine.
            return BitConverter.GetBytes(value)[pos - 1];
        }

        public static int GetInt32FromByte(byte byte2, byte byte1)
        {
            return GetInt32FromByte(0x00, 0x00, byte2, byte1);
        }

        public static int GetInt32FromByte(byte byte3, byte byte2, byte byte1)
        {
            return GetInt32FromByte(0x00, byte3, byte2, byte1);
        }

        /// <summary>
        /// Arguments run from most to least significant, so (0x12, 0x34, 0x56, 0x78) gives
        /// 0x12345678. A byte4 of 0x80 or more gives a negative result.
        /// </summary>
        public static int GetInt32FromByte(byte byte4, byte byte3, byte byte2, byte byte1)
        {
            return (byte4 << 24) + (byte3 << 16) + (byte2 << 8) + byte1;
        }

        public static uint GetUInt32FromByte(byte byte2, byte byte1)
        {
            return GetUInt32FromByte(0x00, 0x00, byte2, byte1);
        }

        public static uint GetUInt32FromByte(byte byte3, byte byte2, byte byte1)
        {
            return GetUInt32FromByte(0x00, byte3, byte2, byte1);
        }

        public static uint GetUInt32FromByte(byte byte4, byte byte3, byte byte2, byte byte1)
        {
            // For a byte4 of 0x80 or more the int sum wraps in the default unchecked context, and
            // the cast to uint restores the full bit pattern.
            return (uint)(byte4 * 16777216 + byte3 * 65536 + byte2 * 256 + byte1);
        }

        #endregion

        #region Numonyx Address

        /// <summary>
        /// Get the start address of a 128-page block (18 bits, 512 bytes spare area)
        /// </summary>
        public static int GetNumonyx4GAddress(int block, int page, int column)
        {
            // For in-range inputs this equals (block << 18) | (page << 12) | column: block bits
            // 11..0 go to address bits 29..18, page bits 5..0 to bits 17..12, and column bits
            // 10..0 to bits 10..0. Bit 11 stays zero and higher input bits are masked off. For
            // example, block 2, page 3, column 5 gives byte3 0x08, byte2 0x30, byte1 0x05, so
            // 0x00083005.
            byte byte4 = (byte)((block & 0x0FC0) >> 6);
                /* 0000 1111 1100 0000 */
            byte byte3 = (byte)(((block & 0x003F) << 2) | ((page & 0x0030) >> 4));
                /* 0000 0000 0011 1111 */
                /* 0000 0000 0011 0000 */
            byte byte2 = (byte)(((column & 0x0700) >> 8) | ((page & 0x000F) << 4));
                /* 0000 0111 0000 0000 */
                /* 0000 0000 0000 1111 */
            byte byte1 = (byte)(column & 0x00FF);
                /* 0000 0000 1111 1111 */

            return 0 + (byte4 << 24) + (byte3 << 16) + (byte2 << 8) + byte1;
        }

        /// <summary>
        /// Get the start address of a 128-page block's spare (18 bits, 512 bytes spare area)
        /// </summary>
        public static int GetNumonyx4GSpareAreaAddress(int block)
        {
            // Places the block the same way as GetNumonyx4GAddress with page and column zero, so
            // block 1 gives 0x00040000.
            byte byte4 = (byte)((block & 0x0FC0) >> 6);
                /* 0000 1111 1100 0000 */
            byte byte3 = (byte)((block & 0x003F) << 2);
                /* 0000 0000 0011 1111 */

            return 0 + (byte4 << 24) + (byte3 << 16);
        }

        #endregion

        #region Manipulate Byte Arrays

        /// <summary>
        /// Create a byte array of the specified length filled with the specified value
        /// </summary>
        public static byte[] CreateByteArray(int length, byte fillWith)
        {
            byte[] result = new byte[length];

            // A negative length makes the array allocation throw before this loop runs.
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = fillWith;
            }

            return result;
        }

        /// <summary>
        /// Create a 0x00 byte array from the specified length
        /// </summary>
        public static byte[] Create0x00ByteArray(int length)
        {
            return CreateByteArray(length, 0x00);
        }

        /// <summary>
        /// Create a 0xFF byte array from the specified length
        /// </summary>
        public static byte[] Create0xFFByteArray(int length)
        {
            return CreateByteArray(length, 0xFF);
        }

        /// <summary>
        /// Fill buffer with specified value starting at index 0
        /// </summary>
        public static void FillByteArray(byte[] buffer, byte fillWith)
        {
            // A null buffer is ignored rather than rejected, as in the other FillByteArray
            // overloads.
            if (buffer != null)
            {
                FillByteArray(buffer, 0, buffer.Length, fillWith);
            }
        }

        /// <summary>
        /// Fill buffer with specified value starting at specified index
        /// </summary>
        public static void FillByteArray(byte[] buffer, int startIndex, byte fillWith)
        {
            if (buffer != null)
            {
                // The length runs to the end of the array; a startIndex past the end gives a
                // negative length, so nothing is written.
                FillByteArray(buffer, startIndex, buffer.Length - startIndex, fillWith);
            }
        }

        /// <summary>
        /// Fill buffer with specified value starting at specified index and ending based on the specified length
        /// </summary>
        public static void FillByteArray(byte[] buffer, int startIndex, int length, byte fillWith)
        {
            if (buffer != null)
            {
                // The range is clipped at the end of the array, so a length that is too long
                // writes only up to the last element; a negative startIndex throws
                // IndexOutOfRangeException.
                for (int i = startIndex; i < buffer.Length && i < (startIndex + length); i++)
                {
                    buffer[i] = fillWith;
                }
            }
        }

        /// <summary>
        /// Set byte array to 0x00
        /// </summary>
        public static void ClearByteArray(byte[] buffer)
        {
            FillByteArray(buffer, 0x00);
        }

        /// <summary>
        /// Set byte array to 0xFF
        /// </summary>
        public static void SetByteArray(byte[] buffer)
        {
            FillByteArray(buffer, 0xFF);
        }

        /// <summary>
        /// Checks if specified buffer contains 0x00 bytes starting at startIndex for the specified length.
        /// </summary>
        public static bool Is0x00Bytes(byte[] buffer, int startIndex, int length)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("ERROR: buffer can't be null.");
            }

            // The range is clipped at the end of the buffer, so a zero length, or a range that
            // lies wholly past the end, returns true.
            for (int i = startIndex; i < (startIndex + length) && i < buffer.Length; i++)
            {
                if (buffer[i] != 0x00) { return false; }
            }

            return true;
        }

        /// <summary>
        /// Checks if specified buffer contains 0xFF bytes starting at startIndex for the specified length.
        /// </summary>
        public static bool Is0xFFBytes(byte[] buffer, int startIndex, int length)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("ERROR: buffer can't be null.");
            }

            for (int i = startIndex; i < (startIndex + length) && i < buffer.Length; i++)
            {
                if (buffer[i] != 0xFF) { return false; }
            }

            return true;
        }

        /// <summary>
        /// Join the byte arrays into a single byte array
        /// </summary>
        public static byte[] FlattenByteArray(byte[][] buffer)
        {
            int totalBytes = 0;

            // The first pass sizes the result and the second copies in order, so {1, 2} and {3}
            // give {1, 2, 3}. A null inner array throws.
            foreach (byte[] b in buffer)
            {
                totalBytes += b.Length;
            }

            byte[] bufferBytes = new byte[totalBytes];
            int bufferIndex = 0;

            foreach (byte[] b in buffer)
            {
                Array.Copy(b, 0, bufferBytes, bufferIndex, b.Length);
                bufferIndex += b.Length;
            }

            return bufferBytes;
        }

        /// <summary>
        /// Gets a string from the byte array starting from startIndex for the specified length.
        /// </summary>
        public static string GetString(byte[] buffer, int startIndex, int length)
        {
            if (buffer == null)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();

            for (int i = startIndex; i < (startIndex + length) && i < buffer.Length; i++)
            {
                // Reading stops at the first byte outside printable ASCII 0x01 to 0x7E, so a zero
                // terminator ends the text: "AB", 0x00, "C" returns "AB".
                if (buffer[i] < (byte)0x01 || buffer[i] > (byte)0x7E)
                {
                    break;
                }

                sb.Append((char)buffer[i]);
            }

            return sb.ToString();
        }

        public static void SetString(ref byte[] buffer, int startIndex, int length, string value)
        {
            // Each char keeps only its low eight bits. No terminator or padding is written, and a
            // field that runs past the buffer throws IndexOutOfRangeException.
            for (int i = 0; i < length && i < value.Length; i++)
            {
                buffer[i + startIndex] = (byte)value[i];
            }
        }

        /// <summary>
        /// Print bytes as hex values
        /// </summary>
        public static void PrintBytes(byte[] buffer)
        {
            for (int i = 0; i < buffer.Length; i++)
            {
                // Sixteen bytes go on each line, and each line is prefixed by its offset in four
                // hex digits, so the second line starts "0x0010: ".
                if (i % 16 == 0)
                {
                    if (i != 0) { Console.WriteLine(); }
                    Console.Write("0x{0:X4}: ", i);
                }

                Console.Write("{0:X2} ", buffer[i]);
            }

            Console.WriteLine();
        }

        public static string ConvertByteArrayToString(byte[] buffer)
        {
            if (buffer == null)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();

            foreach (Byte b in buffer)
            {
                // Each byte becomes two uppercase hex digits and a space, so {0x0A, 0xFF} gives
                // "0A FF " with a trailing space.
                sb.AppendFormat("{0:X2} ", b);
            }

            return sb.ToString();
        }

        public static byte[] ConvertStringToByteArray(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                throw new ArgumentException("ERROR: string can't be null or empty.");
            }

            // The length is the string's own length, so the result has no zero padding.
            return ConvertStringToByteArray(s, s.Length);
        }

        public static byte[] ConvertStringToByteArray(string s, int maxLength)
        {
            // The result is always maxLength bytes: shorter strings are padded with 0x00 and
            // longer ones are cut off, and each char keeps only its low eight bits.
            byte[] bytes = Create0x00ByteArray(maxLength);

            for (int i = 0; i < s.Length && i < maxLength; i++)
            {
                bytes[i] = (byte)s[i];
            }

            return bytes;
        }

        public static ushort[] convertBytesToUintArray(byte[] bytes)
        {
            // Bytes are taken in pairs, so odd-length input throws IndexOutOfRangeException when
            // the last pair is read.
            ushort[] result = new ushort[bytes.Length/2];
            int id = 0;
            for (int i = 0; i < bytes.Length; i+=2)
            {
                // BitConverter reads the pair in machine order, so on little-endian hardware the
                // first byte is the low byte: {0x12, 0x34} gives 0x3412.
                result[id] = BitConverter.ToUInt16(new byte[]{
                    bytes[i],
                    bytes[i + 1]
                }, 0);
                id++;
            }
            return result;
        }

        public static ushort[] convertBytesToUintArrayReverse(byte[] bytes)
        {
            ushort[] result = new ushort[bytes.Length / 2];
            int id = 0;
            for (int i = 0; i < bytes.Length; i+=2)
            {
                // The pair is swapped before conversion, so on little-endian hardware the first
                // byte is the high byte: {0x12, 0x34} gives 0x1234.
                result[id] = BitConverter.ToUInt16(new byte[]{
                    bytes[i + 1],
                    bytes[i]
                }, 0);
                id++;
            }
            return result;
        }

        public static byte[] reverseModBusBytes(byte[] mbytes)
        {
            System.Collections.Generic.List<byte> fixeds = new System.Collections.Generic.List<byte>();
            // Swaps each adjacent pair, so {1, 2, 3, 4} gives {2, 1, 4, 3}; odd-length input
            // throws on the last pair.
            for (int i = 0; i < mbytes.Length; i+=2)
            {
                fixeds.AddRange(new byte[] { 
                    mbytes[i+1], 
                    mbytes[i] 
                });
            }
            return fixeds.ToArray();
        }

        internal static byte[] reverseBytes(byte[] tmp)
        {
            return tmp;
        }

        public static uint Bit24ToInt32(byte[] byteArray)
        {
            // The first byte is the most significant, so {0x12, 0x34, 0x56} gives 0x123456.
            int result = ((0xff & byteArray[0]) << 16) |
                         ((0xff & byteArray[1]) << 8) |
                         (0xff & byteArray[2]);

            // Bit 23 is the sign bit: it is copied into the top byte, so {0xFF, 0xFF, 0xFE} gives
            // -2, returned as 0xFFFFFFFE.
            if ((result & 0x00800000) > 0) result |= unchecked((int)0xFF000000); else result &= 0x00FFFFFF;

            return (uint)result;
        }

        public static byte[] uintToBit24Uint(uint value)
        {
            byte[] result = new byte[3];
            // Writes least significant first, which is the reverse of the order Bit24ToInt32
            // reads; 0x123456 gives {0x56, 0x34, 0x12}, and bits above 23 are dropped.
            result[0] = (byte)(value & 0xFF);
            result[1] = (byte)(value >> 8);
            result[2] = (byte)(value >> 16);

            return result;
        }

        #endregion
    }
}
