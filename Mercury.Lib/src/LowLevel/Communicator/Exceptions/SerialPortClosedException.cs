/*
 * Exception with code "Error 2007" and the LibString serial-port-closed message.
 */
namespace Mercury.Lib.LowLevel.Communicator.Exceptions
{
    public class SerialPortClosedException : LibException
    {
        public SerialPortClosedException()
            : base("Error 2007", LibString.serialPortClosedError)
        {
        }
    }
}
