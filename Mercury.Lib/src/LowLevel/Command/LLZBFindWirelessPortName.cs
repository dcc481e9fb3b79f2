/*
 * Marker command with no data; reading either ILLCommand property throws NotSupportedException.
 */
using System;

namespace Mercury.Lib.LowLevel.Command
{
    public class LLZBFindWirelessPortName : ILLCommand
    {
        public byte[] CommandBuffer { get { throw new System.NotSupportedException(); } }
        public byte CommandByte { get { throw new System.NotSupportedException(); } }
    }
}
