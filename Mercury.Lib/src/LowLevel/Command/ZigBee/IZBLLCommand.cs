namespace Mercury.Lib.LowLevel.Command.ZigBee
{
    /// <summary>
    /// Marks a command sent as a radio API frame.
    /// </summary>
    public interface IZBLLCommand
    {
    }
}
