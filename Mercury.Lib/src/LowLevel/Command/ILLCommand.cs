namespace Mercury.Lib.LowLevel.Command
{
    /// <summary>
    /// A command frame ready to send, with its command byte.
    /// </summary>
    public interface ILLCommand
    {
        byte[] CommandBuffer { get; }
        byte CommandByte { get; }
    }

    /// <summary>
    /// A command that reads Length bytes at Address.
    /// </summary>
    public interface ILLReadCommand : ILLCommand
    {
        int Address { get; }
        int Length { get; }
    }

    /// <summary>
    /// A command that writes Length bytes at Address; the data start at DataStartIndex in CommandBuffer.
    /// </summary>
    public interface ILLWriteCommand : ILLCommand
    {
        int Address { get; }
        int Length { get; }
        int DataStartIndex { get; }
    }
}
