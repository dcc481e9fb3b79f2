namespace Mercury.Lib.HighLevel.Calibration
{
    /// <summary>
    /// A calibration that turns pressure and temperature counts into pressure.
    /// </summary>
    public interface ICalculatePressure
    {
        double CalculatePressure(double xp, double xt);
    }
}
