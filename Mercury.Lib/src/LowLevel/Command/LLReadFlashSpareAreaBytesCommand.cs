namespace Mercury.Lib.LowLevel.Command
{
    /// <summary>
    /// Command that reads Numonyx flash memory spare area bytes.
    /// </summary>
    public class LLReadFlashSpareAreaBytesCommand : ILLCommand
    {
        #region Public Properties

        /// <summary>
        /// Command structure command
        /// </summary>
        public byte[] CommandBuffer { get; protected set; }

        /// <summary>
        /// Base command byte
        /// </summary>
        public byte CommandByte { get; protected set; }

        #endregion Public Properties

        // The CRC calculator
        protected ICRCCalculator CRCCalc = new XORedCRC8Calculator();

        /// <summary>
        /// LLReadSpareArea constructor
        /// </summary>
        /// <param name="block">The block (bulk)</param>
        public LLReadFlashSpareAreaBytesCommand(int block)
        {
            // Only the top two bytes of the spare-area address are sent; the two low address bytes
            // are always zero in this frame.
            int address = SharedLibs.ByteUtilities.GetNumonyx4GSpareAreaAddress(block);
            byte memAdd0 = SharedLibs.ByteUtilities.GetSingleByteFromInt32(address, 4); //Mem address (high)
            byte memAdd1 = SharedLibs.ByteUtilities.GetSingleByteFromInt32(address, 3); //Mem address (middle)

            //Generate command byte buffer
            CommandBuffer = new byte[13];
            CommandBuffer[0] = 0xAA;
            CommandBuffer[1] = 0xAA;
            CommandBuffer[2] = 0xAA;
            CommandBuffer[3] = 0x55;
            //64M flash
            CommandBuffer[4] = this.CommandByte = 0x01; //Bulk erase - 4 dummy address bits ARE NOT USED but need to be provided in command
            CommandBuffer[5] = 0x00; //length- high
            CommandBuffer[6] = 0x05; //length- low
            // Unlike the plain flash read, which sends 0x00 here, this frame sends 0x40 in the
            // filler position; the device sees a different frame if it is changed.
            CommandBuffer[7] = 0x40; //unimportant!!! data fill-in for maintaining consistency or considering 5 byte memory addressing
            CommandBuffer[8] = memAdd0;
            CommandBuffer[9] = memAdd1;
            CommandBuffer[10] = 0x00;
            CommandBuffer[11] = 0x00;
            // The checksum is computed last, over all 12 preceding bytes.
            CommandBuffer[12] = (byte)this.CRCCalc.Calculate(CommandBuffer); //no data
        }
    }
}
