/*
 * Writes 128 bytes to a logger node's EEPROM from a one-byte starting address, sending the
 * WriteEEPROM byte, the address and the data in a transmit request.
 */
using System;
using Mercury.Lib.LowLevel.ZigBee;

namespace Mercury.Lib.LowLevel.Command.ZigBee
{
    public class ZBLLWriteEEPROM128BytesCommand : ZBLLTransmitRequest, ILLWriteCommand
    {
        public int Address { get; protected set; }
        public int Length { get { return 128; } }
        public int DataStartIndex     // start of bytes being written for Encrypt
        {
            // 19 = 3 wrapper bytes + 14 transmit-request bytes + 2 argument bytes before the data.
            get { return 19; }
        }

        protected static byte[] GetArgument(byte startingAddress, byte[] eepromBytes)
        {
            // Checked in GetArgument ahead of the base constructor, so bad input throws before any
            // frame exists.
            if(eepromBytes == null)
                throw new ArgumentNullException("EEPROM bytes can't be null.");

            if(eepromBytes.Length != 128)
                throw new ArgumentException("Invalid length: EEPROM bytes must be 128 bytes.");

            byte[] args = new byte[2 + eepromBytes.Length];
            args[0] = ZBLLCommandType.WriteEEPROM;
            args[1] = startingAddress;
            Array.Copy(eepromBytes, 0, args, 2, eepromBytes.Length);

            return args;
        }

        public ZBLLWriteEEPROM128BytesCommand(ZBLoggerNode node, byte startingAddress, byte[] eepromBytes)
            : base(node, GetArgument(startingAddress, eepromBytes))
        {
            // Address can only be 0 to 255 here.
            Address = startingAddress;
        }
    }
}
