/*
 * Builds a 12-byte ReadEEPROM4096Bytes frame with no inputs: count 0x00 0x04, four constant
 * payload bytes and the checksum.
 */
namespace Mercury.Lib.LowLevel.Command
{
    public class LLReadEEPROM4096BytesCommand : ILLCommand
    {
        #region Protected Data Members

        protected ICRCCalculator CRCCalc = new XORedCRC8Calculator();

        #endregion Protected Data Members

        #region Public Data Members

        public byte[] CommandBuffer
        {
            get;
            protected set;
        }

        public byte CommandByte
        {
            get;
            protected set;
        }

        #endregion Public Data Members

        /// <summary>
        /// Every byte except the checksum is fixed. The checksum is computed over those bytes while
        /// index 11 is still zero.
        /// </summary>
        public LLReadEEPROM4096BytesCommand()
        {
            CommandBuffer = new byte[12];
            CommandBuffer[0] = 0xAA;
            CommandBuffer[1] = 0xAA;
            CommandBuffer[2] = 0xAA;
            CommandBuffer[3] = 0x55;
            CommandBuffer[4] = CommandByte = LLCommandType.ReadEEPROM4096Bytes;
            CommandBuffer[5] = 0x00;
            // 0x04 matches the four payload bytes at indices 7 to 10.
            CommandBuffer[6] = 0x04;
            CommandBuffer[7] = 0x03;
            CommandBuffer[8] = 0x01;
            CommandBuffer[9] = 0x00;
            CommandBuffer[10] = 0x00;
            CommandBuffer[11] = (byte)CRCCalc.Calculate(CommandBuffer);
        }
    }
}
