namespace Mercury.Lib.HighLevel.Tool
{
    /// <summary>
    /// Addresses in the memory of QSIT-family tools. The information block runs from
    /// PersistentParameters to Notes in 32 blocks of 64 bytes (its serial number first); Airflow
    /// tools hold the same layout shifted by EAParameters, followed by the ADC limit block.
    /// </summary>
    public static class QSITParentToolFRAMMemoryLocations
    {
        public const int PersistentParameters = 0x0000;
        public const int SerialNumber = PersistentParameters;
        public const int Notes = 0x07C0;
        public const int ADCLimitTestParameters = 0x0800;
        public const int EAParameters = 0x1000;
    }

    /// <summary>
    /// Memory pages of fuel-rod gauge tools, given as the top byte of a 4-byte address.
    /// </summary>
    public static class Fuel_Rod_MemoryLocations
    {
        public const byte UserDataPage = 0x10;
    }
}
