namespace Mercury.Lib.HighLevel.Calibration
{
    /// <summary>
    /// A calibration with a second temperature channel.
    /// </summary>
    public interface ICalculateTemperature2
    {
        double CalculateTemperature2(double xp, double xt);
    }
}
