/*
 * Builds request frames made of four 0xaa bytes, a four-byte count, the command byte and any
 * payload, with no checksum. One constructor takes a bare command byte for the list and next-block
 * requests; the other builds a file request from a file name.
 */
using System;

namespace Mercury.Lib.LowLevel.Command.PMR
{
    public class PMRCommand : ILLCommand
    {
        public byte[] CommandBuffer { get; protected set; }

        public byte CommandByte { get; protected set; }

        public PMRCommand(byte commandByte)
        {
            switch (commandByte)
            {
                case PMRCommandType.GetFileList:
                case PMRCommandType.GetNextBlock:
                    CommandBuffer = new byte[9];
                    CommandBuffer[0] = 0xaa;
                    CommandBuffer[1] = 0xaa;
                    CommandBuffer[2] = 0xaa;
                    CommandBuffer[3] = 0xaa;

                    // Bytes 4 to 7 hold the number of bytes that follow them, which here is just
                    // the command byte, so 1.
                    CommandBuffer[4] = 0x00;
                    CommandBuffer[5] = 0x00;

                    CommandBuffer[6] = 0x00;
                    CommandBuffer[7] = 0x01;

                    CommandBuffer[8] = CommandByte = commandByte;
                    break;

                default:
                    throw new ArgumentException(
                                string.Format("ERROR: Command byte 0x{0:X2} isn't supported by {1}.",
                                    commandByte, GetType().Name));
            }
        }

        public PMRCommand(string fileName)
        {
            CommandBuffer = new byte[21];

            CommandBuffer[0] = 0xaa;
            CommandBuffer[1] = 0xaa;
            CommandBuffer[2] = 0xaa;
            CommandBuffer[3] = 0xaa;

            CommandBuffer[4] = 0x00;
            CommandBuffer[5] = 0x00;
            CommandBuffer[6] = 0x00;
            // 0x0d = 13: the command byte, eight name bytes, three letter bytes and a trailing
            // zero (indices 8 to 20).
            CommandBuffer[7] = 0x0d;

            CommandBuffer[8] = CommandByte = PMRCommandType.GetFile;

            int length = 9;
            // Takes exactly the first eight characters, each cast to its low byte; a longer name
            // is cut off, a shorter one throws IndexOutOfRangeException and a null one throws
            // NullReferenceException.
            for (int i = 0; i < 8; i++)
                CommandBuffer[i + length] = (byte)fileName[i];

            CommandBuffer[17] = (byte)'L';
            CommandBuffer[18] = (byte)'W';
            CommandBuffer[19] = (byte)'M';
            CommandBuffer[20] = 0x00;
        }
    }   // class
}
