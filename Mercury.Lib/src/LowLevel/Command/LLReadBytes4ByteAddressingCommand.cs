/*
 * Builds a 12-byte read frame with a four-byte address for one of four fixed read sizes, and
 * records address and size for ILLReadCommand. The int overload and the shorter byte overloads
 * split or pad the address into four bytes. All of them forward to the five-argument constructor.
 * That constructor checks the command byte, sets Length, writes the frame and finally rebuilds
 * Address from the same four bytes.
 */
using SharedLibs;

namespace Mercury.Lib.LowLevel.Command
{
    public class LLReadBytes4ByteAddressingCommand : ILLCommand, ILLReadCommand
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

        /// <summary>
        /// Length comes only from the command byte and never appears in the frame.
        /// </summary>
        public int Length
        {
            get;
            protected set;
        }

        /// <summary>
        /// The bytes GetSingleByteFromInt32 picks at positions 4, 3, 2 and 1 become memAdd3 through
        /// memAdd0.
        /// </summary>
        public LLReadBytes4ByteAddressingCommand(byte commandByte, int address)
            : this(commandByte, ByteUtilities.GetSingleByteFromInt32(address, 4),
                   ByteUtilities.GetSingleByteFromInt32(address, 3),
                   ByteUtilities.GetSingleByteFromInt32(address, 2),
                   ByteUtilities.GetSingleByteFromInt32(address, 1))
        {
        }

        public LLReadBytes4ByteAddressingCommand(byte commandByte, byte memAdd0)
            : this(commandByte, 0x00, 0x00, 0x00, memAdd0)
        {
        }

        /// <summary>
        /// The shorter overloads fill the missing leading address bytes with 0x00, so (cmd, 0x12,
        /// 0x34) sends 0x00 0x00 0x12 0x34.
        /// </summary>
        public LLReadBytes4ByteAddressingCommand(byte commandByte, byte memAdd1, byte memAdd0)
            : this(commandByte, 0x00, 0x00, memAdd1, memAdd0)
        {
        }

        public LLReadBytes4ByteAddressingCommand(byte commandByte, byte memAdd2, byte memAdd1, byte memAdd0)
            : this(commandByte, 0x00, memAdd2, memAdd1, memAdd0)
        {
        }

        public LLReadBytes4ByteAddressingCommand(byte commandByte, byte memAdd3, byte memAdd2, byte memAdd1, byte memAdd0)
        {
            // Read64Bytes, Read1024Bytes, Read8192Bytes and Read65536Bytes map to 64, 1024, 8192
            // and 65536 bytes. Any other command throws ArgumentException before the frame is
            // allocated.
            switch (commandByte)
            {
                case LLCommandType.Read64Bytes: //1
                    {
                        Length = 0x40;
                        break;
                    }
                case LLCommandType.Read8192Bytes:   //4
                    {
                        Length = 0x2000;
                        break;
                    }
                case LLCommandType.Read1024Bytes: //7
                    {
                        Length = 0x400;
                        break;
                    }
                case LLCommandType.Read65536Bytes:   //6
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

            CommandBuffer = new byte[12];
            CommandBuffer[0] = 0xAA;
            CommandBuffer[1] = 0xAA;
            CommandBuffer[2] = 0xAA;
            CommandBuffer[3] = 0x55;
            CommandBuffer[4] = CommandByte = commandByte;
            CommandBuffer[5] = 0x00;
            CommandBuffer[6] = 0x04;
            CommandBuffer[7] = memAdd3;
            CommandBuffer[8] = memAdd2;
            CommandBuffer[9] = memAdd1;
            CommandBuffer[10] = memAdd0;
            CommandBuffer[11] = (byte)CRCCalc.Calculate(CommandBuffer);
            // Address is derived from the four sent bytes, not taken from the int argument, so
            // every overload reports it the same way.
            Address = ByteUtilities.GetInt32FromByte(memAdd3, memAdd2, memAdd1, memAdd0);
        }
    }
}
