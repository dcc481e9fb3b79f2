/*
 * Builds an 11-byte EraseSector frame with one sector byte and two zero bytes as payload, checksum
 * last. LLEraseSector0Command derives from it to fix the sector at 0.
 */
namespace Mercury.Lib.LowLevel.Command
{
    public class LLEraseSectorCommand : ILLCommand
    {
        #region Protected Data Members

        /// <summary>
        /// The checksum is written inside this constructor. A subclass that replaces CRCCalc in its
        /// own constructor does so after the byte is stored.
        /// </summary>
        protected ICRCCalculator CRCCalc = new XORedCRC8Calculator();

        #endregion Protected Data Members

        #region Public Properties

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

        #endregion Public Properties

        public LLEraseSectorCommand(byte sector)
        {
            CommandBuffer = new byte[11];
            CommandBuffer[0] = 0xAA;
            CommandBuffer[1] = 0xAA;
            CommandBuffer[2] = 0xAA;
            CommandBuffer[3] = 0x55;
            CommandBuffer[4] = CommandByte = LLCommandType.EraseSector;
            CommandBuffer[5] = 0x00;
            CommandBuffer[6] = 0x03;
            CommandBuffer[7] = sector;
            CommandBuffer[8] = 0x00;
            CommandBuffer[9] = 0x00;
            CommandBuffer[10] = (byte)CRCCalc.Calculate(CommandBuffer);
        }
    }
}
