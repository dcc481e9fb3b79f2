/*
 * Builds the fixed 13-byte frame for single-byte smart-sensor commands: header, command byte, a
 * length of 4, four argument bytes and a two-byte CRC from CRC16CCITZeroCalculator.ComputeCrc.
 * Only six command bytes are accepted; the calibration write has its own frame in
 * SSLLWriteCalibration.
 */
using System;
using SharedLibs;

namespace Mercury.Lib.LowLevel.Command.SmartSensor
{
    public class SSLLCommand : ILLCommand
    {
        public byte[] CommandBuffer { get; protected set; }

        public byte CommandByte { get; protected set; }
        protected ICRCCalculator CRCCalc = new CRC16CCITZeroCalculator();

        // support single-byte commands aa aa aa 55 CC 0 4 0 0 0 0 CC CC only so far
        public SSLLCommand(byte commandByte)
        {
            // This set is narrower than SSLLCommandType.IsSupportedCommand, so Bootload,
            // WriteSerialNumber and WriteCalibration are rejected here with ArgumentException.
            switch (commandByte)
            {
                case Command.SmartSensor.SSLLCommandType.NullResponse:
                case Command.SmartSensor.SSLLCommandType.GetSampleCoilForce:
                case Command.SmartSensor.SSLLCommandType.GetSampleCounts:
                case Command.SmartSensor.SSLLCommandType.GetToolID:
                case Command.SmartSensor.SSLLCommandType.ReadSerialNumber:
                case Command.SmartSensor.SSLLCommandType.ReadCalibration:
                    break;

                default:
                    throw new ArgumentException(
                                string.Format("ERROR: Command byte 0x{0:X2} isn't supported by {1}.",
                                    commandByte, GetType().Name));
            }

            CommandBuffer = new byte[13];

            CommandBuffer[0] = 0xaa;
            CommandBuffer[1] = 0xaa;
            CommandBuffer[2] = 0xaa;
            CommandBuffer[3] = 0x55;
            CommandBuffer[4] = CommandByte = commandByte;
            CommandBuffer[5] = 0;
            CommandBuffer[6] = 4;

            CommandBuffer[7] = 0;
            CommandBuffer[8] = 0;
            CommandBuffer[9] = 0;

            // The last argument byte is 1 only for GetSampleCoilForce and 0 for the other five
            // commands, so the three argument bytes before it are always zero.
            if (commandByte == Command.SmartSensor.SSLLCommandType.GetSampleCoilForce)
                CommandBuffer[10] = 1;
            else
                CommandBuffer[10] = 0;

            // Passes start 4 and 7 bytes, covering the command byte through index 10 but not the
            // header; the result is then split across indices 11 and 12.
            ushort crc = CRC16CCITZeroCalculator.ComputeCrc(CommandBuffer, 4, 7);
            CommandBuffer[11] = ByteUtilities.GetSingleByteFromInt32(crc, 2);
            CommandBuffer[12] = ByteUtilities.GetSingleByteFromInt32(crc, 1);
        }
    }
}
