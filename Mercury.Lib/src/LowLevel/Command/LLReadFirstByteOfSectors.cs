using SharedLibs;
using static SharedLibs.ByteUtilities;

namespace Mercury.Lib.LowLevel.Command
{
    /// <summary>
    /// Command that reads destination of sectors passed hardcoded search data
    /// </summary>
    public class LLReadFirstByteOfSectors : ILLCommand
    {

        #region Public Properties

        /// <summary>
        /// Command structure command
        /// </summary>
        public byte[] CommandBuffer { get; protected set; }
        /// <summary>
        /// Base command byte
        /// </summary>
        public byte CommandByte { get; protected set; } = LLCommandType.ReadFirstByteOfSectors;

        /// <summary>
        /// Search ID
        /// </summary>
        public uint SectorID { get; protected set; }

        /// <summary>
        /// Number of sectors to search for
        /// </summary>
        public uint NumOfSectors { get; protected set; }

        #endregion Public Properties

        // The CRC calculator
        protected ICRCCalculator CRCCalc = new XORedCRC8Calculator();

        /// <summary>
        /// LLReadByte constructor
        /// </summary>
        /// <param name="sectorID">search ID</param>
        /// <param name="numOfSectors">Number of sectors to search for</param>
        public LLReadFirstByteOfSectors(uint sectorID,uint numOfSectors)
        {
            // Frame layout: 4 sync bytes (AA AA AA 55), command byte, 2-byte big-endian payload
            // length, 8 payload bytes, then one checksum byte, for 16 bytes in all.
            CommandBuffer = new byte[16];
            CommandBuffer[0] = 0xAA;
            CommandBuffer[1] = 0xAA;
            CommandBuffer[2] = 0xAA;
            CommandBuffer[3] = 0x55;
            CommandBuffer[4] = CommandByte;
            CommandBuffer[5] = 0x00; //length- high
            // Payload is 8 bytes: 4 bytes of sectorID followed by 4 bytes of numOfSectors.
            CommandBuffer[6] = 0x08; //length- low

            // Position 4 is taken as the most significant byte, so sectorID 0x00010203 goes out as
            // 00 01 02 03.
            CommandBuffer[7] = GetSingleByteFromUInt32(sectorID, 4); //search id- high byte
            CommandBuffer[8] = GetSingleByteFromUInt32(sectorID, 3); //search id (Mid)
            CommandBuffer[9] = GetSingleByteFromUInt32(sectorID, 2); //search id (Mid)
            CommandBuffer[10] = GetSingleByteFromUInt32(sectorID, 1); //search id - low

            CommandBuffer[11] = GetSingleByteFromUInt32(numOfSectors, 4); //num of sectors - high byte
            CommandBuffer[12] = GetSingleByteFromUInt32(numOfSectors, 3); //num of sectors (Mid)
            CommandBuffer[13] = GetSingleByteFromUInt32(numOfSectors, 2); //num of sectors (Mid)
            CommandBuffer[14] = GetSingleByteFromUInt32(numOfSectors, 1); //num of sectors - low
            // The checksum is computed over the whole buffer while this last slot is still zero,
            // so it must be the final write; changing any earlier byte afterwards leaves it stale.
            CommandBuffer[15] = (byte)CRCCalc.Calculate(CommandBuffer); //no data

            // Set the search id and number of sectors properties
            this.SectorID = sectorID;
            // The properties are set only after the frame is built; they echo the arguments and
            // are not read back from the buffer.
            this.NumOfSectors = numOfSectors;


        }

    }
}
