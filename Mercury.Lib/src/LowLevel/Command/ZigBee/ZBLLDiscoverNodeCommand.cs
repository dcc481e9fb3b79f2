/*
 * An AT frame that carries the two characters of ND and no argument bytes.
 */
namespace Mercury.Lib.LowLevel.Command.ZigBee
{
    public class ZBLLDiscoverNodeCommand : ZBLLATCommand
    {
        public ZBLLDiscoverNodeCommand()
            : base(ZBLLATCommand.ND)
        { }
    }
}
