/*
 * Holds a target logger node and a new sample rate without building a frame; reading CommandBuffer
 * or CommandByte throws NotSupportedException, so only LoggerNode and NewSampleRate carry usable
 * data.
 */
using System;
using Mercury.Lib.LowLevel.ZigBee;

namespace Mercury.Lib.LowLevel.Command
{
    public class LLZBChangeSampleRateCommand : ILLCommand
    {
        public byte[] CommandBuffer { get { throw new NotSupportedException(); } }
        public byte CommandByte { get { throw new NotSupportedException(); } }

        public ZBLoggerNode LoggerNode { get; private set; }

        public int NewSampleRate { get; private set; }

        public LLZBChangeSampleRateCommand(ZBLoggerNode node, int newSampleRate)
        {
            LoggerNode = node;
            NewSampleRate = newSampleRate;
        }
    }
}
