namespace Mercury.Lib.HighLevel.Calibration.Exceptions
{
    /// <summary>
    /// Raised when a Quartzdyne HEX calibration file cannot be loaded, code "Error 2014".
    /// </summary>
    public class LoadQuartzdyneCalibrationFailedException : LibException
    {
        public LoadQuartzdyneCalibrationFailedException()
            : base("Error 2014", LibString.loadQuartzdyneCalibrationFailedError)
        {
        }
    }
}
