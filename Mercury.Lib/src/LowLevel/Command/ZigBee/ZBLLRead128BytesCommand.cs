/*
 * Requests 128 bytes from a logger node at a two-byte address, sent as Read128Bytes, a zero byte
 * and the two address bytes.
 */
using Mercury.Lib.LowLevel.ZigBee;
using SharedLibs;

namespace Mercury.Lib.LowLevel.Command.ZigBee
{
    public class ZBLLRead128BytesCommand : ZBLLTransmitRequest, ILLReadCommand
    {
        public int Address { get; protected set; }
        public int Length { get { return 128; } }

        protected static byte[] GetArgument(byte memAdd1, byte memAdd0)
        {
            return new byte[] { ZBLLCommandType.Read128Bytes, 0x00, memAdd1, memAdd0 };
        }

        public ZBLLRead128BytesCommand(ZBLoggerNode node, byte memAdd1, byte memAdd0)
            : base(node, GetArgument(memAdd1, memAdd0))
        {
            // Address comes from ByteUtilities.GetInt32FromByte on the same two bytes that went
            // into the frame.
            Address = ByteUtilities.GetInt32FromByte(memAdd1, memAdd0);
        }
    }
}
