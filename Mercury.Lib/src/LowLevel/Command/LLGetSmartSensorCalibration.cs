/*
 * Builds a 9-byte GetSmartSensorCalibration frame whose one payload byte selects the sensor. The
 * frame has the usual preamble, count 0x00 0x01 and trailing checksum.
 */
namespace Mercury.Lib.LowLevel.Command
{
    public class LLGetSmartSensorCalibration : ILLCommand
    {
        #region Protected Data Members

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

        public LLGetSmartSensorCalibration(byte sensor)
        {
            CommandBuffer = new byte[9];
            CommandBuffer[0] = 0xAA;
            CommandBuffer[1] = 0xAA;
            CommandBuffer[2] = 0xAA;
            CommandBuffer[3] = 0x55;
            CommandBuffer[4] = CommandByte = LLCommandType.GetSmartSensorCalibration;
            CommandBuffer[5] = 0x00;
            CommandBuffer[6] = 0x01;
            // The sensor byte is not checked, so any value 0 to 255 is accepted. It fills the slot
            // that LLCommand fills with 0xFA.
            CommandBuffer[7] = sensor;
            CommandBuffer[8] = (byte)CRCCalc.Calculate(CommandBuffer);
        }
    }
}
