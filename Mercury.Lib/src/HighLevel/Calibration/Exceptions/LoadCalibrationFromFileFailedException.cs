namespace Mercury.Lib.HighLevel.Calibration.Exceptions
{
    /// <summary>
    /// Raised when a calibration file cannot be parsed, code "Error 2010".
    /// </summary>
    public class LoadCalibrationFromFileFailedException : LibException
    {
        public LoadCalibrationFromFileFailedException()
            : base("Error 2010", LibString.loadCalibrationFromFileFailedError)
        {
        }
    }
}
