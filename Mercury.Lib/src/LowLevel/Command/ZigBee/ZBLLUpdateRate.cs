/*
 * Changes the sample rate of a logger node, given in seconds.
 */
using System;
using Mercury.Lib.LowLevel.ZigBee;

namespace Mercury.Lib.LowLevel.Command.ZigBee
{
    public class ZBLLUpdateRate : ZBLLTransmitRequest, ILLCommand
    {
        public ZBLLUpdateRate(ZBLoggerNode node, byte sampleRateInSecond)
            : base(node, new byte[] { ZBLLCommandType.UpdateRate, sampleRateInSecond })
        {
            // The range 1 to 60 is checked only after the base constructor has built the frame,
            // but out-of-range values still throw.
            if (sampleRateInSecond < 1 || sampleRateInSecond > 60)
                throw new ArgumentException("Sample rate must be between 1 and 60 seconds inclusive.");
        }
    }
}
