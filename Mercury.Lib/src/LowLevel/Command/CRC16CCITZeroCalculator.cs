/*
 * Computes a table-driven 16-bit CRC with polynomial 0x1021, start value 0, bits taken most
 * significant first and no final XOR. Calculate exposes it through ICRCCalculator, widened to
 * uint.
 */
namespace Mercury.Lib.LowLevel.Command
{
    public class CRC16CCITZeroCalculator : ICRCCalculator
    {
        public static ushort ComputeCrc(byte[] data)
        {
            return ComputeCrc(data, 0, data.Length);
        }
        public static ushort ComputeCrc(byte[] data, int startIndex, int length)
        {
            ushort crc = 0x0000;
            // The table is rebuilt on every call. Entry 1 comes out as 0x1021, so the single byte
            // 0x01 yields CRC 0x1021, and length 0 returns 0.
            ushort[] table = new ushort[256];
            for (int i = 0; i < table.Length; ++i)
            {
                ushort partialCrc = 0;
                ushort temp = (ushort)(i << 8);
                for (int j = 0; j < 8; ++j)
                {
                    if (((partialCrc ^ temp) & 0x8000) != 0)
                    {
                        partialCrc = (ushort)((partialCrc << 1) ^ 0x1021);
                    }
                    else
                    {
                        partialCrc = (ushort)(partialCrc << 1);
                    }
                    temp = (ushort)(temp << 1);
                }
                table[i] = partialCrc;
            }
            for (int i = 0; i < length; ++i)
            {
                unchecked
                {
                    // The shift can carry bits past 16, and unchecked lets the cast drop them even
                    // in a checked build.
                    crc = (ushort)((crc << 8) ^ table[((crc >> 8) ^ (0xff & data[i + startIndex]))]);
                }
            }
            return crc;
        }
        public uint Calculate(byte[] data)
        {
            return CRC16CCITZeroCalculator.ComputeCrc(data);
        }
    }

}
