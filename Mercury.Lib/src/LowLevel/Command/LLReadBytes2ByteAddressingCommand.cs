/*
 * Builds a 10-byte read frame with a two-byte address and accepts only Read64Bytes. The int and
 * single-byte constructors reduce their input to two address bytes and forward to the
 * three-argument constructor. That constructor checks the command and writes the preamble,
 * command, count 0x00 0x02, address and checksum.
 */
using SharedLibs;

namespace Mercury.Lib.LowLevel.Command
{
    public class LLReadBytes2ByteAddressingCommand : ILLCommand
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

        /// <summary>
        /// Only the bytes ByteUtilities.GetSingleByteFromInt32 picks at positions 2 and 1 are used,
        /// and nothing checks that the address fits.
        /// </summary>
        public LLReadBytes2ByteAddressingCommand(byte commandByte, int address)
            : this(commandByte, ByteUtilities.GetSingleByteFromInt32(address, 2),
                   ByteUtilities.GetSingleByteFromInt32(address, 1))
        {
        }

        /// <summary>
        /// Pads the high address byte with 0x00, so 0x3F is sent as 0x00 0x3F.
        /// </summary>
        public LLReadBytes2ByteAddressingCommand(byte commandByte, byte memAdd0)
            : this(commandByte, 0x00, memAdd0)
        {
        }

        public LLReadBytes2ByteAddressingCommand(byte commandByte, byte memAdd1, byte memAdd0)
        {
            // This check runs after the forwarding constructors have already split the address. It
            // throws before any buffer is allocated.
            switch (commandByte)
            {
                case LLCommandType.Read64Bytes:     //1
                    {
                        break;
                    }
                default:
                    {
                        throw new System.ArgumentException(
                            string.Format("ERROR: Command byte 0x{0:X2} isn't supported by {1}.",
                                        commandByte, GetType().Name));
                    }
            }

            CommandBuffer = new byte[10];
            CommandBuffer[0] = 0xAA;
            CommandBuffer[1] = 0xAA;
            CommandBuffer[2] = 0xAA;
            CommandBuffer[3] = 0x55;
            CommandBuffer[4] = CommandByte = commandByte;
            CommandBuffer[5] = 0x00;
            CommandBuffer[6] = 0x02;
            CommandBuffer[7] = memAdd1;
            CommandBuffer[8] = memAdd0;
            CommandBuffer[9] = (byte)CRCCalc.Calculate(CommandBuffer);
        }
    }
}
