namespace Mercury.Lib.HighLevel.Calibration
{
    /// <summary>
    /// A calibration that corrects a pressure for the atmosphere.
    /// </summary>
    public interface IAtmosphericCorrection
    {
        double CompensatePressure(double zint, double maxcalp);
    }
}
