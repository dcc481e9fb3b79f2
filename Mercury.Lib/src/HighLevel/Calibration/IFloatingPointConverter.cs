namespace Mercury.Lib.HighLevel.Calibration
{
    /// <summary>
    /// Converts a coefficient between its device bytes, its file text and a double.
    /// </summary>
    public interface IFloatingPointConverter
    {
        double ConvertFromBytes(byte[] buffer, int startIndex);

        double ConvertFromString(string value);

        byte[] ConvertToBytes(double value);
    }
}
