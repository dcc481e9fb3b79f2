/*
 * Writes 128 bytes to a logger node at a two-byte address, sending the Write128Bytes byte, a zero,
 * the two address bytes and the data in a transmit request.
 */
using System;
using Mercury.Lib.LowLevel.ZigBee;
using SharedLibs;

namespace Mercury.Lib.LowLevel.Command.ZigBee
{
    public class ZBLLWrite128BytesCommand : ZBLLTransmitRequest, ILLWriteCommand
    {
        public int Address { get; protected set; }
        public int Length { get { return 128; } }
        public int DataStartIndex     // start of bytes being written for Encrypt
        {
            // 21 = 3 wrapper bytes + 14 transmit-request bytes + 4 argument bytes before the data,
            // so the data starts at CommandBuffer[21].
            get { return 21; }
        }

        protected static byte[] GetArgument(byte memAdd1, byte memAdd0, byte[] data)
        {
            // Runs before the base constructor, so null or wrong-sized data throws before any
            // frame is built.
            if(data == null)
                throw new ArgumentNullException("Data bytes can't be null.");

            if(data.Length != 128)
                throw new ArgumentException("Invalid length: data bytes must be 128 bytes.");

            byte[] args = new byte[4 + data.Length];

            // 128-byte write for 4k FRAM
            args[0] = ZBLLCommandType.Write128Bytes;
            args[1] = 0x00;
            args[2] = memAdd1;
            args[3] = memAdd0;

            Array.Copy(data, 0, args, 4, data.Length);
            return args;
        }

        public ZBLLWrite128BytesCommand(ZBLoggerNode node, byte memAdd1, byte memAdd0, byte[] data)
            : base(node, GetArgument(memAdd1, memAdd0, data))
        {
            Address = ByteUtilities.GetInt32FromByte(memAdd1, memAdd0);
        }
    }
}
