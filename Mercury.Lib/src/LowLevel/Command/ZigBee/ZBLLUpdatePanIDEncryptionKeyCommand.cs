/*
 * Sends a PAN ID and an encryption key to a logger node in one transmit request; each string is
 * turned into bytes with ByteUtilities.ConvertStringToByteArray and argument 8.
 */
using System.Collections.Generic;
using Mercury.Lib.LowLevel.ZigBee;
using SharedLibs;

namespace Mercury.Lib.LowLevel.Command.ZigBee
{
    public class ZBLLUpdatePanIDEncryptionKeyCommand : ZBLLTransmitRequest, ILLCommand
    {
        protected static byte[] GetArgument(string panID, string encryptionKey)
        {
            List<byte> args = new List<byte>() { ZBLLCommandType.UpdateEndDevicePanIDEncryptionKey };
            // The PAN ID bytes come right after the command byte, ahead of the key bytes.
            args.AddRange(ByteUtilities.ConvertStringToByteArray(panID, 8));
            args.AddRange(ByteUtilities.ConvertStringToByteArray(encryptionKey, 8));
            return args.ToArray();
        }

        public ZBLLUpdatePanIDEncryptionKeyCommand(ZBLoggerNode node, string panID, string encryptionKey)
            : base(node, GetArgument(panID, encryptionKey))
        { }
    }
}
