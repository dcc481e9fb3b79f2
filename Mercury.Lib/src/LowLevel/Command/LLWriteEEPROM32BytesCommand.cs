using System;

namespace Mercury.Lib.LowLevel.Command
{
    /// <summary>
    /// Command that writes 32 bytes to the eeprom memory
    /// </summary>
    public class LLWriteEEPROM32BytesCommand : ILLCommand
    {
        #region Public Properties

        /// <summary>
        /// Command structure command
        /// </summary>
        public byte[] CommandBuffer { get; protected set; }

        /// <summary>
        /// Base command byte
        /// </summary>
        public byte CommandByte { get; protected set; }

        #endregion Public Properties

        /// <summary>
        /// LLWriteEEPROM32BytesCommand constructor
        /// </summary>
        /// <param name="address">The address</param>
        /// <param name="data">Data to write to the address</param>
        public LLWriteEEPROM32BytesCommand(int address, byte[] data) : this(SharedLibs.ByteUtilities.GetSingleByteFromInt32(address, 2),
            SharedLibs.ByteUtilities.GetSingleByteFromInt32(address, 1), data)
        {
        }

        // The CRC calculator
        protected ICRCCalculator CRCCalc = new XORedCRC8Calculator();

        /// <summary>
        /// LLWriteEEPROM32BytesCommand constructor
        /// </summary>
        /// <param name="memAdd1">The middle memory address</param>
        /// <param name="memAdd0">The low memory address</param>
        /// <param name="data">Data to write to the address</param>
        public LLWriteEEPROM32BytesCommand(byte memAdd1, byte memAdd0, byte[] data)
        {
            // The data must be exactly 32 bytes; null throws first.
            if (data == null)
                throw new ArgumentNullException("ERROR: Melnozo't be null.");

            if (data.Length != 32)
                throw new ArgumentOutOfRangeException("ERROR: EEPROM data length must be 32 to write 32 bytes.");

            //Generate command byte buffers
            CommandBuffer = new byte[42];
            CommandBuffer[0] = 0xAA;
            CommandBuffer[1] = 0xAA;
            CommandBuffer[2] = 0xAA;
            CommandBuffer[3] = 0x55;
            // This overload always sends 0x13; the overload that takes a command byte sends the
            // caller's value in this slot.
            CommandBuffer[4] = this.CommandByte = LLCommandType.WriteEEPROM32Bytes; //D7 = 0 (configuration)
            CommandBuffer[5] = 0x00; //length- high
            // 0x22 = 34: two address bytes plus 32 data bytes.
            CommandBuffer[6] = 0x22; //length- low
            // The int overload keeps only the low 16 bits of the address.
            CommandBuffer[7] = memAdd1;
            CommandBuffer[8] = memAdd0;
            Array.Copy(data, 0, CommandBuffer, 9, 32);
            // The checksum goes at index 41, the last byte, after the data copy.
            CommandBuffer[41] = (byte)this.CRCCalc.Calculate(CommandBuffer);
        }

        /// <summary>
        /// LLWriteEEPROM32BytesCommand constructor
        /// </summary>
        /// <param name="address">The address</param>
        /// <param name="data">Data to write to the address</param>
        /// <param name="commandByte">Command byte to use</param>
        public LLWriteEEPROM32BytesCommand(int address, byte[] data, byte commandByte) : this(SharedLibs.ByteUtilities.GetSingleByteFromInt32(address, 2),
            SharedLibs.ByteUtilities.GetSingleByteFromInt32(address, 1), data, commandByte)
        {
        }

        /// <summary>
        /// LLWriteEEPROM32BytesCommand constructor
        /// </summary>
        /// <param name="memAdd1">The middle memory address</param>
        /// <param name="memAdd0">The low memory address</param>
        /// <param name="data">Data to write to the address</param>
        /// <param name="commandByte">Command byte to use</param>
        public LLWriteEEPROM32BytesCommand(byte memAdd1, byte memAdd0, byte[] data, byte commandByte)
        {
            // Same checks and layout as the fixed-command overload; only the command byte differs.
            if (data == null)
                throw new ArgumentNullException("ERROR: Melnozo't be null.");

            if (data.Length != 32)
                throw new ArgumentOutOfRangeException("ERROR: EEPROM data length must be 32 to write 32 bytes.");

            //Generate command byte buffers
            CommandBuffer = new byte[42];
            CommandBuffer[0] = 0xAA;
            CommandBuffer[1] = 0xAA;
            CommandBuffer[2] = 0xAA;
            CommandBuffer[3] = 0x55;
            // The caller's command byte is used as is, with no check against a list of supported
            // values.
            CommandBuffer[4] = this.CommandByte = commandByte;
            CommandBuffer[5] = 0x00; //length- high
            CommandBuffer[6] = 0x22; //length- low
            CommandBuffer[7] = memAdd1;
            CommandBuffer[8] = memAdd0;
            Array.Copy(data, 0, CommandBuffer, 9, 32);
            // The checksum is written last, so that it covers the chosen command byte and the
            // data.
            CommandBuffer[41] = (byte)this.CRCCalc.Calculate(CommandBuffer);
        }
    }
}
