/*
 * Names the logger node whose sampling is to stop; it builds no frame, and its CommandBuffer and
 * CommandByte getters throw NotSupportedException.
 */
using System;
using Mercury.Lib.LowLevel.ZigBee;

namespace Mercury.Lib.LowLevel.Command
{
    public class LLZBStopSamplingCommand : ILLCommand
    {
        public byte[] CommandBuffer { get { throw new NotSupportedException(); } }
        public byte CommandByte { get { throw new NotSupportedException(); } }

        public ZBLoggerNode LoggerNode { get; private set; }

        public LLZBStopSamplingCommand(ZBLoggerNode node)
        {
            LoggerNode = node;
        }
    }
}
