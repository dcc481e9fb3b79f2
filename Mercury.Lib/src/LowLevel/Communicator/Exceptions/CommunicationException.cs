/*
 * Exception with code "Error 2000" and the general LibString communication message.
 */
namespace Mercury.Lib.LowLevel.Communicator.Exceptions
{
    public class CommunicationException : LibException
    {
        public CommunicationException()
            : base("Error 2000", LibString.communicationError)
        {
        }
    }
}
