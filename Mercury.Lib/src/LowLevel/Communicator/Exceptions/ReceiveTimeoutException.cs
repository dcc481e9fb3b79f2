/*
 * Exception with code "Error 2002" and the LibString receive-timeout message.
 */
namespace Mercury.Lib.LowLevel.Communicator.Exceptions
{
    public class ReceiveTimeoutException : LibException
    {
        public ReceiveTimeoutException()
            : base("Error 2002", LibString.receiveTimeoutError)
        {
        }
    }
}
