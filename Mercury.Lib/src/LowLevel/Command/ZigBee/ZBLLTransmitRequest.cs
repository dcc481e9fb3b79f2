/*
 * Builds a ZigBee transmit-request frame to one logger node: frame type and ID, the node's 8-byte
 * and 2-byte addresses, two zero bytes and the argument bytes, all wrapped by WrapAPIFrame. The
 * first argument byte becomes CommandByte.
 */
using System;
using Mercury.Lib.LowLevel.ZigBee;

namespace Mercury.Lib.LowLevel.Command.ZigBee
{
    public class ZBLLTransmitRequest : ZBAPIFrameBase
    {
        public ZBLLTransmitRequest(ZBLoggerNode node, byte arg)
            : this(node, new byte[] { arg })
        { }

        public ZBLLTransmitRequest(ZBLoggerNode node, byte[] args)
            : base(ZBFrameType.TRANSMIT_REQUEST, 0x01)
        {
            // A null node throws NullReferenceException here; wrong address sizes throw before any
            // buffer is made.
            if (node.Address64 == null || node.Address16 == null)
                throw new ArgumentNullException("64-bit and 16-bit addresses of destination can't be null.");

            if (node.Address64.Length != 8)
                throw new ArgumentException("64-bit address of destination must be 8 bytes.");

            if (node.Address16.Length != 2)
                throw new ArgumentException("16-bit address of destination must be 2 bytes.");

            // Arguments start at index 14, which is index 17 of CommandBuffer after the 3-byte
            // wrapper header; adding a subclass's own prefix gives its DataStartIndex.
            int length = 14;
            if (args != null) length += args.Length;

            byte[] bufferTemp = new byte[length];

            bufferTemp[0] = FrameType;
            bufferTemp[1] = FrameID;

            Array.Copy(node.Address64, 0, bufferTemp, 2, node.Address64.Length);
            Array.Copy(node.Address16, 0, bufferTemp, 10, node.Address16.Length);

            bufferTemp[12] = 0x00;
            bufferTemp[13] = 0x00;

            // With null args no frame is built, so CommandBuffer stays null and CommandByte keeps
            // its default.
            if (args != null)
            {
                Array.Copy(args, 0, bufferTemp, 14, args.Length);

                CommandBuffer = WrapAPIFrame(bufferTemp);

                CommandByte = args[0];
            }
        }
    }
}
