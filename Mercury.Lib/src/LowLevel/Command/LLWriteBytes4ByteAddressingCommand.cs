using System;

namespace Mercury.Lib.LowLevel.Command
{
    /// <summary>
    /// Command that writes flash memory bytes.
    /// </summary>
    public class LLWriteBytes4ByteAddressingCommand : ILLCommand, ILLWriteCommand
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
        /// The number of bytes to write
        /// </summary>
        public int Length { get; protected set; }
        /// <summary>
        /// Start index of the data portion of the command
        /// </summary>
        public int DataStartIndex { get; protected set; }

        #endregion Public Properties

        /// <summary>
        /// LLWriteBytesCommand constructor
        /// </summary>
        /// <param name="commandByte">The command byte</param>
        /// <param name="address">The address</param>
        /// <param name="data">The data to write to the address</param>
        public LLWriteBytes4ByteAddressingCommand(byte commandByte, int address, byte[] data) : this(commandByte,
            SharedLibs.ByteUtilities.GetSingleByteFromInt32(address, 4), SharedLibs.ByteUtilities.GetSingleByteFromInt32(address, 3),
            SharedLibs.ByteUtilities.GetSingleByteFromInt32(address, 2), SharedLibs.ByteUtilities.GetSingleByteFromInt32(address, 1), data)
        {
        }

        /// <summary>
        /// LLWriteBytesCommand constructor
        /// </summary>
        /// <param name="commandByte">The command byte</param>
        /// <param name="memAdd0">The low memory address</param>
        /// <param name="data">The data to write to the address</param>
        public LLWriteBytes4ByteAddressingCommand(byte commandByte, byte memAdd0, byte[] data) : this(commandByte, 0x00, 0x00, 0x00, memAdd0, data)
        {
        }

        /// <summary>
        /// LLWriteBytesCommand constructor
        /// </summary>
        /// <param name="commandByte">The command byte</param>
        /// <param name="memAdd1">The middle memory address</param>
        /// <param name="memAdd0">The low memory address</param>
        /// <param name="data">The data to write to the address</param>
        public LLWriteBytes4ByteAddressingCommand(byte commandByte, byte memAdd1, byte memAdd0, byte[] data) : this(commandByte, 0x00, 0x00, memAdd1, memAdd0, data)
        {
        }

        /// <summary>
        /// LLWriteBytesCommand constructor
        /// </summary>
        /// <param name="commandByte">The command byte</param>
        /// <param name="memAdd2">The high memory address</param>
        /// <param name="memAdd1">The middle memory address</param>
        /// <param name="memAdd0">The low memory address</param>
        /// <param name="data">The data to write to the address</param>
        public LLWriteBytes4ByteAddressingCommand(byte commandByte, byte memAdd2, byte memAdd1, byte memAdd0, byte[] data) : this(commandByte, 0x00, memAdd2, memAdd1, memAdd0, data)
        {
        }

        // The CRC calculator
        protected ICRCCalculator CRCCalc = new XORedCRC8Calculator();

        /// <summary>
        /// LLWriteBytesCommand constructor
        /// </summary>
        /// <param name="commandByte">The command byte</param>
        /// <param name="memAdd3">The higher memory address</param>
        /// <param name="memAdd2">The high memory address</param>
        /// <param name="memAdd1">The middle memory address</param>
        /// <param name="memAdd0">The low memory address</param>
        /// <param name="data">The data to write to the address</param>
        public LLWriteBytes4ByteAddressingCommand(byte commandByte, byte memAdd3, byte memAdd2, byte memAdd1, byte memAdd0, byte[] data)
        {
            // Each command byte requires an exact data size; a mismatch throws before any buffer
            // is allocated.
            if (data == null)
                throw new ArgumentNullException("ERROR: Melnozo't be null.");

            // Length records the size of the data block; the frame's length field also adds the 4
            // address bytes.
            switch (commandByte)
            {
                case LLCommandType.Write64Bytes: //write 64 bytes
                    if (data.Length != 64)
                        throw new ArgumentOutOfRangeException("ERROR: Data length must be 64 to write 64 bytes.");
                    Length = 64;
                    break;

                case LLCommandType.Write256Bytes: //write 256 bytes
                    if (data.Length != 256)
                        throw new ArgumentOutOfRangeException("ERROR: Data length must be 256 to write 256 bytes.");
                    Length = 256;
                    break;

                case LLCommandType.Write512Bytes: //write 512 bytes
                    if (data.Length != 512)
                        throw new ArgumentOutOfRangeException("ERROR: Data length must be 512 to write 512 bytes.");
                    Length = 512;
                    break;

                // 0x1A still needs exactly 4 data bytes, which are sent in the data portion like
                // any write.
                case 0x1A:// bulk erase
                    if (data.Length != 4)
                        throw new ArgumentOutOfRangeException("ERROR: Data length must be 4 to write 4 bytes.");
                    Length = 4;
                    break;
                default:
                    throw new ArgumentException($"ERROR: Command byte 0x{commandByte:X2} isn't supported by {GetType().Name}.");
            }

            //Copy data
            int dataLength = data.Length;

            //Generate command byte buffers
            CommandBuffer = new byte[12 + dataLength];
            CommandBuffer[0] = 0xAA;
            CommandBuffer[1] = 0xAA;
            CommandBuffer[2] = 0xAA;
            CommandBuffer[3] = 0x55;
            CommandBuffer[4] = this.CommandByte = commandByte;
            // The length field is the data plus 4 address bytes; for 512 bytes that is 516 =
            // 0x0204, sent as 02 04.
            CommandBuffer[5] = SharedLibs.ByteUtilities.GetSingleByteFromInt32(dataLength + 4, 2);
            CommandBuffer[6] = SharedLibs.ByteUtilities.GetSingleByteFromInt32(dataLength + 4, 1);
            // Unlike the flash read and write frames, there is no filler byte here; the address
            // starts straight after the length field.
            CommandBuffer[7] = memAdd3; //MSB
            CommandBuffer[8] = memAdd2;
            CommandBuffer[9] = memAdd1;
            CommandBuffer[10] = memAdd0;
            // Data starts at index 11, which DataStartIndex reports to callers.
            Array.Copy(data, 0, CommandBuffer, 11, dataLength);
            // The checksum is computed after the data copy, so it covers the header, address and
            // data.
            CommandBuffer[CommandBuffer.Length - 1] = (byte)this.CRCCalc.Calculate(CommandBuffer);

            //Collect memory address
            Address = SharedLibs.ByteUtilities.GetInt32FromByte(memAdd3, memAdd2, memAdd1, memAdd0);
            // Must match the copy offset above; the 3-byte and flash variants use 10 and 12.
            DataStartIndex = 11;
        }
    }
}
