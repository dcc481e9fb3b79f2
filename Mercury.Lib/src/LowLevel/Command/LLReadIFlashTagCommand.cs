namespace Mercury.Lib.LowLevel.Command
{
    /// <summary>
    /// Command that reads and IFlash tag by the ID!!!
    /// </summary>
    public class LLReadIFlashTagCommand : ILLCommand
    {
        #region Public Properties

        /// <summary>
        /// Command structure command
        /// </summary>
        public byte[] CommandBuffer { get; protected set; }
        /// <summary>
        /// Base command byte
        /// </summary>
        public byte CommandByte { get; protected set; } = LLCommandType.ReadTag;

        /// <summary>
        /// IFlashTagID
        /// </summary>
        public ushort Tag { get; protected set; }

        #endregion Public Properties

        // The CRC calculator
        protected ICRCCalculator CRCCalc = new XORedCRC8Calculator();

        /// <summary>
        /// LLReadIFlashTagCommand constructor
        /// </summary>
        /// <param name="tagID">The IFlash tag ID to read</param>
        public LLReadIFlashTagCommand(ushort tagID)
        {
            // Frame of 10 bytes: header, command 0x99, length 2, the tag ID big-endian, then the
            // checksum.
            CommandBuffer = new byte[10];
            CommandBuffer[0] = 0xAA;
            CommandBuffer[1] = 0xAA;
            CommandBuffer[2] = 0xAA;
            CommandBuffer[3] = 0x55;
            CommandBuffer[4] =  this.CommandByte;
            CommandBuffer[5] = 0x00; //length- high
            CommandBuffer[6] = 0x02; //length- low
            // A ushort widened to int, so byte positions 2 and 1 hold the whole tag; for example,
            // tag 300 goes out as 01 2C.
            CommandBuffer[7] = SharedLibs.ByteUtilities.GetSingleByteFromInt32(tagID, 2);
            CommandBuffer[8] = SharedLibs.ByteUtilities.GetSingleByteFromInt32(tagID, 1);
            // The checksum is taken over indices 0 to 8 while index 9 is still zero.
            CommandBuffer[9] = (byte)this.CRCCalc.Calculate(CommandBuffer);

            this.Tag = tagID;
        }


    }
}
