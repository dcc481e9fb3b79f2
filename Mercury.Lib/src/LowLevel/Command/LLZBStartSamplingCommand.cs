/*
 * Holds a logger node, a sample rate and an elapsed time for starting sampling, with no frame of
 * its own; reading CommandBuffer or CommandByte throws NotSupportedException, so only the three
 * stored values are usable.
 */
using System;
using Mercury.Lib.LowLevel.ZigBee;

namespace Mercury.Lib.LowLevel.Command
{
    public class LLZBStartSamplingCommand : ILLCommand
    {
        public byte[] CommandBuffer { get { throw new NotSupportedException(); } }
        public byte CommandByte { get { throw new NotSupportedException(); } }

        public ZBLoggerNode LoggerNode { get; private set; }

        public int SampleRate { get; private set; }
        public int ElapsedTime { get; private set; }

        public LLZBStartSamplingCommand(ZBLoggerNode node, int sampleRate, int elapsedTime)
        {
            LoggerNode = node;
            SampleRate = sampleRate;
            ElapsedTime = elapsedTime;
        }
    }
}
