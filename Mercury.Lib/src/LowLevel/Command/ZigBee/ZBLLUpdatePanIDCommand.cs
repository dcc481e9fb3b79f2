/*
 * Sends a new PAN ID to a logger node as the UpdateEndDevicePanID byte followed by the bytes
 * ByteUtilities.ConvertStringToByteArray returns for the ID string with argument 8; nothing here
 * checks their count.
 */
using System.Collections.Generic;
using Mercury.Lib.LowLevel.ZigBee;
using SharedLibs;

namespace Mercury.Lib.LowLevel.Command.ZigBee
{
    public class ZBLLUpdatePanIDCommand : ZBLLTransmitRequest, ILLCommand
    {
        protected static byte[] GetArgument(string panID)
        {
            List<byte> args = new List<byte>() { ZBLLCommandType.UpdateEndDevicePanID };
            args.AddRange(ByteUtilities.ConvertStringToByteArray(panID, 8));
            return args.ToArray();
        }

        public ZBLLUpdatePanIDCommand(ZBLoggerNode node, string panID)
            : base(node, GetArgument(panID))
        { }
    }
}
