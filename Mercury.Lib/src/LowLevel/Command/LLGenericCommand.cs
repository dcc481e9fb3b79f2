/*
 * Turns either a prebuilt frame or a command byte plus payload into an ILLCommand. The payload
 * form builds the same preamble, count and checksum frame as the fixed builders, sized to fit the
 * payload.
 */
using System;
using SharedLibs;

namespace Mercury.Lib.LowLevel.Command
{
    public class LLGenericCommand : ILLCommand
    {
        #region Protected Data Members

        protected ICRCCalculator CRCCalc = new XORedCRC8Calculator();

        #endregion Protected Data Members

        #region Public Data Members

        public byte[] CommandBuffer
        {
            get;
            protected set;
        }

        public byte CommandByte
        {
            get;
            protected set;
        }

        #endregion Public Data Members

        /// <summary>
        /// Create the command based off an exisitng byte array.
        /// </summary>
        /// <param name="comBytes">Command bytes.</param>
        public LLGenericCommand(byte[] comBytes)
        {
            // Keeps the caller's array itself, not a copy, and checks neither preamble nor
            // checksum. A null array, or one shorter than 5 bytes, fails on the next line.
            CommandBuffer = comBytes;
            CommandByte = CommandBuffer[4];
        }

        public LLGenericCommand(byte commandID, byte[] payload)
        {
            int s = payload.Length;
            // The frame adds eight bytes around the payload: seven before it and one checksum
            // after. For example, a 3-byte payload gives an 11-byte buffer with the checksum at
            // index 10.
            CommandBuffer = new byte[s + 8];
            CommandBuffer[0] = 0xAA;
            CommandBuffer[1] = 0xAA;
            CommandBuffer[2] = 0xAA;
            CommandBuffer[3] = 0x55;
            CommandBuffer[4] = CommandByte = commandID;
            CommandBuffer[5] = ByteUtilities.GetSingleByteFromInt32(s, 2);
            CommandBuffer[6] = ByteUtilities.GetSingleByteFromInt32(s, 1);
            Array.Copy(payload, 0, CommandBuffer, 7, s);
            CommandBuffer[CommandBuffer.Length - 1] = (byte)CRCCalc.Calculate(CommandBuffer);
        }
    }
}
