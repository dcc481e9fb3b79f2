/*
 * Builds a 12-byte EraseSector frame whose four-byte payload holds two sector bytes followed by
 * two zero bytes. It differs from LLEraseSectorCommand only by the extra leading sector byte. That
 * byte lengthens the payload from 3 to 4 and moves the checksum to index 11.
 */
namespace Mercury.Lib.LowLevel.Command
{
    public class LLEraseSector4ByteAddressingCommand : ILLCommand
    {
        #region Protected Data Members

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

        public LLEraseSector4ByteAddressingCommand(byte sector2, byte sector)
        {
            CommandBuffer = new byte[12];
            CommandBuffer[0] = 0xAA;
            CommandBuffer[1] = 0xAA;
            CommandBuffer[2] = 0xAA;
            CommandBuffer[3] = 0x55;
            CommandBuffer[4] = CommandByte = LLCommandType.EraseSector;
            CommandBuffer[5] = 0x00;
            // 0x04 matches the payload at indices 7 to 10.
            CommandBuffer[6] = 0x04;
            CommandBuffer[7] = sector2;
            CommandBuffer[8] = sector;
            CommandBuffer[9] = 0x00;
            CommandBuffer[10] = 0x00;
            CommandBuffer[11] = (byte)CRCCalc.Calculate(CommandBuffer);
        }
    }
}
