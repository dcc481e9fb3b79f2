using System;

namespace Mercury.Lib.LowLevel.Command
{
    /// <summary>
    /// Command that writes 16 bytes to the eeprom memory
    /// </summary>
    public class LLWriteEEPROM16BytesCommand : ILLCommand
    {
        #region Public Properties

        /// <summary>
        /// Command structure command
        /// </summary>
        public byte[] CommandBuffer { get; protected set; }

        /// <summary>
        /// Base command byte
        /// </summary>
        public byte CommandByte { get; protected set; } = LLCommandType.WriteEEPROM16Bytes;

        #endregion Public Properties

        // The CRC calculator
        protected ICRCCalculator CRCCalc = new XORedCRC8Calculator();

        /// <summary>
        /// LLWriteEEPROM16BytesCommand constructor
        /// </summary>
        /// <param name="startAddress">The starting address</param>
        /// <param name="data">Data to write to the address</param>
        public LLWriteEEPROM16BytesCommand(byte startAddress, byte[] data)
        {
            // The data must be exactly 16 bytes; null and any other size throw.
            if (data == null)
                throw new ArgumentNullException("ERROR: EEPROM melnozo't be null.");

            if (data.Length != 16)
                throw new ArgumentOutOfRangeException("ERROR: EEPROM data length must be 16 to write 16 bytes.");

            //Generate command byte buffers
            CommandBuffer = new byte[25];
            CommandBuffer[0] = 0xAA;
            CommandBuffer[1] = 0xAA;
            CommandBuffer[2] = 0xAA;
            CommandBuffer[3] = 0x55;
            CommandBuffer[4] = this.CommandByte;
            CommandBuffer[5] = 0x00; //length- high
            // 0x11 = 17: one address byte plus 16 data bytes.
            CommandBuffer[6] = 0x11; //length- low
            CommandBuffer[7] = startAddress;
            Array.Copy(data, 0, CommandBuffer, 8, 16);
            // Index 24 is the last byte, and the checksum is written after the data copy.
            CommandBuffer[24] = (byte)this.CRCCalc.Calculate(CommandBuffer);
        }
    }
}
