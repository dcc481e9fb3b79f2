/*
 * Error 1317 with LibString.readingEEPROMfailed text and no inner exception.
 */
namespace Mercury.Lib.HighLevel.DepthTension.Exceptions
{
    public class DTEEPROMReadFailed : LibException
    {
        public DTEEPROMReadFailed() : base("Error 1317", LibString.readingEEPROMfailed) { }
    }
}
