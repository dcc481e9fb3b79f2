namespace Mercury.Lib.LowLevel.Command
{
    /// <summary>
    /// Command that sends testing commands to the attached device
    /// </summary>
    public class LLTestingInterfaceCommand : ILLCommand
    {
        #region Public Properties

        /// <summary>
        /// Command structure command
        /// </summary>
        public byte[] CommandBuffer { get; protected set; }

        /// <summary>
        /// Base command byte
        /// </summary>
        public byte CommandByte { get; protected set; } = LLCommandType.TestingInterface;

        #endregion Public Properties

        // The CRC calculator
        protected ICRCCalculator CRCCalc = new XORedCRC8Calculator();

        /// <summary>
        /// LLTestingInterfaceCommand constructor
        /// </summary>
        /// <param name="testingCommand">The testing command</param>
        public LLTestingInterfaceCommand(byte testingCommand)
        {
            // Frame of 9 bytes with a 1-byte payload holding only the test code.
            CommandBuffer = new byte[9];
            CommandBuffer[0] = 0xAA;
            CommandBuffer[1] = 0xAA;
            CommandBuffer[2] = 0xAA;
            CommandBuffer[3] = 0x55;
            CommandBuffer[4] = this.CommandByte;
            CommandBuffer[5] = 0x00; //length- high
            CommandBuffer[6] = 0x01; //length- low
            CommandBuffer[7] = testingCommand;
            // The checksum is written last over indices 0 to 7.
            CommandBuffer[8] = (byte)this.CRCCalc.Calculate(CommandBuffer); //no data
        }

        /// <summary>
        /// LLTestingInterfaceCommand constructor
        /// </summary>
        /// <param name="testingCommand">The testing command</param>
        /// <param name="dataByte">Data byte</param>
        public LLTestingInterfaceCommand(byte testingCommand, byte dataByte)
        {
            // The two-byte variant: the payload is the test code followed by one data byte, so the
            // length field is 2.
            CommandBuffer = new byte[10];
            CommandBuffer[0] = 0xAA;
            CommandBuffer[1] = 0xAA;
            CommandBuffer[2] = 0xAA;
            CommandBuffer[3] = 0x55;
            CommandBuffer[4] = this.CommandByte;
            CommandBuffer[5] = 0x00; //length- high
            CommandBuffer[6] = 0x02; //length- low
            CommandBuffer[7] = testingCommand;
            CommandBuffer[8] = dataByte;
            // The checksum covers the test code and the data byte; it must be written after both.
            CommandBuffer[9] = (byte)this.CRCCalc.Calculate(CommandBuffer); 
        }
    }
}
