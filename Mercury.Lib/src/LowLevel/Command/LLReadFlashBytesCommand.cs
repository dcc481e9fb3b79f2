using System;

namespace Mercury.Lib.LowLevel.Command
{
    /// <summary>
    /// Command that reads Numonyx flash memory bytes.
    /// </summary>
    public class LLReadFlashBytesCommand : ILLCommand, ILLReadCommand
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

        // The CRC calculator
        protected ICRCCalculator CRCCalc = new XORedCRC8Calculator();

        /// <summary>
        /// LLReadFlashBytes constructor
        /// </summary>
        /// <param name="commandByte">The command byte detailing what bulk/sector/page/column options to use</param>
        /// <param name="block">The block</param>
        /// <param name="page">The page</param>
        /// <param name="column">The column</param>
        public LLReadFlashBytesCommand(byte commandByte, int block, int page, int column)
        {
            //currently only 4G options here are supported
            //for the others, use 3 bytes version below
            if (commandByte == LLCommandType.Read8192Bytes) //4G  option
                Length = 8192;
            else
                throw new ArgumentException($"ERROR: Command byte 0x{commandByte:X2} isn't supported by {GetType().Name}.");

            // Only command byte 0x04 reaches here, so the address always comes from the
            // block/page/column mapping.
            Address = SharedLibs.ByteUtilities.GetNumonyx4GAddress(block, page, column);
            byte memAdd0 = SharedLibs.ByteUtilities.GetSingleByteFromInt32(Address, 4); //Mem address (high)
            byte memAdd1 = SharedLibs.ByteUtilities.GetSingleByteFromInt32(Address, 3); //Mem address (high middle)
            byte memAdd2 = SharedLibs.ByteUtilities.GetSingleByteFromInt32(Address, 2); //Mem address (low middle)
            // Byte position 4 is the most significant, so the four bytes run from high to low,
            // matching the order they occupy in the frame.
            byte memAdd3 = SharedLibs.ByteUtilities.GetSingleByteFromInt32(Address, 1); //Mem address (low) [NOTE: Only lowest nibble retained in command]

            //Generate command byte buffer
            CommandBuffer = new byte[13];
            CommandBuffer[0] = 0xAA;
            CommandBuffer[1] = 0xAA;
            CommandBuffer[2] = 0xAA;
            CommandBuffer[3] = 0x55;
            // The command byte is written to the property and the buffer in one assignment, so the
            // two always agree.
            CommandBuffer[4] = this.CommandByte = commandByte; //Has 4D? 4 DUMMY ADDRESS BITS -> DON'T USE
            CommandBuffer[5] = 0x00; //length- high
            // Payload length 5 counts the filler byte at index 7 plus the four address bytes; the
            // checksum is not counted.
            CommandBuffer[6] = 0x05; //length- low
            // Kept at zero so reads and writes share the same 5-byte address field layout.
            CommandBuffer[7] = 0x00; //unimportant data fill-in for maintaining consistency or considering 5 byte memory addressing
            CommandBuffer[8] = memAdd0;
            CommandBuffer[9] = memAdd1;
            CommandBuffer[10] = memAdd2;
            CommandBuffer[11] = memAdd3;
            // The checksum covers indices 0 to 11 with index 12 still zero; it must stay the last
            // byte set.
            CommandBuffer[12] = (byte)this.CRCCalc.Calculate(CommandBuffer); //no data
        }

        /// <summary>
        /// LLReadFlashBytesCommand constructor
        /// </summary>
        /// <param name="commandByte">The command byte detailing what bulk/sector/page/column options to use</param>
        /// <param name="address">The flash address to read (32 bit)</param>
        public LLReadFlashBytesCommand(byte commandByte, int address) : this(commandByte, SharedLibs.ByteUtilities.GetSingleByteFromInt32(address, 4),
            SharedLibs.ByteUtilities.GetSingleByteFromInt32(address, 3), SharedLibs.ByteUtilities.GetSingleByteFromInt32(address, 2),
            SharedLibs.ByteUtilities.GetSingleByteFromInt32(address, 1))
        {
        }

