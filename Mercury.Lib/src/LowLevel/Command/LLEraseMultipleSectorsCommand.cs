/*
 * Builds a 13-byte EraseSector frame with a five-byte payload: two sector bytes, two zero bytes
 * and the sector count, then the checksum. The int constructor splits a sector number into two
 * bytes and forwards to the byte constructor.
 */
using SharedLibs;

namespace Mercury.Lib.LowLevel.Command
{
    public class LLEraseMultipleSectorsCommand : ILLCommand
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

        public LLEraseMultipleSectorsCommand(byte sector2, byte sector1, byte numOfSectors)
        {
            CommandBuffer = new byte[13];
            CommandBuffer[0] = 0xAA;
            CommandBuffer[1] = 0xAA;
            CommandBuffer[2] = 0xAA;
            CommandBuffer[3] = 0x55;
            CommandBuffer[4] = CommandByte = LLCommandType.EraseSector;
            CommandBuffer[5] = 0x00;
            // 0x05 matches the five payload bytes at indices 7 to 11.
            CommandBuffer[6] = 0x05;
            CommandBuffer[7] = sector2;
            CommandBuffer[8] = sector1;
            CommandBuffer[9] = 0x00;
            CommandBuffer[10] = 0x00;
            // numOfSectors has no range check, so 0 goes into the frame unchanged.
            CommandBuffer[11] = numOfSectors;
            CommandBuffer[12] = (byte)CRCCalc.Calculate(CommandBuffer);
        }

        /// <summary>
        /// Only the bytes ByteUtilities.GetSingleByteFromInt32 picks at positions 2 and 1 reach the
        /// frame.
        /// </summary>
        public LLEraseMultipleSectorsCommand(int memSector, byte numOfSectors)
            : this(ByteUtilities.GetSingleByteFromInt32(memSector, 2),
                   ByteUtilities.GetSingleByteFromInt32(memSector, 1),
                   numOfSectors)
        {
        }
    }
}
