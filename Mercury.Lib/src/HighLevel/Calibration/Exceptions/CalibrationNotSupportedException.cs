namespace Mercury.Lib.HighLevel.Calibration.Exceptions
{
    /// <summary>
    /// Raised when a calibration image carries a version this library does not know, code "Error 2013".
    /// </summary>
    public class CalibrationNotSupportedException : LibException
    {
        public CalibrationNotSupportedException()
            : base("Error 2013", LibString.calibrationNotSupported)
        {
        }
    }
}
