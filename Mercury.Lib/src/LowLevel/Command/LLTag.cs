namespace Mercury.Lib.LowLevel.Command
{
    /// <summary>
    /// Definition class for IFLASH tag ID's
    /// </summary>
    public class LLTag
    {
        /// <summary>IFlash TagID</summary>
        public const ushort SerialNumber = 1;
        /// <summary>IFlash TagID</summary>
        public const ushort TAT = 2;
        /// <summary>IFlash TagID</summary>
        public const ushort BadChipsTable = 3;
        /// <summary>IFlash TagID</summary>
        public const ushort FlashChipInfo = 4;

        /// <summary>IFlash TagID</summary>
        public const ushort JobSectorSize = 5;
        /// <summary>IFlash TagID</summary>
        public const ushort LastDownloaded = 6;
        /// <summary>IFlash TagID</summary>
        public const ushort PrevEraseTime = 7;
        /// <summary>IFlash TagID</summary>
        public const ushort RedundantMemory = 10;
        /// <summary>IFlash TagID</summary>
        public const ushort ProgramTable = 20;
        /// <summary>IFlash TagID</summary>
        public const ushort ProgramDate = 21;
        /// <summary>IFlash TagID</summary>
        public const ushort Calibration = 30;
        /// <summary>IFlash TagID</summary>
        public const ushort CalibrationDate = 31;
        /// <summary>IFlash TagID</summary>
        public const ushort MaxCalPressure = 32;
        /// <summary>IFlash TagID</summary>
        public const ushort MaxCalTemperature = 33;
        /// <summary>IFlash TagID</summary>
        public const ushort ADCGain = 34;
        /// <summary>IFlash TagID</summary>
        public const ushort DateFormat = 40;
        /// <summary>IFlash TagID</summary>
        public const ushort TimeColumnUnits = 41;
        /// <summary>IFlash TagID</summary>
        public const ushort TimeUnits = 42;
        /// <summary>IFlash TagID</summary>
        public const ushort PressureUnits = 43;
        /// <summary>IFlash TagID</summary>
        public const ushort TemperatureUnits = 44;
        /// <summary>IFlash TagID</summary>
        public const ushort TensionUnits = 45;
        /// <summary>IFlash TagID</summary>
        public const ushort RTCREF0 = 60;
        /// <summary>IFlash TagID</summary>
        public const ushort RTCLFXT = 61;
        /// <summary>IFlash TagID</summary>
        public const ushort Notes = 100;
        /// <summary>IFlash TagID</summary>
        public const ushort Labels = 101;

        /// <summary>IFlash TagID</summary>
        public const ushort ModbusConfiguration = 300;
        /// <summary>IFlash TagID</summary>
        public const ushort CommunicationMode = 301;
        /// <summary>IFlash TagID</summary>
        public const ushort TorletixMapperDeviceSettings = 320;
        /// <summary>IFlash TagID</summary>
        public const ushort TorletixMapperGaugeSettings = 321;

    }
}
