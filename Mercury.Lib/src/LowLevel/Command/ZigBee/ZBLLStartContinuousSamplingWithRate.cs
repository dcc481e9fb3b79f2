/*
 * Starts continuous sampling on a logger node with a refresh-rate byte and a sample rate in
 * seconds; the short constructor uses refresh rate 0x03.
 */
using System;
using Mercury.Lib.LowLevel.ZigBee;

namespace Mercury.Lib.LowLevel.Command.ZigBee
{
    public class ZBLLStartContinuousSamplingWithRate : ZBLLTransmitRequest, ILLCommand
    {
        public ZBLLStartContinuousSamplingWithRate(ZBLoggerNode node, byte sampleRateInSecond)
            : this(node, 0x03, sampleRateInSecond)
        { }

        public ZBLLStartContinuousSamplingWithRate(ZBLoggerNode node, byte refreshRate, byte sampleRateInSecond)
            : base(node, new byte[] { ZBLLCommandType.StartContinousSamplingWithRate, refreshRate, sampleRateInSecond })
        {
            // Checked only after the base constructor has built the frame, but 0 or 61 still
            // throws ArgumentException, so the object never reaches the caller.
            if (sampleRateInSecond < 1 || sampleRateInSecond > 60)
                throw new ArgumentException("Sample rate must be between 1 and 60 seconds inclusive.");
        }
    }
}
