/*
 * Computes the ZigBee API checksum: it sums the bytes from index 3 up to the byte before the last,
 * wraps the sum to 8 bits and subtracts it from 255.
 */
using System;

namespace Mercury.Lib.LowLevel.Command.ZigBee
{
    public class ZBCRCCalculator : ICRCCalculator
    {
        #region ICRCCalculator Members

        public uint Calculate(byte[] buffer)
        {
            if (buffer == null)
                throw new ArgumentNullException("ERROR: Buffer can't be null.");

            byte sum = 0;

            // Example: bytes summing to 0x1F4 leave 0xF4, giving 0x0B.
            for (int i = 3, length = buffer.Length; i < length - 1; i++)
                sum += buffer[i];

            // max 255-sum
            return (byte)(255 - sum);
        }
        #endregion
    }
}
