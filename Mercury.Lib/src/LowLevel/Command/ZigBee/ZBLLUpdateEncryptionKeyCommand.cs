/*
 * Sends a new encryption key to a logger node: the UpdateEndDeviceEncryptionKey byte followed by
 * the bytes ByteUtilities.ConvertStringToByteArray returns for the key string with argument 8. No
 * count check is made here.
 */
using System.Collections.Generic;
using Mercury.Lib.LowLevel.ZigBee;
using SharedLibs;

namespace Mercury.Lib.LowLevel.Command.ZigBee
{
    public class ZBLLUpdateEncryptionKeyCommand : ZBLLTransmitRequest, ILLCommand
    {
        protected static byte[] GetArgument(string encryptionKey)
        {
            List<byte> args = new List<byte>() { ZBLLCommandType.UpdateEndDeviceEncryptionKey };
            args.AddRange(ByteUtilities.ConvertStringToByteArray(encryptionKey, 8));
            return args.ToArray();
        }

        public ZBLLUpdateEncryptionKeyCommand(ZBLoggerNode node, string encryptionKey)
            : base(node, GetArgument(encryptionKey))
        { }
    }
}
