namespace Mercury.Lib.LowLevel.Command.PMR
{
    /// <summary>
    /// Command to synchronize the clock on the PMR.
    /// </summary>
    public class PMRSyncClockCommand : ILLCommand
    {
        /// <summary>
        /// The Command Buffer
        /// </summary>
        public byte[] CommandBuffer { get; protected set; }

        /// <summary>
        /// So the CLickScript knows what set of commands are being sent
        /// </summary>
        public byte CommandByte { get; protected set; }

        /// <summary>
        /// Constructs the Set Clock Command for the PMR's. Fills the initial command bytes
        /// with the header bytes and then population with the date and time values.
        /// </summary>
        /// <param name="time">time to send.</param>
        public PMRSyncClockCommand(System.DateTime time)
        {
            // Fifteen bytes: a nine-byte header ending in the command byte, then six one-byte date
            // and time fields.
            CommandBuffer = new byte[15];
            CommandBuffer[0] = (byte)0xaa;
            CommandBuffer[1] = (byte)0xaa;
            CommandBuffer[2] = (byte)0xaa;
            CommandBuffer[3] = (byte)0xaa;
            CommandBuffer[4] = (byte)0x00;
            CommandBuffer[5] = (byte)0x00;
            CommandBuffer[6] = (byte)0x00;
            CommandBuffer[7] = (byte)0x07;
            // CommandByte is set here so it always matches the byte actually sent.
            CommandBuffer[8] = CommandByte = PMRCommandType.SyncClock;
            // The year is sent as an offset from 2000, so 2024 goes out as 24; years outside 2000
            // to 2255 wrap when cast to a byte.
            CommandBuffer[9] = (byte)(time.Year - 2000);
            CommandBuffer[10] = (byte)(time.Month);
            CommandBuffer[11] = (byte)(time.Day);
            CommandBuffer[12] = (byte)(time.Hour);
            CommandBuffer[13] = (byte)(time.Minute);
            CommandBuffer[14] = (byte)(time.Second);
        }
    }
}
