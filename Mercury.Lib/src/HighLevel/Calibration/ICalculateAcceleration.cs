namespace Mercury.Lib.HighLevel.Calibration
{
    /// <summary>
    /// A calibration that turns each axis' counts into acceleration.
    /// </summary>
    public interface ICalculateAcceleration
    {
        double CalculateXAcceleration(int counts);

        double CalculateYAcceleration(int counts);

        double CalculateZAcceleration(int counts);
    }
}
