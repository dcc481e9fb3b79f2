/*
 * Represents a command known only by its byte, either EraseJobs or FormatMemory, with no frame:
 * reading CommandBuffer always throws NotSupportedException.
 */
using System;

namespace Mercury.Lib.LowLevel.Command
{
    public class LLAsyncCommandWithoutWrite : ILLCommand
    {
        public byte[] CommandBuffer
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public byte CommandByte
        {
            get;
            protected set;
        }

        public LLAsyncCommandWithoutWrite(byte commandByte)
        {
            // Any other byte throws ArgumentException, so CommandByte only ever holds 0x21 or
            // 0x2a.
            if (commandByte == LLCommandType.EraseJobs || commandByte == LLCommandType.FormatMemory)
            {
                CommandByte = commandByte;
            }
            else
            {
                throw new ArgumentException(string.Format("ERROR: Command byte 0x{0:X2} isn't supported by {1}.", commandByte, GetType().Name));
            }
        }
    }
}
