/*
 * Thrown when one of two log files fails; names the failed file, then the one still logging.
 */
namespace Mercury.Lib.HighLevel.DepthTension.Exceptions
{
    public class DTFailedToLogCloseAndContinue : LibException
    {
        public DTFailedToLogCloseAndContinue(string file1, string file2, System.Exception ex) : base("Error 1316", string.Format(LibString.failedToLogToContinuing, file1, file2), ex) { }

    }
}
