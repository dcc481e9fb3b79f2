using System;

namespace Mercury.Lib.LowLevel.Command
{
    /// <summary>
    /// Command that reads complete pages from flash memory
    /// </summary>
    public class LLReadFRAMBytesCommand : ILLCommand, ILLReadCommand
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
        /// <summary>
        /// Reading address
        /// </summary>
        public int Address { get; protected set; }
        /// <summary>
        /// The number of bytes to read
        /// </summary>
        public int Length { get; protected set; }

        #endregion Public Properties

        /// <summary>
        /// LLReadFlashBytes constructor
        /// </summary>
        /// <param name="commandByte">The command byte detailing what bulk/sector/page/column options to use</param>
        /// <param name="address">The flash address to read (16 bit)</param>
        public LLReadFRAMBytesCommand(byte commandByte, int address) : this(commandByte, SharedLibs.ByteUtilities.GetSingleByteFromInt32(address, 2),
            SharedLibs.ByteUtilities.GetSingleByteFromInt32(address, 1))
        {
        }

        /// <summary>
        /// LLReadFlashBytesCommand constructor
        /// </summary>
        /// <param name="commandByte">The command byte detailing what bulk/sector/page/column options to use</param>
        /// <param name="memAdd0">Low memory address</param>
        public LLReadFRAMBytesCommand(byte commandByte, byte memAdd0) : this(commandByte, 0x00, memAdd0)
        {
        }

        // The CRC calculator
        protected ICRCCalculator CRCCalc = new XORedCRC8Calculator();

        /// <summary>
        /// LLReadFlashBytesCommand constructor
        /// </summary>
        /// <param name="commandByte">The command byte detailing what bulk/sector/page/column options to use</param>
        /// <param name="memAdd1">High memory address</param>
        /// <param name="memAdd0">Low memory address</param>
        public LLReadFRAMBytesCommand(byte commandByte, byte memAdd1, byte memAdd0)
        {
            // Only 0x01 (64 bytes) and 0x04 (8192 bytes) are accepted here; all others throw.
            switch (commandByte)
            {
                case LLCommandType.Read64Bytes: //L8
                    Length = 64;
                    break;
                case LLCommandType.Read8192Bytes: //4G  [for 64 mbit flash memory: numonyx]
                    Length = 8192;
                    break;
                default:
                    throw new ArgumentException($"ERROR: Command byte 0x{commandByte:X2} isn't supported by {GetType().Name}.");
            }

            //Generate command byte buffer
            CommandBuffer = new byte[13];
            CommandBuffer[0] = 0xAA;
            CommandBuffer[1] = 0xAA;
            CommandBuffer[2] = 0xAA;
            CommandBuffer[3] = 0x55;
            // Same 13-byte layout as the flash read frame, so one parser on the device side can
            // handle both.
            CommandBuffer[4] = this.CommandByte = commandByte; //Has 4D? 4 DUMMY ADDRESS BITS -> DON'T USE
            CommandBuffer[5] = 0x00; //length- high
            CommandBuffer[6] = 0x05; //length- low
            // 0x80 in the filler byte sets this frame apart from the flash read frames, which send
            // 0x00 or 0x40 here.
            CommandBuffer[7] = 0x80; //unimportant data fill-in for maintaining consistency or considering 5 byte memory addressing - FOR FRAM THIS IS SET TO 0x80
            CommandBuffer[8] = 0x00; //unimportant data fill-in for maintaining consistency - for FRAM this is 0x00
            CommandBuffer[9] = 0x00; //unimportant data fill-in for maintaining consistency - for FRAM this is 0x00
            // Only a 16-bit address is sent; the int overload drops everything above the low two
            // bytes, so 0x12345 goes out as 23 45.
            CommandBuffer[10] = memAdd1;
            CommandBuffer[11] = memAdd0;
            // The checksum must come after every other byte in the buffer has been written.
            CommandBuffer[12] = (byte)this.CRCCalc.Calculate(CommandBuffer); //no data

            //Collect memory address
            Address = SharedLibs.ByteUtilities.GetInt32FromByte(memAdd1, memAdd0);
        }
    }
}
