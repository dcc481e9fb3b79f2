/*
 * Builds a fixed 9-byte frame that carries one mode byte under a caller-given command byte and
 * ends with an XOR checksum.
 */
using SharedLibs;

namespace Mercury.Lib.LowLevel.Command
{
    public class LLWriteRTCCalibrationCommand : ILLCommand
    {
        public byte[] CommandBuffer { get; protected set; }

        public byte CommandByte { get; protected set; }     // firmware command byte

        protected ICRCCalculator CRCCalc = new XORedCRC8Calculator();

        public LLWriteRTCCalibrationCommand(byte commandByte, byte mode)
        {
            //indices:     0  1  2  3  4  5 6 7    8
            //CommandBuffer: aa aa aa 55 CC 0 1 mode CC
            CommandBuffer = new byte[9];
            CommandBuffer[0] = 0xaa;
            CommandBuffer[1] = 0xaa;
            CommandBuffer[2] = 0xaa;
            CommandBuffer[3] = 0x55;
            CommandByte = CommandBuffer[4] = commandByte;

            // Length field 0, 1: exactly one payload byte follows.
            CommandBuffer[5] = 0;
            CommandBuffer[6] = 1;

            CommandBuffer[7] = mode;

            // Example: command 0x10 and mode 0x02 give 0x55 ^ 0x10 ^ 0x00 ^ 0x01 ^ 0x02 = 0x46.
            CommandBuffer[CommandBuffer.Length - 1] = (byte)CRCCalc.Calculate(CommandBuffer);
        }
    }
}
