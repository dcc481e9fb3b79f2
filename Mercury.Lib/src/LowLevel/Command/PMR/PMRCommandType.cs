/*
 * Lists the command bytes of the PMR protocol and tells whether a given byte is one of them.
 */
namespace Mercury.Lib.LowLevel.Command.PMR
{
    public class PMRCommandType
    {
        public const byte GetFileList = 0x80;
        public const byte ReceiveFileList = 0x81;

        public const byte GetFile = 0x82;
        public const byte ReceiveBlock = 0x84;
        public const byte GetNextBlock = 0x85;
        public const byte ResendData = 0x86;

        public const byte SyncClock = 0x8a;
        public const byte ReceiveMessage = 0x8b;

        /// <summary>
        /// Returns true for each of the eight constants above and false for any other byte, such as
        /// 0x83 or 0x87. PMRCommand itself builds only three of them: GetFileList, GetNextBlock and
        /// GetFile.
        /// </summary>
        public static bool IsCommandSupported(byte commandByte)
        {
            switch (commandByte)
            {
                case PMRCommandType.GetFileList:
                case PMRCommandType.ReceiveFileList:
                case PMRCommandType.GetFile:
                case PMRCommandType.ReceiveBlock:
                case PMRCommandType.GetNextBlock:
                case PMRCommandType.ResendData:
                case PMRCommandType.SyncClock:
                case PMRCommandType.ReceiveMessage:
                    return true;

                default:
                    return false;
            }
        }
    }   // class
}
