/*
 * Thrown by DepthWriter.WriteHeader after it closes both files; wraps the cause under Error 1314.
 */
namespace Mercury.Lib.HighLevel.DepthTension.Exceptions
{
    public class DTCantWriteHeaderException : LibException
    {
        public DTCantWriteHeaderException(System.Exception ex) : base("Error 1314", LibString.cantWriteDepthHeader, ex) { }

    }
}
