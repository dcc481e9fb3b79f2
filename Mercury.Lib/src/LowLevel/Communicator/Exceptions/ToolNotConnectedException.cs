/*
 * Exception with code "Error 2001" and the LibString tool-not-connected message.
 */
namespace Mercury.Lib.LowLevel.Communicator.Exceptions
{
    public class ToolNotConnectedException : LibException
    {
        public ToolNotConnectedException()
            : base("Error 2001", LibString.toolNotConnectedError)
        {
        }
    }
}
