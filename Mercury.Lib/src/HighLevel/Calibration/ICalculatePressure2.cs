namespace Mercury.Lib.HighLevel.Calibration
{
    /// <summary>
    /// A calibration with a second pressure channel.
    /// </summary>
    public interface ICalculatePressure2
    {
        double CalculatePressure2(double xp, double xt);
    }
}
