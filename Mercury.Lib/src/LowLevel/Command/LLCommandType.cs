/*
 * Names the single-byte command codes of the low-level protocol and tells which codes are
 * recognised. Command builders place these constants at index 4 of their frames.
 * IsCommandSupported answers whether a raw byte matches one of them. The constants are grouped by
 * purpose, not by value, so declaration order says nothing about numeric order.
 */
namespace Mercury.Lib.LowLevel.Command
{
    /// <summary>
    /// Holds only constants and one static method; nothing here depends on an instance.
    /// </summary>
    public class LLCommandType
    {
        /// <summary>
        /// LLCommand also accepts NullResponse, so a zero command byte still yields a full 9-byte
        /// frame.
        /// </summary>
        public const byte NullResponse = 0x00;
        /// <summary>
        /// These are the read sizes used by the read builders. LLReadBytes4ByteAddressingCommand
        /// maps Read64Bytes, Read1024Bytes, Read8192Bytes and Read65536Bytes to lengths 0x40,
        /// 0x400, 0x2000 and 0x10000.
        /// </summary>
        public const byte Read64Bytes = 0x01;
        public const byte Read8192Bytes = 0x04;
        public const byte ReadEEPROM4096Bytes = 0x05;
        public const byte Read65536Bytes = 0x06;
        public const byte Read1024Bytes = 0x07;
        public const byte Write64Bytes = 0x10;
        public const byte Write256Bytes = 0x11;
        public const byte Write512Bytes = 0x12;
        public const byte WriteEEPROM32Bytes = 0x13;
        public const byte Write4Bytes = 0x1A;

        /// <summary>
        /// EraseSector heads the three sector erase frames, and LLEraseMicronMemoryCommand uses
        /// EraseJobs. EraseJobs and FormatMemory are the only bytes LLAsyncCommandWithoutWrite
        /// accepts.
        /// </summary>
        public const byte EraseSector = 0x20;
        public const byte EraseJobs = 0x21;
        public const byte FormatMemory = 0x2a;

        public const byte GetTime = 0x28;
        public const byte SetTime = 0x29;
        public const byte GetSample = 0x30;
        public const byte GetSampleReal = 0x31;
        public const byte GetDepth = 0x34;
        public const byte ZeroDepth = 0x35;
        public const byte GetToolID = 0x40;
        public const byte GetMemoryChipID = 0x48;
        public const byte OscillatorTest = 0x49;
        public const byte ReadQuartzdyneEEPROM256Bytes = 0x50;
        public const byte WriteQuartzdyneEEPROM32Bytes = 0x51;
        public const byte WriteEEPROM16Bytes = 0x5A;
        public const byte ReadEEPROM16Bytes = 0x5B;
        public const byte ReadSMARTBatteryVoltage = 0x85;
        public const byte GetSurfaceGaugeInfo = 0x90;
        public const byte PushCalibration = 0x91;
        public const byte StopLogging = 0x92;
        public const byte StartLogging = 0x93;
        public const byte RTCMode = 0x95;
        public const byte GetSmartSensorCalibration = 0x96;
        public const byte ReformatIFlash = 0x97;
        public const byte ReadIFlashBlock = 0x98;
        public const byte ReadTag = 0x99;
        public const byte WriteTag = 0x9A;
        public const byte ReadADCTemp = 0x9B;
        public const byte GetNetworkSettings = 0x9C;
        public const byte SetNetworkSettings = 0x9D;
        public const byte RebootBoard = 0x9E;
        public const byte ReadFirstByteOfSectors = 0xA0;

        /// <summary>
        /// Eight consecutive codes, 0xD0 through 0xD7, cover multi-gauge telemetry.
        /// </summary>
        public const byte TelemetryMultiGaugeRead64 = 0xD0;
        public const byte TelemetryMultiGaugeWrite64 = 0xD1;
        public const byte TelemetryMultiGaugeGetSample = 0xD2;
        public const byte TelemetryMultiGaugeGetAllSamples = 0xD3;
        public const byte TelemetryMultiGaugeGetToolInfo = 0xD4;
        public const byte TelemetryMultiGaugeRestartDevice = 0xD5;
        public const byte TelemetryMultiGaugeReadGaugeAddressFromSN = 0xD6;
        public const byte TelemetryMultiGaugeWriteGaugeAddressToSN = 0xD7;
        public const byte PauseLoggerLogging = 0xF1;
        public const byte StartLoggerLogging = 0xF2;
        public const byte CheckLoggerLoggingStatus = 0xF3;
        /// <summary>
        /// LLModbusPassThroughCommand uses ModBusPassThrough as its default command byte.
        /// </summary>
        public const byte ModBusPassThrough = 0xF4;
        public const byte ResetModbusLogger = 0xF5;
        public const byte PermanentBoxDisableInterToolBus = 0xF6;
        /// <summary>
        /// TestingInterface is the only constant that IsCommandSupported does not list, so it
        /// reports false for 0xFF.
        /// </summary>
        public const byte TestingInterface = 0xff;

        /// <summary>
        /// Returns true for every constant declared above except TestingInterface, and false for
        /// any byte with no constant, such as 0x02 or 0x22. The constants appear as case labels,
        /// and the compiler rejects two labels with the same value. So a new code that collides
        /// with an existing one fails to build once it is added here.
        /// </summary>
        public static bool IsCommandSupported(byte command)
        {
            switch (command)
            {
                case NullResponse:
                case Read64Bytes:
                case Read8192Bytes:
                case ReadEEPROM4096Bytes:
                case Read65536Bytes:
                case Read1024Bytes:
                case Write64Bytes:
                case Write256Bytes:
                case Write512Bytes:
                case WriteEEPROM32Bytes:
                case Write4Bytes:
                case EraseSector:
                case EraseJobs:
                case FormatMemory:
                case GetTime:
                case SetTime:
                case GetSample:
                case GetSampleReal:
                case GetDepth:
                case ZeroDepth:
                case GetToolID:
                case GetMemoryChipID:
                case ReadADCTemp:
                case OscillatorTest:
                case ReadSMARTBatteryVoltage:
                case ReadQuartzdyneEEPROM256Bytes:
                case WriteQuartzdyneEEPROM32Bytes:
                case WriteEEPROM16Bytes:
                case ReadEEPROM16Bytes:
                case ReadFirstByteOfSectors:
                case RTCMode:
                case GetSmartSensorCalibration:
                case GetSurfaceGaugeInfo:
                case PushCalibration:
                case ReformatIFlash:
                case ReadIFlashBlock:
                case ReadTag:
                case WriteTag:
                case GetNetworkSettings:
                case SetNetworkSettings:
                case RebootBoard:
                case StartLogging:
                case StopLogging:
                case TelemetryMultiGaugeRead64:
                case TelemetryMultiGaugeWrite64:
                case TelemetryMultiGaugeGetSample:
                case TelemetryMultiGaugeGetAllSamples:
                case TelemetryMultiGaugeGetToolInfo:
                case TelemetryMultiGaugeRestartDevice:
                case TelemetryMultiGaugeReadGaugeAddressFromSN:
                case TelemetryMultiGaugeWriteGaugeAddressToSN:
                case PauseLoggerLogging:
                case StartLoggerLogging:
                case CheckLoggerLoggingStatus:
                case ModBusPassThrough:
                case ResetModbusLogger:
                case PermanentBoxDisableInterToolBus:
                    return true;
                default:
                    return false;
            }
        }
    }
}
