using System;

namespace Mercury.Lib.LowLevel.Command
{
    /// <summary>
    /// Command that writes flash memory bytes.
    /// </summary>
    public class LLWriteBytesCommand : ILLCommand, ILLWriteCommand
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
        public LLWriteBytesCommand(byte commandByte, int address, byte[] data) : this(commandByte,
            SharedLibs.ByteUtilities.GetSingleByteFromInt32(address, 3),
            SharedLibs.ByteUtilities.GetSingleByteFromInt32(address, 2), SharedLibs.ByteUtilities.GetSingleByteFromInt32(address, 1), data)
        {
        }

        /// <summary>
        /// LLWriteBytesCommand constructor
        /// </summary>
        /// <param name="commandByte">The command byte</param>
        /// <param name="memAdd0">The low memory address</param>
        /// <param name="data">The data to write to the address</param>
        public LLWriteBytesCommand(byte commandByte, byte memAdd0, byte[] data) : this(commandByte, 0x00, 0x00, memAdd0, data)
        {
        }

        /// <summary>
        /// LLWriteBytesCommand constructor
        /// </summary>
        /// <param name="commandByte">The command byte</param>
        /// <param name="memAdd1">The middle memory address</param>
        /// <param name="memAdd0">The low memory address</param>
        /// <param name="data">The data to write to the address</param>
        public LLWriteBytesCommand(byte commandByte, byte memAdd1, byte memAdd0, byte[] data) : this(commandByte, 0x00, memAdd1, memAdd0, data)
        {
        }

        // The CRC calculator
        protected ICRCCalculator CRCCalc = new XORedCRC8Calculator();

        /// <summary>
        /// LLWriteBytesCommand constructor
        /// </summary>
        /// <param name="commandByte">The command byte</param>
        /// <param name="memAdd2">The higher memory address</param>
        /// <param name="memAdd1">The middle memory address</param>
        /// <param name="memAdd0">The low memory address</param>
        /// <param name="data">The data to write to the address</param>
        public LLWriteBytesCommand(byte commandByte, byte memAdd2, byte memAdd1, byte memAdd0, byte[] data)
        {
            // A null array throws first; the data size is then checked for each command byte.
            if (data == null)
                throw new ArgumentNullException("ERROR: Melnozo't be null.");

            // 0x11 (256 bytes) is not accepted by this 3-byte-address variant.
            switch (commandByte)
            {
                case LLCommandType.Write64Bytes: //L8, 64 byte write
                    if (data.Length != 64)
                        throw new ArgumentOutOfRangeException("ERROR: Data length must be 64 to write 64 bytes.");
                    Length = 64;
                    break;

                case LLCommandType.Write512Bytes: //L128, 512 byte write
                    if (data.Length != 512)
                        throw new ArgumentOutOfRangeException("ERROR: Data length must be 512 to write 512 bytes.");
                    Length = 512;
                    break;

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
            CommandBuffer = new byte[11 + dataLength];
            CommandBuffer[0] = 0xAA;
            CommandBuffer[1] = 0xAA;
            CommandBuffer[2] = 0xAA;
            CommandBuffer[3] = 0x55;
            CommandBuffer[4] = this.CommandByte = commandByte;
            // The length field is the data plus 3 address bytes; for 512 bytes that is 515 =
            // 0x0203.
            CommandBuffer[5] = SharedLibs.ByteUtilities.GetSingleByteFromInt32(dataLength + 3, 2);
            CommandBuffer[6] = SharedLibs.ByteUtilities.GetSingleByteFromInt32(dataLength + 3, 1);
            // The int overload keeps only the low 24 bits of the address; the top byte is dropped.
            CommandBuffer[7] = memAdd2;
            CommandBuffer[8] = memAdd1;
            CommandBuffer[9] = memAdd0;
            // Data starts at index 10, right after the 3 address bytes.
            Array.Copy(data, 0, CommandBuffer, 10, dataLength);
            CommandBuffer[CommandBuffer.Length - 1] = (byte)this.CRCCalc.Calculate(CommandBuffer);

            //Collect memory address
            Address = SharedLibs.ByteUtilities.GetInt32FromByte(memAdd2, memAdd1, memAdd0);
            // Must match the copy offset above.
            DataStartIndex = 10;
        }
    }
}
