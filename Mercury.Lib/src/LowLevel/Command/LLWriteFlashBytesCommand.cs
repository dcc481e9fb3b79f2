using System;

namespace Mercury.Lib.LowLevel.Command
{
    /// <summary>
    /// Command that writes flash memory bytes.
    /// </summary>
    public class LLWriteFlashBytesCommand : ILLCommand, ILLWriteCommand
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
        public LLWriteFlashBytesCommand(byte commandByte, int address, byte[] data) : this(commandByte,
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
        public LLWriteFlashBytesCommand(byte commandByte, byte memAdd0, byte[] data) : this(commandByte, 0x00, 0x00, 0x00, memAdd0, data)
        {
        }

        /// <summary>
        /// LLWriteBytesCommand constructor
        /// </summary>
        /// <param name="commandByte">The command byte</param>
        /// <param name="memAdd1">The middle memory address</param>
        /// <param name="memAdd0">The low memory address</param>
        /// <param name="data">The data to write to the address</param>
        public LLWriteFlashBytesCommand(byte commandByte, byte memAdd1, byte memAdd0, byte[] data) : this(commandByte, 0x00, 0x00, memAdd1, memAdd0, data)
        {
        }

        /// <summary>
        /// LLWriteBytesCommand constructor - NOTE: THREE top bytes
        /// </summary>
        /// <param name="commandByte">The command byte</param>
        /// <param name="memAdd2">The high memory address</param>
        /// <param name="memAdd1">The middle memory address</param>
        /// <param name="memAdd0">The low memory address</param>
        /// <param name="data">The data to write to the address</param>
        public LLWriteFlashBytesCommand(byte commandByte, byte memAdd2, byte memAdd1, byte memAdd0, byte[] data) : this(commandByte, 0x00, memAdd2, memAdd1, memAdd0, data)
        {
        }

        // The CRC calculator
        protected ICRCCalculator CRCCalc = new XORedCRC8Calculator();

        /// <summary>
        /// LLWriteBytesCommand constructor - NOTE: 4 top bytes
        /// </summary>
        /// <param name="commandByte">The command byte</param>
        /// <param name="memAdd3">The higher memory address</param>
        /// <param name="memAdd2">The high memory address</param>
        /// <param name="memAdd1">The middle memory address</param>
        /// <param name="memAdd0">The low memory address</param>
        /// <param name="data">The data to write to the address</param>
        public LLWriteFlashBytesCommand(byte commandByte, byte memAdd3, byte memAdd2, byte memAdd1, byte memAdd0, byte[] data)
        {
            // A null array throws; after that, each command byte requires an exact data size.
            if (data == null)
                throw new ArgumentNullException("ERROR: Melnozo't be null.");

            // Length holds the data size only; the frame length field adds 5 for the filler byte
            // and the 4 address bytes.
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
            CommandBuffer = new byte[13 + dataLength];
            CommandBuffer[0] = 0xAA;
            CommandBuffer[1] = 0xAA;
            CommandBuffer[2] = 0xAA;
            CommandBuffer[3] = 0x55;
            CommandBuffer[4] = this.CommandByte = commandByte;
            // For 256 bytes the length field is 261 = 0x0105, sent as 01 05.
            CommandBuffer[5] = SharedLibs.ByteUtilities.GetSingleByteFromInt32(dataLength + 5, 2);
            CommandBuffer[6] = SharedLibs.ByteUtilities.GetSingleByteFromInt32(dataLength + 5, 1);
            // The same filler position the read frames use, so the address stays at indices 8 to
            // 11 in both.
            CommandBuffer[7] = 0x00; //no dummy address bits for write operations
            CommandBuffer[8] = memAdd3;
            CommandBuffer[9] = memAdd2;
            CommandBuffer[10] = memAdd1;
            CommandBuffer[11] = memAdd0;
            // Data starts at index 12; DataStartIndex must match this offset.
            Array.Copy(data, 0, CommandBuffer, 12, dataLength);
            // The checksum is computed after the data copy and placed in the last slot.
            CommandBuffer[CommandBuffer.Length - 1] = (byte)this.CRCCalc.Calculate(CommandBuffer);

            //Collect memory address
            Address = SharedLibs.ByteUtilities.GetInt32FromByte(memAdd3, memAdd2, memAdd1, memAdd0);
            DataStartIndex = 12;
        }
    }
}
