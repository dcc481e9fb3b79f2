namespace Mercury.Lib.HighLevel.Calibration
{
    /// <summary>
    /// A calibration that turns pressure and temperature counts into temperature.
    /// </summary>
    public interface ICalculateTemperature
    {
        double CalculateTemperature(double xp, double xt);
    }
}
