/*
 * Thrown when the only open log file fails a write; carries its name and Error 1315.
 */
namespace Mercury.Lib.HighLevel.DepthTension.Exceptions
{
    public class DTFailedToWriteSample : LibException
    {
        public DTFailedToWriteSample(string filename, System.Exception ex) : base("Error 1315", string.Format(LibString.failedToWriteSampleTo, filename), ex) { }
    }
}
