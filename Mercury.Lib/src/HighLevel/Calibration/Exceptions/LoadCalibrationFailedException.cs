namespace Mercury.Lib.HighLevel.Calibration.Exceptions
{
    /// <summary>
    /// Raised when a calibration image read from a tool cannot be loaded, code "Error 2009".
    /// </summary>
    public class LoadCalibrationFailedException : LibException
    {
        public LoadCalibrationFailedException()
            : base("Error 2009", LibString.loadCalibrationFailedError)
        {
        }
    }
}
