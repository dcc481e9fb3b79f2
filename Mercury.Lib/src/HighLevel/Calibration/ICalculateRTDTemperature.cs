namespace Mercury.Lib.HighLevel.Calibration
{
    /// <summary>
    /// A calibration that turns RTD counts into temperature.
    /// </summary>
    public interface ICalculateRTDTemperature
    {
        double CalculateRTDTemperature(uint counts);
    }
}
