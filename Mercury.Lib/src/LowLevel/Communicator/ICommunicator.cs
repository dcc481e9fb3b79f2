using Mercury.Lib.LowLevel.Command;

namespace Mercury.Lib.LowLevel.Communicator
{
    /// <summary>
    /// Called when the reply to WriteAsync has arrived or failed.
    /// </summary>
    public delegate void CommunicatorAsyncDataReceivedEventHandler(object sender, bool caughtException, LibException exception);

    /// <summary>
    /// Writes a frame to a link; args are (SerialPort, byte[]).
    /// </summary>
    public interface ICommWriter
    {
        void Write(params object[] args);
    }

    /// <summary>
    /// A link to a tool: open it, send commands and get their replies, close it.
    /// </summary>
    public interface ICommunicator
    {
        event CommunicatorAsyncDataReceivedEventHandler CommunicatorAsyncDataReceivedEvent;

        bool IsConnected { get; set; }
        ICommWriter CommWriter { get; }
        object AsyncDataReceived { get; }
        double Timeout { get; }
        int NumberOfRetries { get; }
        object Tag { get; set; }
        byte[] DataRecieved { get; }

        bool Open(params object[] args);
        void Close();
        void WriteAsync(ILLCommand llcommand);
        byte[] Write(ILLCommand llcommand);
        byte[] Write(ILLCommand llcommand, ICommWriter commWriter);
        byte[] Write(ILLCommand llcommand, double timeout, int numberOfRetries);
        byte[] Write(ILLCommand llcommand, ICommWriter commWriter, double timeout, int numberOfRetries);
    }
}
