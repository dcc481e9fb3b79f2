namespace Mercury.Lib.HighLevel.Conversion.SRO
{
    /// <summary>
    /// Start-time kind, byte 3 of an SRO job header.
    /// </summary>
    public enum StartTimeType : byte
    {
    }
}
