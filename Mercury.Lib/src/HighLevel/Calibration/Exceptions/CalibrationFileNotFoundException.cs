namespace Mercury.Lib.HighLevel.Calibration.Exceptions
{
    /// <summary>
    /// Raised with code "Error 2012" when a calibration file, or a file that goes with it, is missing.
    /// </summary>
    public class CalibrationFileNotFoundException : LibException
    {
        public CalibrationFileNotFoundException(string file)
            : base("Error 2012", string.Format(LibString.calibrationFileNotFoundError, file))
        {
        }

        /// <summary>
        /// The companion file <paramref name="missing"/> of <paramref name="cff"/> is missing; the
        /// message names the missing file and, in brackets, the calibration file.
        /// </summary>
        public CalibrationFileNotFoundException(string missing, string cff)
            : base("Error 2012", string.Format(LibString.calibrationFileNotFoundError, missing) + " (" + cff + ")")
        {
        }
    }
}
