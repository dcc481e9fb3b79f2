/*
 * Builds a transmit request whose payload is the EEPROM read command and a one-byte start address,
 * and keeps that address as Address.
 */
using Mercury.Lib.LowLevel.ZigBee;

namespace Mercury.Lib.LowLevel.Command.ZigBee
{
    /// <summary>
    /// Reads 128 EEPROM bytes from a node starting at a one-byte address.
    /// </summary>
    public class ZBLLReadEEPROM128BytesCommand : ZBLLTransmitRequest, ILLReadCommand
    {
        public int Address { get; protected set; }
        public int Length { get { return 128; } }

        /// <summary>
        /// Static so it can build the payload in the base constructor call, before the instance
        /// exists.
        /// </summary>
        protected static byte[] GetArgument(byte startingAddress)
        {
            return new byte[] { ZBLLCommandType.ReadEEPROM, startingAddress };
        }

        public ZBLLReadEEPROM128BytesCommand(ZBLoggerNode node, byte startingAddress)
            : base(node, GetArgument(startingAddress))
        {
            Address = startingAddress;
        }
    }
}
