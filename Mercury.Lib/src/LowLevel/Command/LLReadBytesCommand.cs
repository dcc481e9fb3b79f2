/*
 * Builds an 11-byte read frame with a three-byte address, and keeps the address and expected size
 * for ILLReadCommand. All overloads end in the four-argument constructor, which accepts
 * Read64Bytes, Read8192Bytes and Read65536Bytes. It writes count 0x00 0x03, the address bytes and
 * the checksum, then rebuilds Address from those bytes.
 */
using SharedLibs;

namespace Mercury.Lib.LowLevel.Command
{
    public class LLReadBytesCommand : ILLCommand, ILLReadCommand
    {
        #region Protected Data Members

        protected ICRCCalculator CRCCalc = new XORedCRC8Calculator();

        #endregion Protected Data Members

        #region Public Data Members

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

        #endregion Public Data Members

        public int Address
        {
            get;
            protected set;
        }

        public int Length
        {
            get;
            protected set;
        }

        /// <summary>
        /// Only the bytes GetSingleByteFromInt32 picks at positions 3, 2 and 1 reach the frame.
        /// </summary>
        public LLReadBytesCommand(byte commandByte, int address)
            : this(commandByte, ByteUtilities.GetSingleByteFromInt32(address, 3),
                   ByteUtilities.GetSingleByteFromInt32(address, 2),
                   ByteUtilities.GetSingleByteFromInt32(address, 1))
        {
        }

        /// <summary>
        /// Pads the missing leading address bytes with 0x00, so (cmd, 0x40) sends 0x00 0x00 0x40.
        /// </summary>
        public LLReadBytesCommand(byte commandByte, byte memAdd0)
            : this(commandByte, 0x00, 0x00, memAdd0)
        {
        }

        public LLReadBytesCommand(byte commandByte, byte memAdd1, byte memAdd0)
            : this(commandByte, 0x00, memAdd1, memAdd0)
        {
        }

        public LLReadBytesCommand(byte commandByte, byte memAdd2, byte memAdd1, byte memAdd0)
        {
            // Unlike LLReadBytes4ByteAddressingCommand, this class does not accept Read1024Bytes,
            // which throws ArgumentException like any other unlisted command.
            switch (commandByte)
            {
                case LLCommandType.Read64Bytes:     //1
                    {
                        Length = 0x40;
                        break;
                    }
                case LLCommandType.Read8192Bytes:   //4
                    {
                        Length = 0x2000;
                        break;
                    }
                case LLCommandType.Read65536Bytes:
                    {
                        Length = 0x10000;
                        break;
                    }
                default:
                    {
                        throw new System.ArgumentException(
                            string.Format("ERROR: Command byte 0x{0:X2} isn't supported by {1}.",
                                        commandByte, GetType().Name));
                    }
            }

            // Eleven bytes: seven of header, three of address and one checksum.
            CommandBuffer = new byte[11];
            CommandBuffer[0] = 0xAA;
            CommandBuffer[1] = 0xAA;
            CommandBuffer[2] = 0xAA;
            CommandBuffer[3] = 0x55;
            CommandBuffer[4] = CommandByte = commandByte;
            CommandBuffer[5] = 0x00;
            CommandBuffer[6] = 0x03;
            CommandBuffer[7] = memAdd2;
            CommandBuffer[8] = memAdd1;
            CommandBuffer[9] = memAdd0;
            CommandBuffer[10] = (byte)CRCCalc.Calculate(CommandBuffer);
            // Address is recomputed from the three sent bytes, so it matches exactly what the
            // frame carries.
            Address = ByteUtilities.GetInt32FromByte(memAdd2, memAdd1, memAdd0);
        }
    }
}
