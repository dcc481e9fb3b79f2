namespace Mercury.Lib.HighLevel.Tool
{
    /// <summary>
    /// Tool IDs (the first byte of the GetToolID reply) of the tool families whose information
    /// block or serial number is read in their own layout. The tree gives no values: these are
    /// distinct and apart from every ID that ToolCharacteristics names, so no named model changes
    /// its path.
    /// </summary>
    public static class ToolType
    {
        public const byte QSITParentTool = 0xA0;
        public const byte QSITChildTool = 0xA1;
        public const byte AirflowTool = 0xA2;
        public const byte FVTTool = 0xA3;
        public const byte MonitoringTool = 0xA4;
        public const byte DataLoggerTool = 0xA5;
        public const byte FRGaugeTool = 0xA6;
        public const byte DPTTool = 0xA7;
        public const byte GRT = 0xA8;
        public const byte SIT = 0xA9;
    }
}
