/*
 * Defines the command bytes that go first among the argument bytes of a ZigBee transmit request to
 * a logger node.
 */
namespace Mercury.Lib.LowLevel.Command.ZigBee
{
    public class ZBLLCommandType
    {
        /// <summary>
        /// ZBLLTransmitRequest copies the first argument byte into CommandByte, so that property
        /// reports one of these values.
        /// </summary>
        public const byte NullResponse = 0x00;

        public const byte Read128Bytes = 0x0a;
        public const byte Write128Bytes = 0x1a;
        public const byte EraseSector = 0x20;

        /// <summary>
        /// Same value as in SSLLCommandType; NullResponse, GetToolID, Bootload and the two
        /// serial-number commands also match.
        /// </summary>
        public const byte GetSampleCounts = 0x30;
        public const byte GetToolID = 0x40;

        public const byte Bootload = 0x67;

        /// <summary>
        /// These values are also PMR command bytes, but here they travel in ZigBee transmit frames
        /// rather than PMR frames.
        /// </summary>
        public const byte StartContinousSamplingWithRate = 0x80;
        public const byte StartContinousSampling = 0x81;
        public const byte StopContinousSampling = 0x82;
        public const byte UpdateRate = 0x83;

        public const byte ReadEEPROM = 0x90;
        public const byte WriteEEPROM = 0x91;

        public const byte ReadSerialNumber = 0x92;
        public const byte WriteSerialNumber = 0x93;

        public const byte GetRealSample = 0xa0;
        public const byte GetRealSampleWithRate = 0xa1;

        public const byte UpdateEndDevicePanID = 0xb0;
        public const byte UpdateEndDeviceEncryptionKey = 0xb1;
        public const byte AlwaysOnMode = 0xb2;
        public const byte CyclicSleepMode = 0xb3;
        public const byte UpdateEndDevicePanIDEncryptionKey = 0xb4;
        public const byte UpdateSleepPeriod = 0xb5;
    }   // class
}
