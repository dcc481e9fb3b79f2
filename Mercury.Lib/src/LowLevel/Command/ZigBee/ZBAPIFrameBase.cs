/*
 * Base class for ZigBee API frames. It keeps the frame type and frame ID, and WrapAPIFrame places
 * a subclass's frame bytes between the 0x7e delimiter with a two-byte length and a checksum from
 * ZBCRCCalculator. CommandBuffer stays null until a subclass assigns the wrapped result.
 */
using System;

namespace Mercury.Lib.LowLevel.Command.ZigBee
{
    public abstract class ZBAPIFrameBase : ILLCommand, IZBLLCommand
    {
        public const byte DELIMITER = 0x7e;

        public byte[] CommandBuffer { get; protected set; }
        public byte CommandByte { get; protected set; }  // to implement interface

        public byte FrameType { get; protected set; }
        public byte FrameID { get; protected set; }

        public ZBAPIFrameBase(byte frameType, byte frameID)
        {
            FrameType = frameType;
            FrameID = frameID;
        }

        protected byte[] WrapAPIFrame(byte[] frameBuffer)
        {
            int length = frameBuffer.Length;

            byte[] wrapper = new byte[length + 4];

            wrapper[0] = DELIMITER;

            // High byte then low byte of the inner length: 300 bytes gives 0x01 0x2C, and lengths
            // over 65535 lose their upper bits.
            wrapper[1] = (byte)((length & 0xff00) >> 8);
            wrapper[2] = (byte)((length & 0x00ff));

            Array.Copy(frameBuffer, 0, wrapper, 3, length);

            wrapper[wrapper.Length - 1] = (byte) (new ZBCRCCalculator().Calculate(wrapper));

            return wrapper;
        }
    }
}
