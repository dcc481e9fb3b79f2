namespace Mercury.Lib.LowLevel.Command
{
    /// <summary>
    /// Computes the checksum of a command frame.
    /// </summary>
    public interface ICRCCalculator
    {
        uint Calculate(byte[] buffer);
    }
}
