/*
 * Exception with code "Error 2008" and the LibString not-supported-by-file-communicator message.
 */
namespace Mercury.Lib.LowLevel.Communicator.Exceptions
{
    public class SkipCommandException : LibException
    {
        public SkipCommandException()
            : base("Error 2008", LibString.notSupportedCommandByFileCommunicatorError)
        {
        }
    }
}
