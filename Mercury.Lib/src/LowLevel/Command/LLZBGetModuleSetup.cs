/*
 * Names a port whose module setup is to be read; no frame is built, and both ILLCommand properties
 * throw NotSupportedException.
 */
using System;

namespace Mercury.Lib.LowLevel.Command
{
    public class LLZBGetModuleSetup : ILLCommand
    {
        public byte[] CommandBuffer { get { throw new System.NotSupportedException(); } }
        public byte CommandByte { get { throw new System.NotSupportedException(); } }

        public string PortName { get; private set; }
        public byte[] PanID
        {
            get; set;
        }
        public byte[] ScanChannels
        {
            get; set;
        }
        public byte[] ScanDuration
        {
            get; set;
        }

        public LLZBGetModuleSetup(string portName)
        {
            PortName = portName;

            // The three setup arrays start null and have public setters, so they stay null until
            // some code assigns them.
            PanID = null;
            ScanChannels = null;
            ScanDuration = null;
        }
    }
}
