/*
 * Reads a uint or float from a slice of up to four bytes in a buffer: extractBytes copies the
 * slice in reverse order into a zero-padded four-byte array, and BitConverter decodes that array
 * at offset 0.
 */
using System;

namespace SharedLibs.Conversions
{
    public class BitConverterEx
    {
        public static uint ToUInt32(byte[] ByteArray, int StartIndex, int Length) {
            try {
                return BitConverter.ToUInt32(extractBytes(ByteArray, StartIndex, Length, 4), 0);
            }
            catch (Exception) {
                throw;
            }
        }

        public static float ToSingle(byte[] ByteArray, int StartIndex, int Length) {
            try {
                return BitConverter.ToSingle(extractBytes(ByteArray, StartIndex, Length, 4), 0);
            }
            catch (Exception) {
                throw;
            }
        }

        /// <summary>
        /// The byte at StartIndex lands at index Length-1 and the last byte at index 0. For
        /// example, {0x01, 0x02} with Length 2 gives {0x02, 0x01, 0, 0}, which BitConverter reads
        /// as 258 on a little-endian platform. Length 0 returns all zeros.
        /// </summary>
        static private byte[] extractBytes(byte[] ByteArray, int StartIndex, int Length, int MaxNBytes) {
            byte[] return_value = new byte[MaxNBytes];
            int startIndex = StartIndex;
            int endIndex = StartIndex + Length;

            // make sure length is not too great for byte array
            if (Length < 0 || Length > MaxNBytes) {
                throw new OverflowException("Length is too long. Can't fit in uint type.");
            }

            try {
                int i = Length - 1;
                while ((i >= 0) && (startIndex < endIndex)) {
                    return_value[i--] = ByteArray[startIndex++];
                }
            }
            catch (Exception) {
                throw;
            }

            return return_value;
        }
    }
}
