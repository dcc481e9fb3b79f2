namespace Mercury.Lib.HighLevel.Tool
{
    /// <summary>
    /// Which reading a tool drives on its 4-20 mA output.
    /// </summary>
    public enum FourToTwentyOutput
    {
        Pressure1
    }
}
