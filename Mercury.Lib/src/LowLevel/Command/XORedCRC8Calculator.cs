/*
 * Computes a one-byte XOR check value over a frame, starting at index 3 and stopping before the
 * last byte, so that the result can be stored in that last byte.
 */
using System;

namespace Mercury.Lib.LowLevel.Command
{
    public class XORedCRC8Calculator : ICRCCalculator
    {
        #region ICRCCalculator interface implementation

        public uint Calculate(byte[] buffer)
        {
            if (buffer == null)
                throw new ArgumentNullException("ERROR: Buffer can't be null.");

            uint crc = 0;

            int length = buffer.Length;
            // Buffers of three bytes or fewer return 0.
            if (length > 3) crc = buffer[3];
            for (int i = 4; i < length - 1; i++)
                crc ^= buffer[i];

            return crc;
        }
        #endregion
    }
}
