/*
 * Sends an erase-sector command followed by three zero bytes to a logger node.
 */
using Mercury.Lib.LowLevel.ZigBee;

namespace Mercury.Lib.LowLevel.Command.ZigBee
{
    public class ZBLLEraseSector0Command : ZBLLTransmitRequest
    {
        /// <summary>
        /// A single shared static array; the base constructor copies it into a new frame.
        /// </summary>
        protected static byte[] args = new byte[] { ZBLLCommandType.EraseSector, 0x00, 0x00, 0x00 };

        public ZBLLEraseSector0Command(ZBLoggerNode node)
            : base(node, args)
        { }
    }
}
