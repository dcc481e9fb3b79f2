/*
 * Builds the byte frame for a fixed-size memory write: a header, the command byte, a two-byte
 * length, three fixed bytes, a two-byte address, the data and a one-byte XOR checksum from
 * XORedCRC8Calculator. All three constructors end in the four-argument one. It checks the data
 * size against the command byte, fills CommandBuffer in one pass and records Address, Length and
 * DataStartIndex so callers can find or transform the data part afterwards.
 */
using System;
using SharedLibs;

namespace Mercury.Lib.LowLevel.Command
{
    public class LLWriteFRAMBytesCommand : ILLCommand, ILLWriteCommand
    {
        protected ICRCCalculator CRCCalc = new XORedCRC8Calculator();

        public byte[] CommandBuffer { get; protected set; }

        public byte CommandByte { get; protected set; }   // to implement interface
        public int Address { get; protected set; }
        public int Length { get; protected set; }          // length of bytes being written
        public int DataStartIndex { get; protected set; }  // start of bytes being written for Encrypt

        /// <summary>
        /// Splits an int address into two bytes with ByteUtilities and passes them on as memAdd1
        /// and memAdd0; Address is later rebuilt from just these two bytes.
        /// </summary>
        public LLWriteFRAMBytesCommand(byte commandByte, int address, byte[] data)
            : this(commandByte,
                   ByteUtilities.GetSingleByteFromInt32(address, 2),
                   ByteUtilities.GetSingleByteFromInt32(address, 1), data)
        { }

        /// <summary>
        /// Single-byte address form: memAdd1 is 0, so Address ends up equal to memAdd0.
        /// </summary>
        public LLWriteFRAMBytesCommand(byte commandByte, byte memAdd0, byte[] data)
            : this(commandByte, 0, memAdd0, data)
        { }

        public LLWriteFRAMBytesCommand(byte commandByte, byte memAdd1, byte memAdd0, byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException("ERROR: Melnozo't be null.");

            // Only the two listed command bytes are accepted, and each fixes the exact data
            // length; any other byte throws ArgumentException before a buffer is allocated.
            switch (commandByte)
            {
                case LLCommandType.Write512Bytes:
                    if (data.Length != 512)
                        throw new ArgumentOutOfRangeException("ERROR: Data length must be 512 to write 512 bytes.");

                    Length = 512;
                    break;
                case LLCommandType.Write4Bytes:
                    if (data.Length != 4)
                        throw new ArgumentOutOfRangeException("ERROR: Data length must be 4 to write 4 bytes.");
                    Length = 4;
                    break;

                default:
                    throw new ArgumentException(
                                string.Format("ERROR: Command byte 0x{0:X2} isn't supported by {1}.",
                                    commandByte, GetType().Name));
            }

            int dataLength = data.Length;

            // indices:
            //   0  1  2  3  4  5  6  7  8  9 10 11 12 13  14
            //  aa aa aa 55 CC LL LL 80 00 00 M1 M0 d0 d1 ... CC
            CommandBuffer = new byte[13 + dataLength];

            CommandBuffer[0] = 0xaa;
            CommandBuffer[1] = 0xaa;
            CommandBuffer[2] = 0xaa;
            CommandBuffer[3] = 0x55;

            CommandByte = CommandBuffer[4] = commandByte;

            // The length field counts bytes 7 through the last data byte, which is five fixed
            // bytes plus the data: a 4-byte write stores 9 and a 512-byte write stores 517.
            CommandBuffer[5] = ByteUtilities.GetSingleByteFromInt32(dataLength + 5, 2);
            CommandBuffer[6] = ByteUtilities.GetSingleByteFromInt32(dataLength + 5, 1);

            CommandBuffer[7] = 0x80;    // write 
            CommandBuffer[8] = 0x00;    // population
            CommandBuffer[9] = 0x00;    // target

            CommandBuffer[10] = memAdd1;
            CommandBuffer[11] = memAdd0;

            Array.Copy(data, 0, CommandBuffer, 12, dataLength);

            // Must come last, because XORedCRC8Calculator folds index 3 through the byte before
            // the last, so every earlier field has to be in place; the last slot itself is not
            // part of the value.
            CommandBuffer[CommandBuffer.Length - 1] = (byte)CRCCalc.Calculate(CommandBuffer);

            // Example: memAdd1 0x01 and memAdd0 0x20 give 0x120 = 288.
            Address = (memAdd1 << 8) + memAdd0;

            DataStartIndex = 12;
        }
    }
}
