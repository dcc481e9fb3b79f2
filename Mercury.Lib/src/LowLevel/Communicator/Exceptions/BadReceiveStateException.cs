/*
 * Exception with code "Error 2006" and the LibString bad-receive-state message.
 */
namespace Mercury.Lib.LowLevel.Communicator.Exceptions
{
    public class BadReceiveStateException : LibException
    {
        public BadReceiveStateException()
            : base("Error 2006", LibString.badReceiveStateError)
        {
        }
    }
}
