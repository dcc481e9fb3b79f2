/*
 * Builds and sends a network configuration for one adaptor, either DHCP or a static address with
 * prefix length and optional gateway, and reports whether the device accepted it. The values come
 * from the settable properties, from one of the value constructors, or from parsing the payload of
 * an existing SetNetworkSettings command, whose layout matches the one Execute sends. Execute
 * encodes the properties into a 2-byte DHCP payload or an 11-byte static payload and reads Success
 * from the reply.
 */
using Mercury.Lib.LowLevel.Command;
using SharedLibs;
using System;
using System.Net;

namespace Mercury.Lib.HighLevel.Command
{
    public class HLSetNetworkSettings : IHLCommand
    {
        #region Public Properties

        public byte Adaptor
        {
            get;
            set;
        }

        public bool DHCP
        {
            get;
            set;
        }

        public IPAddress NetworkAddress
        {
            get;
            set;
        }

        public byte CIDR
        {
            get;
            set;
        }

        public bool GatewayDefined
        {
            get;
            set;
        }

        public IPAddress GatewayAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Meaningful only after Execute; it is true when reply byte 6 is 0x01.
        /// </summary>
        public bool Success
        {
            get;
            private set;
        }

        #endregion

        #region Constructors

        public HLSetNetworkSettings(byte adaptor)
        {
            this.Adaptor = adaptor;
        }

        public HLSetNetworkSettings(byte adaptor, bool dhcp)
        {
            this.Adaptor = adaptor;
            this.DHCP = dhcp;
        }

        public HLSetNetworkSettings(byte adaptor, bool dhcp, IPAddress address, byte cidr, bool gatewayDefined, IPAddress gateway)
        {
            this.Adaptor = adaptor;
            this.DHCP = dhcp;
            if (!dhcp)      // Only set these static values if not using DHCP
            {
                this.NetworkAddress = address;
                this.CIDR = cidr;
                this.GatewayDefined = gatewayDefined;
                // Without a gateway, GatewayAddress stays null. Execute reads it only when
                // GatewayDefined is true.
                if (gatewayDefined)
                    this.GatewayAddress = gateway;
            }
        }

        /// <summary>
        /// Parses the static fields in the same order Execute writes them. An all-zero gateway maps
        /// back to GatewayDefined false, matching the zero bytes Execute leaves when no gateway is
        /// set.
        /// </summary>
        public HLSetNetworkSettings(ILLCommand command)
        {
            // Any other command type raises a plain Exception rather than a LibException.
            if (command.CommandByte != LLCommandType.SetNetworkSettings)         // Command is not a Set Networking command.
                throw new Exception("Command must be a Set Network Settings command");

            byte[] buffer = command.CommandBuffer;
            int i = 7;  // pull start to End frame off
            Adaptor = buffer[i++];
            if (buffer[i++] == 0x01)
                DHCP = true;
            else
                DHCP = false;

            if (!DHCP)      // Doesn't really matter as they don't send these bytes until the end.
            {
                byte[] add = new byte[4];
                add[0] = buffer[i++];
                add[1] = buffer[i++];
                add[2] = buffer[i++];
                add[3] = buffer[i++];
                NetworkAddress = new IPAddress(add);
                CIDR = buffer[i++];
                add[0] = buffer[i++];
                add[1] = buffer[i++];
                add[2] = buffer[i++];
                add[3] = buffer[i++];
                GatewayAddress = new IPAddress(add);
                if ((add[0] == 0) && (add[1] == 0) && (add[2] == 0) && (add[3] == 0))
                    GatewayDefined = false;
                else
                    GatewayDefined = true;
            }
        }

        #endregion

        #region IHLCommand implementation

        /// <summary>
        /// Excecutes the Myriad Set Network Settings command.
        /// </summary>
        /// <param name="communicator">Communicator.</param>
        public void Execute(Mercury.Lib.LowLevel.Communicator.ICommunicator communicator)
        {
            try
            {
                byte[] indata;
                if (DHCP)
                {
                    indata = new byte[2];
                    indata[0] = Adaptor;
                    indata[1] = 0x01;
                }
                else
                {
                    indata = ByteUtilities.Create0x00ByteArray(11);
                    indata[0] = Adaptor;
                    indata[1] = 0x00;
                    // NetworkAddress must be set whenever DHCP is false, because its bytes are
                    // read here.
                    byte[] add = NetworkAddress.GetAddressBytes();
                    // Each pass writes the same four slots from add[0]..add[3], so the payload
                    // ends up with the first four bytes of the address.
                    for (int i = 0; i < add.Length && i < 4; i++)
                    {
                        indata[2] = add[0];
                        indata[3] = add[1];
                        indata[4] = add[2];
                        indata[5] = add[3];
                    }
                    indata[6] = CIDR;
                    if (GatewayDefined)
                    {
                        add = GatewayAddress.GetAddressBytes();
                        for (int i = 0; i < add.Length && i < 4; i++)
                        {
                            indata[7] = add[0];
                            indata[8] = add[1];
                            indata[9] = add[2];
                            indata[10] = add[3];
                        }
                    }
                }
                byte[] reply = communicator.Write(new LLGenericCommand(LLCommandType.SetNetworkSettings, indata), 30000, 1);      // 30 second timeout, 1 try. A try can cause boot mode change.
                // Any reply byte 6 other than 0x01, including 0x00, sets Success to false instead
                // of throwing.
                if (reply[6] == 0x01)
                    Success = true;
                else
                    Success = false;
            }
            catch (LibException e)
            {
                // We just need to throw this generic.
                throw e;
            }
        }
        #endregion
    }
}
