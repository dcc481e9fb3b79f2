using System;
using Mercury.Lib.LowLevel.ZigBee;

namespace Mercury.Lib.LowLevel.Command.ZigBee
{
    /// <summary>
    /// Local AT command frame, type 0x08 with fixed frame ID 0x52, holding the two-letter command
    /// and optional argument bytes.
    /// </summary>
    public class ZBLLATCommand : ZBAPIFrameBase
    {
        public const string RE = "RE";      // restore default
        public const string ID = "ID";      // PAN ID
        public const string SC = "SC";      // channels to scan (2-3 bytes)
        public const string SD = "SD";      // scan duration (1-2 bytes)
        public const string ZS = "ZS";      // zigbee stack profile (1 byte)
        public const string NI = "NI";      // node id: 20 bytes
        public const string EE = "EE";      // encryption enable (1 byte)
        public const string EO = "EO";      // encryption options (1 byte)
        public const string KY = "KY";      // encryption key
        public const string AO = "AO";      // AO = 2 for explicit receive error status
        public const string SP = "SP";      // SP = 20-7D0 in hex; 1AF4 = 250000ms = coordinator sleep period in milliseconds.
        public const string SN = "SN";      // SN = (1-FFFF) max number of "end device child" (wake-up time) periodic frames that the coordinator can support.
        public const string VR = "VR";      // VR = firmware version (2 bytes)
        public const string HV = "HV";      // HV = hardware version
        public const string WR = "WR";      // write parameters - save parameters to non-volatile memory
        public const string NR = "NR";      // NR = Node reset. Resets module (equivalent of toggling Reset pin, or power-cycling the mdoule).
        public const string ND = "ND";      // node discovery

        /// <summary>
        /// Hides the base CommandByte: AT frames have no command byte, so reading or setting it
        /// throws.
        /// </summary>
        public new byte CommandByte { get { throw new NotSupportedException(); } protected set { throw new NotSupportedException(); } }
        public string ATCommand { get; protected set; }

        /// <summary>
        /// No arguments: the frame body is just type, ID and the two command letters.
        /// </summary>
        public ZBLLATCommand(string command)
            : this(command, (byte[])null)
        { }

        public ZBLLATCommand(string command, byte arg)
            : this(command, new byte[] { arg })
        { }

        public ZBLLATCommand(string command, byte[] args)
            : base(ZBFrameType.AT_COMMAND, 0x52)
        {
            // Only the listed commands are accepted; any other string throws before a frame is
            // built.
            switch (command)
            {
                case ZBLLATCommand.RE:
                case ZBLLATCommand.ID:
                case ZBLLATCommand.SC:
                case ZBLLATCommand.SD:
                case ZBLLATCommand.SP:
                case ZBLLATCommand.SN:
                case ZBLLATCommand.ZS:
                case ZBLLATCommand.NI:
                case ZBLLATCommand.NR:
                case ZBLLATCommand.ND:
                case ZBLLATCommand.EE:
                case ZBLLATCommand.EO:
                case ZBLLATCommand.KY:
                case ZBLLATCommand.AO:
                case ZBLLATCommand.VR:
                case ZBLLATCommand.HV:
                case ZBLLATCommand.WR:
                    ATCommand = command;
                    break;

                default:
                    throw new ArgumentException(string.Format("AT command {0} isn't supported by {1}.", command, GetType().Name));
            }


            // Four bytes for type, ID and two command characters, then arguments.
            int length = 4;
            if (args != null) length += args.Length;

            byte[] bufferTemp = new byte[length];

            bufferTemp[0] = FrameType;
            bufferTemp[1] = FrameID;

            // Each character is cast to one byte, so the command must be at least two characters;
            // the whitelist keeps it exactly two.
            bufferTemp[2] = (byte)command[0];
            bufferTemp[3] = (byte)command[1];

            if (args != null)
                Array.Copy(args, 0, bufferTemp, 4, args.Length);

            // Buffer is set only after the whole body is filled, because wrapping computes the
            // checksum.
            CommandBuffer = WrapAPIFrame(bufferTemp);
        }
    }
}
