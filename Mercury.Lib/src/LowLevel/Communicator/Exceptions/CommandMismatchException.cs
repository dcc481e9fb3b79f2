/*
 * Code "Error 2004". The message appends the sent and received bytes in decimal, so 0x21 and 0x28
 * give "(33,40)".
 */
namespace Mercury.Lib.LowLevel.Communicator.Exceptions
{
    public class CommandMismatchException : LibException
    {
        public CommandMismatchException(byte sent, byte rec)
            : base("Error 2004", LibString.commandMismatchError + " (" + sent.ToString() + "," + rec.ToString() + ")")
        {
        }
    }
}
