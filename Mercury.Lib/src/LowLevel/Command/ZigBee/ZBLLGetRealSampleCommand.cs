/*
 * Requests a real sample from a logger node, sending either the bare GetRealSample byte or
 * GetRealSampleWithRate followed by a refresh-rate byte.
 */
using Mercury.Lib.LowLevel.ZigBee;

namespace Mercury.Lib.LowLevel.Command.ZigBee
{
    public class ZBLLGetRealSampleCommand : ZBLLTransmitRequest
    {
        public ZBLLGetRealSampleCommand(ZBLoggerNode node)
            : base(node, ZBLLCommandType.GetRealSample)
        { }

        public ZBLLGetRealSampleCommand(ZBLoggerNode node, byte refreshRate)
            : base(node, new byte[] { ZBLLCommandType.GetRealSampleWithRate, refreshRate })
        { }
    }
}
