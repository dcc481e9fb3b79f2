/*
 * Builds the fixed 9-byte frame for commands that carry one constant payload byte. The frame is
 * the preamble 0xAA 0xAA 0xAA 0x55, the command byte, 0x00 0x01 in the two count positions,
 * payload 0xFA, then a one-byte checksum. The constructor accepts only the listed command bytes
 * and throws ArgumentException for any other, so an instance always holds a complete frame.
 */
using System;

namespace Mercury.Lib.LowLevel.Command
{
    public class LLCommand : ILLCommand
    {
        #region Protected Data Members

        /// <summary>
        /// The field initializer runs before the constructor body, so the calculator is ready when
        /// the checksum is computed. Replacing it afterwards does not rewrite the stored checksum
        /// byte.
        /// </summary>
        protected ICRCCalculator CRCCalc = new XORedCRC8Calculator();

        #endregion Protected Data Members

        #region Public Data Members

        public byte[] CommandBuffer
        {
            get;
            protected set;
        }

        public byte CommandByte
        {
            get;
            protected set;
        }

        #endregion Public Data Members

        public LLCommand(byte commandByte)
        {
            switch (commandByte)
            {
                case LLCommandType.NullResponse:
                case LLCommandType.EraseJobs:
                case LLCommandType.GetTime:
                case LLCommandType.FormatMemory:
                case LLCommandType.GetSample:
                case LLCommandType.GetSampleReal:
                case LLCommandType.GetDepth:
                case LLCommandType.ZeroDepth:
                case LLCommandType.GetToolID:
                case LLCommandType.GetMemoryChipID:
                case LLCommandType.OscillatorTest:
                case LLCommandType.ReadQuartzdyneEEPROM256Bytes:
                case LLCommandType.GetSurfaceGaugeInfo:
                case LLCommandType.PushCalibration:
                case LLCommandType.ReformatIFlash:
                case LLCommandType.ReadIFlashBlock:
                case LLCommandType.ReadADCTemp:
                case LLCommandType.RebootBoard:
                case LLCommandType.StopLogging:
                case LLCommandType.StartLogging:
                case LLCommandType.ReadSMARTBatteryVoltage:
                case LLCommandType.PauseLoggerLogging:
                case LLCommandType.StartLoggerLogging:
                case LLCommandType.CheckLoggerLoggingStatus:
                case LLCommandType.ModBusPassThrough:
                case LLCommandType.ResetModbusLogger:
                case LLCommandType.PermanentBoxDisableInterToolBus:
                    CommandBuffer = new byte[9];
                    CommandBuffer[0] = 0xAA;
                    CommandBuffer[1] = 0xAA;
                    CommandBuffer[2] = 0xAA;
                    CommandBuffer[3] = 0x55;
                    // One chained assignment sets both the property and index 4, so they always
                    // agree.
                    CommandBuffer[4] = CommandByte = commandByte;
                    CommandBuffer[5] = 0x00;
                    CommandBuffer[6] = 0x01;
                    CommandBuffer[7] = 0xFA;
                    // This runs last, over the whole array while index 8 still holds its default
                    // zero. Changing any byte after this would leave the stored checksum stale.
                    // The result is narrowed to one byte.
                    CommandBuffer[8] = (byte)CRCCalc.Calculate(CommandBuffer);
                    break;
                default:
                    throw new ArgumentException(string.Format("ERROR: Command byte 0x{0:X2} isn't supported by {1}.", commandByte, GetType().Name));
            }
        }
    }
}
