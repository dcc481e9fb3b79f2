/*
 * Sends a new serial number to a logger node: the WriteSerialNumber byte followed by the bytes
 * ByteUtilities.ConvertStringToByteArray returns for the string with argument 8, inside a transmit
 * request.
 */
using System.Collections.Generic;
using Mercury.Lib.LowLevel.ZigBee;
using SharedLibs;

namespace Mercury.Lib.LowLevel.Command.ZigBee
{
    public class ZBLLWriteSerialNumberCommand : ZBLLTransmitRequest
    {
        protected static byte[] GetArgument(string serialNumber)
        {
            List<byte> args = new List<byte>() { ZBLLCommandType.WriteSerialNumber };
            args.AddRange(ByteUtilities.ConvertStringToByteArray(serialNumber, 8));
            return args.ToArray();
        }

        public ZBLLWriteSerialNumberCommand(ZBLoggerNode node, string serialNumber)
            : base(node, GetArgument(serialNumber))
        { }
    }
}