        /// <summary>
        /// LLReadFlashBytesCommand constructor
        /// </summary>
        /// <param name="commandByte">The command byte detailing what bulk/sector/page/column options to use</param>
        /// <param name="memAdd0">Low memory address</param>
        public LLReadFlashBytesCommand(byte commandByte, byte memAdd0) : this(commandByte, 0x00, 0x00, 0x00, memAdd0)
        {
        }

        /// <summary>
        /// LLReadFlashBytesCommand constructor
        /// </summary>
        /// <param name="commandByte">The command byte detailing what bulk/sector/page/column options to use</param>
        /// <param name="memAdd1">Middle memory address</param>
        /// <param name="memAdd0">Low memory address</param>
        public LLReadFlashBytesCommand(byte commandByte, byte memAdd1, byte memAdd0) : this(commandByte, 0x00, 0x00, memAdd1, memAdd0)
        {
        }

        /// <summary>
        /// LLReadFlashBytesCommand constructor
        /// </summary>
        /// <param name="commandByte">The command byte detailing what bulk/sector/page/column options to use</param>
        /// <param name="memAdd2">High memory address</param>
        /// <param name="memAdd1">Middle memory address</param>
        /// <param name="memAdd0">Low memory address</param>
        public LLReadFlashBytesCommand(byte commandByte, byte memAdd2, byte memAdd1, byte memAdd0) : this(commandByte, 0x00, memAdd2, memAdd1, memAdd0)
        {
        }

        /// <summary>
        /// LLReadFlashBytesCommand constructor
        /// </summary>
        /// <param name="commandByte">The command byte detailing what bulk/sector/page/column options to use</param>
        /// <param name="memAdd3">Highest memory address</param>
        /// <param name="memAdd2">High memory address</param>
        /// <param name="memAdd1">Middle memory address</param>
        /// <param name="memAdd0">Low memory address</param>
        public LLReadFlashBytesCommand(byte commandByte, byte memAdd3, byte memAdd2, byte memAdd1, byte memAdd0)
        {
            // Length is the number of bytes the device is expected to return for each supported
            // command; any other command byte throws before a buffer is allocated.
            switch (commandByte)
            {
                case LLCommandType.Read64Bytes: //L8
                    Length = 64;
                    break;
                case LLCommandType.Read8192Bytes: //4G  [for 64 mbit flash memory: numonyx]
                    Length = 8192;
                    break;
                case LLCommandType.Read1024Bytes: //L32
                    Length = 1024;
                    break;
                case LLCommandType.Read65536Bytes: //L128 [for 4 mbit flash memory: stmicroelectronics]
                    // 65536 does not fit in the 2-byte length field, but Length is not written
                    // into the frame, so the frame is unaffected.
                    Length = 65536;
                    break;
                default:
                    throw new ArgumentException($"ERROR: Command byte 0x{commandByte:X2} isn't supported by {GetType().Name}.");
            }

            //Generate command byte buffer
            CommandBuffer = new byte[13];
            // Same 13-byte frame as the block/page/column constructor: header, command, length 5,
            // filler, 4 address bytes big-endian, checksum.
            CommandBuffer[0] = 0xAA;
            CommandBuffer[1] = 0xAA;
            CommandBuffer[2] = 0xAA;
            CommandBuffer[3] = 0x55;
            CommandBuffer[4] = this.CommandByte = commandByte; //Has 4D? 4 DUMMY ADDRESS BITS -> DON'T USE
            CommandBuffer[5] = 0x00; //length- high
            CommandBuffer[6] = 0x05; //length- low
            CommandBuffer[7] = 0x00; //unimportant data fill-in for maintaining consistency or considering 5 byte memory addressing
            CommandBuffer[8] = memAdd3;
            CommandBuffer[9] = memAdd2;
            CommandBuffer[10] = memAdd1;
            CommandBuffer[11] = memAdd0;
            // The checksum is computed after all address bytes are placed and before Address is
            // set; Address is not part of the frame.
            CommandBuffer[12] = (byte)this.CRCCalc.Calculate(CommandBuffer); //no data

            //Collect memory address
            Address = SharedLibs.ByteUtilities.GetInt32FromByte(memAdd3, memAdd2, memAdd1, memAdd0);
        }
    }
}
