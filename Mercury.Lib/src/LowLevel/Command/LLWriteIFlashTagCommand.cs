/*
 * Builds the frame that writes a tagged block of data: header, the write-tag command byte, a
 * two-byte length, two tag bytes, a two-byte data count, the data and an XOR checksum. Tag, Length
 * and DataStartIndex record what was written and where the data sits.
 */
using System;
using SharedLibs;

namespace Mercury.Lib.LowLevel.Command
{
    public class LLWriteIFlashTagCommand : ILLCommand
    {
        protected ICRCCalculator CRCCalc = new XORedCRC8Calculator();

        public byte[] CommandBuffer { get; protected set; }

        public byte CommandByte { get; protected set; }   // to implement interface
        public ushort Tag { get; protected set; }
        public int Length { get; protected set; }          // length of bytes being written
        public int DataStartIndex { get; protected set; }  // start of bytes being written for Encrypt

        /// <summary>
        /// Any data length is accepted here; a null array fails at data.Length with
        /// NullReferenceException.
        /// </summary>
        public LLWriteIFlashTagCommand(ushort tagID, byte[] data)
        {
            int dataLen = data.Length;
            Length = dataLen;

            // indices:
            //   0  1  2  3  4  5  6  7  8  9 10 11 12 ...
            //  aa aa aa 55 9A LL LL ID ID LL LL d0 d1 ... CC
            CommandBuffer = new byte[12 + dataLen];

            CommandBuffer[0] = 0xaa;
            CommandBuffer[1] = 0xaa;
            CommandBuffer[2] = 0xaa;
            CommandBuffer[3] = 0x55;
            CommandBuffer[4] = CommandByte = LLCommandType.WriteTag;

            // The length field covers the two tag bytes and two count bytes plus the data, so 10
            // data bytes store 14.
            CommandBuffer[5] = ByteUtilities.GetSingleByteFromInt32(dataLen + 4, 2);
            CommandBuffer[6] = ByteUtilities.GetSingleByteFromInt32(dataLen + 4, 1);

            CommandBuffer[7] = ByteUtilities.GetSingleByteFromInt32(tagID, 2);
            CommandBuffer[8] = ByteUtilities.GetSingleByteFromInt32(tagID, 1);

            CommandBuffer[9] = ByteUtilities.GetSingleByteFromInt32(dataLen, 2);
            CommandBuffer[10] = ByteUtilities.GetSingleByteFromInt32(dataLen, 1);

            Array.Copy(data, 0, CommandBuffer, 11, dataLen);

            // Set after every other byte so the checksum covers them all.
            CommandBuffer[CommandBuffer.Length - 1] = (byte)CRCCalc.Calculate(CommandBuffer);
            Tag = tagID;
            // Data is copied in from index 11, and this value mirrors that offset.
            DataStartIndex = 11;
        }
    }
}
