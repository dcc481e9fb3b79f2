namespace Mercury.Lib.HighLevel.Calibration
{
    /// <summary>
    /// A calibration with an image for a Modbus gauge.
    /// </summary>
    public interface IModbusBytes
    {
        byte[] GetModbusBytes();
    }
}
