namespace Mercury.Lib.HighLevel.Calibration
{
    /// <summary>
    /// A calibration that turns three axis counts into a rotation.
    /// </summary>
    public interface ICalculateRotation
    {
        double CalculateRotation(int rawx, int rawy, int rawz);
    }
}
