using System;
using SharedLibs;

namespace Mercury.Lib.LowLevel.Command.SmartSensor
{
    /// <summary>
    /// Smart sensor calibration write: command 0x95, 2-byte length, 256 data bytes, 16-bit CRC.
    /// </summary>
    public class SSLLWriteCalibration : ILLCommand
    {
        public byte[] CommandBuffer { get; protected set; }

        public byte CommandByte { get; protected set; }
        protected ICRCCalculator CRCCalc = new CRC16CCITZeroCalculator();

        public SSLLWriteCalibration(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException("ERROR: Melnozo't be null.");

            // Exactly 256 bytes are required, so the length field is always 01 00.
            if (data.Length != 256)
                throw new ArgumentOutOfRangeException("ERROR: Calibration data must be 256 bytes.");

            int dataLen = data.Length;

            // indices:
            //   0  1  2  3  4  5  6  7  8  9 10 ... n n+1
            //  aa aa aa 55 CC LL LL d0 d1 d2 d3 ... cc cc   (cc = crc, LL =  total number of bytes d0 to d255)
            CommandBuffer = new byte[9 + dataLen];

            CommandBuffer[0] = 0xaa;
            CommandBuffer[1] = 0xaa;
            CommandBuffer[2] = 0xaa;
            CommandBuffer[3] = 0x55;
            CommandBuffer[4] = CommandByte = SSLLCommandType.WriteCalibration;

            CommandBuffer[5] = ByteUtilities.GetSingleByteFromInt32(dataLen, 2);
            CommandBuffer[6] = ByteUtilities.GetSingleByteFromInt32(dataLen, 1);

            Array.Copy(data, 0, CommandBuffer, 7, dataLen);

            //command byte, length and data go into the crc calculator
            UInt16 crc = CRC16CCITZeroCalculator.ComputeCrc(CommandBuffer, 4, dataLen + 3);
            CommandBuffer[CommandBuffer.Length - 2] = ByteUtilities.GetSingleByteFromInt32(crc, 2);
            CommandBuffer[CommandBuffer.Length - 1] = ByteUtilities.GetSingleByteFromInt32(crc, 1);
        }
    }
}
