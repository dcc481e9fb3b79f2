namespace Mercury.Lib.HighLevel.Calibration.Exceptions
{
    /// <summary>
    /// Raised when a calibration cannot be turned into its file or device image, code "Error 2011".
    /// </summary>
    public class DownloadCalibrationFailedException : LibException
    {
        public DownloadCalibrationFailedException()
            : base("Error 2011", LibString.downloadCalibrationFailedError)
        {
        }
    }
}
