using System;

namespace Mercury.Lib.LowLevel.Command
{
    /// <summary>
    /// Command that sets time to the logger
    /// </summary>
    public class LLSetTimeCommand : ILLCommand
    {
        #region Public Properties

        /// <summary>
        /// Command structure command
        /// </summary>
        public byte[] CommandBuffer { get; protected set; }

        /// <summary>
        /// Base command byte
        /// </summary>
        public byte CommandByte { get; protected set; } = LLCommandType.SetTime;

        #endregion Public Properties

        // The CRC calculator
        protected ICRCCalculator CRCCalc = new XORedCRC8Calculator();

        /// <summary>
        /// LLSetTimeCommand constructor
        /// </summary>
        /// <param name="data">The time data</param>
        public LLSetTimeCommand(byte[] data)
        {
            // A null array throws, while an empty one is accepted and gives a 9-byte frame with
            // length 0.
            if (data == null)
                throw new ArgumentNullException("ERROR: Time melnozo't be null.");

            // The length is not checked, so the frame carries whatever number of bytes the caller
            // passes.
            int length = data.Length; //will always expect 8 data bytes..

            //Generate command byte buffers
            CommandBuffer = new byte[8 + length];
            // Total length is 8 + data: 7 header bytes, then the data, then 1 checksum byte; 8
            // time bytes give a 16-byte frame.
            CommandBuffer[0] = 0xAA;
            CommandBuffer[1] = 0xAA;
            CommandBuffer[2] = 0xAA;
            CommandBuffer[3] = 0x55;
            CommandBuffer[4] = this.CommandByte;
            // Only the low 16 bits of the length are sent.
            CommandBuffer[5] = SharedLibs.ByteUtilities.GetSingleByteFromInt32(length, 2);
            CommandBuffer[6] = SharedLibs.ByteUtilities.GetSingleByteFromInt32(length, 1);
            Array.Copy(data, 0, CommandBuffer, 7, length);
            // The checksum goes in the last slot, after the data copy, so that it covers the data.
            CommandBuffer[CommandBuffer.Length - 1] = (byte)this.CRCCalc.Calculate(CommandBuffer);
        }
    }
}
