namespace Mercury.Lib.HighLevel.Conversion
{
    /// <summary>
    /// Tool IDs the dump detection tests for. The values are accepted by
    /// MercuryHelper.IsToolSupported in the form (with or without sub-tool) DetectToolID checks
    /// them; the tree names no value except QUARTZ_SEISMIC (193).
    /// </summary>
    public static class Tool
    {
        public const byte VIBRATION = 6;
        public const byte HANDHELD = 7;
        public const byte SIXTEEN_CH = 12;
        public const byte SEVEN_CH_BURST = 20;
        public const byte FIVE_CH_XIP = 22;
        public const byte SERIES_12K = 64;
        public const byte HANDHELD_v3 = 67;
        public const byte QSIT = 128;
        public const byte QUARTZ_SEISMIC = 193;
        public const byte QUARTZ = 208;
    }

    /// <summary>
    /// Sub-tools of Tool.QUARTZ.
    /// </summary>
    public enum SubTool : byte
    {
        QUARTZ_Tool = 1,
        QUARTZ_Gauge = 2
    }

    /// <summary>
    /// Tool IDs (first byte of a dump header) the job-log conversion and header probes test for.
    /// </summary>
    public enum ToolID : byte
    {
        ToolEProPressureBurstFreq = 18,
        ToolEProToolIDSMART_QSIT = 130,
        ToolEProToolIDZipper_SIT = 131,
        BottleFaceID = 0xC7
    }

    /// <summary>
    /// Sub-tool IDs of pressure tools.
    /// </summary>
    public enum PressureSubToolType : byte
    {
        ToolEProPressureSubToolType1VAR = 0,
        ToolEProPressureSubToolType1 = 1,
        ToolEProPressureSubToolType3 = 3,
        ToolEProPressureSubToolType4 = 4,
        ToolEProPressureSubToolType5 = 5,
        ToolEProPressureSubToolType6 = 6
    }

    /// <summary>
    /// Sub-tool IDs of ToolID.BottleFaceID.
    /// </summary>
    public enum BottleFaceSubToolType : byte
    {
        BottleFaceSubToolType0 = 0,
        BottleFaceTubeSubToolType1 = 1
    }

    /// <summary>
    /// First byte of an 8-byte memory record: eight DATA_FF bytes end the data, eight Data00
    /// bytes are padding, and the header kinds open a job or a continued page.
    /// </summary>
    public enum MemoryDataIdentifiers : byte
    {
        Data00 = 0x00,
        DataJobContinuedHeader = 0x5A,
        DataJobHeader = 0xA5,
        DATA_FF = 0xFF
    }

    /// <summary>
    /// Unit code of a valve-tool log channel.
    /// </summary>
    public enum UnitValues : byte
    {
        CurrentUnits,
        TemperatureUnits,
        RateOfChangeUnits,
        NoUnits,
        PercentUnits,
        RateOfChangePercentageUnits,
        DistUnits
    }

    /// <summary>
    /// Header markers: InclinometerCalibrationMode is a mode byte; IfmSampleMode and
    /// VibrationConfigG are offsets into the 64-byte header.
    /// </summary>
    public enum CommStates : byte
    {
        InclinometerCalibrationMode = 0x05,
        IfmSampleMode = 0x30,
        VibrationConfigG = 0x31
    }

    /// <summary>
    /// Sample rate of a fast-sampling dump.
    /// </summary>
    public enum FastSamplingMode
    {
        HZ33,
        HZ62,
        HZ123,
        HZ242,
        HZ470
    }
}
