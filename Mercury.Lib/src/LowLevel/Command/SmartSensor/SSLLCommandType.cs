/*
 * Defines the smart-sensor command bytes and a test for whether a byte is one of them.
 */
namespace Mercury.Lib.LowLevel.Command.SmartSensor
{
    public class SSLLCommandType
    {
        public const byte NullResponse = 0x00;
        public const byte GetSampleCoilForce = 0x01;
        public const byte GetSampleCounts = 0x30;
        public const byte GetToolID = 0x40;
        public const byte Bootload = 0x67;

        public const byte ReadSerialNumber = 0x92;
        public const byte WriteSerialNumber = 0x93;
        public const byte ReadCalibration = 0x94;
        public const byte WriteCalibration = 0x95;

        /// <summary>
        /// Returns true for all nine constants above, including Bootload and the two write
        /// commands, which SSLLCommand does not build; any other byte gives false. ZBLLCommandType
        /// repeats six of these values.
        /// </summary>
        public static bool IsSupportedCommand(byte commandByte)
        {
            switch (commandByte)
            {
                case SSLLCommandType.NullResponse:
                case SSLLCommandType.GetSampleCoilForce:

                case SSLLCommandType.GetSampleCounts:
                case SSLLCommandType.GetToolID:
                case SSLLCommandType.Bootload:

                case SSLLCommandType.ReadSerialNumber:
                case SSLLCommandType.WriteSerialNumber:
                case SSLLCommandType.ReadCalibration:
                case SSLLCommandType.WriteCalibration:

                    return true;

                default:
                    return false;
            }
        }
    }   // class
}
