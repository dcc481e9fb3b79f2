/*
 * Carries the values for configuring a module on a named port: scan channels, scan duration, PAN
 * ID and an encryption key given as two 64-bit halves. It builds no frame, and CommandBuffer and
 * CommandByte throw NotSupportedException.
 */
using System;

namespace Mercury.Lib.LowLevel.Command
{
    public class LLZBSetModuleSetup : ILLCommand
    {
        public byte[] CommandBuffer { get { throw new System.NotSupportedException(); } }
        public byte CommandByte { get { throw new System.NotSupportedException(); } }

        public string PortName { get; private set; }
        public ushort ScanChannels { get; private set; }
        public byte ScanDuration { get; private set; }
        public ulong PanID { get; private set; }
        /// <summary>
        /// Hi and Lo together hold the key; every value is fixed at construction through private
        /// setters.
        /// </summary>
        public ulong EncryptionKeyHi { get; private set; }
        public ulong EncryptionKeyLo { get; private set; }

        public LLZBSetModuleSetup(string portName,
            ushort scanChannels, byte scanDuration,
            ulong panID, ulong encryptionKeyHi, ulong encryptionKeyLo)
        {
            PortName = portName;

            ScanChannels = scanChannels;
            ScanDuration = scanDuration;

            PanID = panID;
            EncryptionKeyHi = encryptionKeyHi;
            EncryptionKeyLo = encryptionKeyLo;
        }
    }
}
