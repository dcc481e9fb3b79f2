namespace Mercury.Lib.HighLevel.Calibration
{
    /// <summary>
    /// A calibration that turns three axis counts into an angle.
    /// </summary>
    public interface ICalculateAngle
    {
        double CalculateAngle(int rawx, int rawy, int rawz);
    }
}
