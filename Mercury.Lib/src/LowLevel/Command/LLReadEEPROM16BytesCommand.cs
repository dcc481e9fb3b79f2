/*
 * Builds a 10-byte ReadEEPROM16Bytes frame: one start-address byte, a fixed 0x10 (16) byte, then
 * the checksum.
 */
namespace Mercury.Lib.LowLevel.Command
{
    public class LLReadEEPROM16BytesCommand : ILLCommand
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
        /// The address is a single unchecked byte, so only starts 0 to 255 can be requested.
        /// </summary>
        public LLReadEEPROM16BytesCommand(byte startAddress)
        {
            CommandBuffer = new byte[10];
            CommandBuffer[0] = 0xAA;
            CommandBuffer[1] = 0xAA;
            CommandBuffer[2] = 0xAA;
            CommandBuffer[3] = 0x55;
            CommandBuffer[4] = CommandByte = LLCommandType.ReadEEPROM16Bytes;
            CommandBuffer[5] = 0x00;
            CommandBuffer[6] = 0x02;
            CommandBuffer[7] = startAddress;
            // This byte is fixed at 0x10 for every instance, and the class offers no way to change
            // it.
            CommandBuffer[8] = 0x10;
            CommandBuffer[9] = (byte)CRCCalc.Calculate(CommandBuffer);
        }
    }
}
