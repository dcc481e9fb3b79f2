/*
 * Sends one of nine single-byte commands to a logger node as a ZigBee transmit request, rejecting
 * any other byte before the frame is built.
 */
using System;
using Mercury.Lib.LowLevel.ZigBee;

namespace Mercury.Lib.LowLevel.Command.ZigBee
{
    //Wrapper for a smart sensor command (directional)
    public class ZBLLCommand : ZBLLTransmitRequest
    {
        /// <summary>
        /// Returns its input unchanged so it can run inside the base-constructor call; an
        /// unsupported byte throws ArgumentException there, and no frame is made. Several of the
        /// excluded bytes are sent by dedicated classes such as ZBLLRead128BytesCommand and
        /// ZBLLUpdateRate.
        /// </summary>
        protected static byte IsSupportedCommand(byte commandByte)
        {
            switch (commandByte)
            {
                case ZBLLCommandType.NullResponse:
                case ZBLLCommandType.GetSampleCounts:
                case ZBLLCommandType.GetToolID:
                case ZBLLCommandType.Bootload:
                case ZBLLCommandType.StartContinousSampling:
                case ZBLLCommandType.StopContinousSampling:
                case ZBLLCommandType.ReadSerialNumber:
                case ZBLLCommandType.AlwaysOnMode:
                case ZBLLCommandType.CyclicSleepMode:
                    return commandByte;

                default:
                    throw new ArgumentException(
                                string.Format("ERROR: Command byte 0x{0:X2} isn't supported by {1}.",
                                    commandByte, typeof(ZBLLCommand).Name));
            }
        }

        public ZBLLCommand(ZBLoggerNode node, byte commandByte)
            : base(node, IsSupportedCommand(commandByte))
        {
            CommandByte = commandByte;
        }
    }
}
