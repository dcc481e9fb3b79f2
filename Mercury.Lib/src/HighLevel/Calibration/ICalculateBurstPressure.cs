namespace Mercury.Lib.HighLevel.Calibration
{
    /// <summary>
    /// A burst-gauge calibration: burst, absolute and delta pressure, and the counts back from pressure.
    /// </summary>
    public interface ICalculateBurstPressure
    {
        double CalculateBurstPressure(double xbp, double xt);

        double CalculateAbsolutePressure(uint bpx);

        uint CalculateAbsolutePressureCounts(double bpr);

        double CalculateDeltaPressure(uint bpx);

        uint CalculateDeltaPressureCounts(double bpr);
    }
}
