using Mercury.Lib.LowLevel.Communicator;

namespace Mercury.Lib.HighLevel.Command
{
    /// <summary>
    /// A high-level command: one or more low-level commands run through a communicator.
    /// </summary>
    public interface IHLCommand
    {
        void Execute(ICommunicator communicator);
    }
}
